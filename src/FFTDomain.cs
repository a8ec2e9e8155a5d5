namespace CenterSpace.NMath.Core
{
  /// <summary>
  /// The two directions of a real-signal transform in the packed layout.
  /// </summary>
  public enum FFTDomain
  {
    RealToComplex,
    ComplexToReal
  }
}
