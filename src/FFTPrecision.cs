namespace CenterSpace.NMath.Core
{
  /// <summary>
  /// The floating-point precision of an FFT descriptor.
  /// </summary>
  public enum FFTPrecision
  {
    SinglePrecision,
    DoublePrecision
  }
}
