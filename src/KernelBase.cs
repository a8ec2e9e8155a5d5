using System;

namespace CenterSpace.NMath.Kernel
{
  /// <summary>
  /// Base class for the NMath  Win32 Kernels.
  /// </summary>
  public class KernelBase
  {
    /// <summary>
    /// NMath native kernel dll name
    /// </summary>
    public const string NMATH_LAPACK_DLL = "nmath_native_x86.dll";
  }
}
