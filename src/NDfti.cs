namespace CenterSpace.NMath.Kernel
{
  /// <summary>
  /// Descriptor parameters, numbered as the native kernel numbers them.
  /// </summary>
  public enum NDftiConfigParam
  {
    DftiPlacement = 1,
    DftiInputStrides = 2,
    DftiNumberOfTransforms = 3,
    DftiInputDistance = 4,
    DftiForwardScale = 5,
    DftiBackwardScale = 6,
    DftiInputPackedFormat = 7
  }

  /// <summary>
  /// Descriptor values, numbered as the native kernel numbers them; none is 0, so an unfilled
  /// query result matches no value.
  /// </summary>
  public enum NDftiConfigValue
  {
    DftiInplace = 1,
    DftiNotInplace = 2,
    DftiSinglePrecision = 3,
    DftiDoublePrecision = 4,
    DftiComplexComplex = 5,
    DftiRealComplex = 6,
    DftiCcsFormat = 7
  }

  /// <summary>
  /// Error classes of a native status, numbered as the native kernel numbers them.
  /// </summary>
  public enum NDftiErrorClass
  {
    DFTI_NO_ERROR = 0,
    DFTI_MEMORY_ERROR = 1,
    DFTI_MULTITHREADED_ERROR = 2,
    DFTI_UNIMPLEMENTED = 3
  }
}
