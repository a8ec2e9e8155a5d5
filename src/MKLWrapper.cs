/*
 * Declares P/Invoke bindings into the library named by NMATH_LAPACK_DLL for creating, copying,
 * committing, freeing, querying and setting DFT descriptors, plus classifying a status. Each call
 * works on a descriptor passed as an IntPtr; create and copy return the new handle through a ref
 * argument, and status codes come back as the return value.
 */
using System;
using System.Runtime.InteropServices;

namespace CenterSpace.NMath.Kernel
{
  /// <summary>
  /// The native DFT kernel's descriptor calls, in the forms FFTManager makes them. Overloads whose
  /// native signatures differ have their own entry points.
  /// </summary>
  public class MKLWrapper : KernelBase
  {
    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiCreateDescriptor(ref IntPtr handle, NDftiConfigValue precision,
      NDftiConfigValue domain, int dimension, int length);

    /// <summary>
    /// Multidimensional form: the lengths array must stay pinned, for example inside a fixed block,
    /// for the whole call, since the native side reads dimension ints through the pointer.
    /// </summary>
    [DllImport(NMATH_LAPACK_DLL, EntryPoint = "FFTDftiCreateDescriptorLengths")]
    public static extern unsafe long FFTDftiCreateDescriptor(ref IntPtr handle, NDftiConfigValue precision,
      NDftiConfigValue domain, int dimension, int* lengths);

    /// <summary>
    /// source is passed by value, and the handle of the new descriptor comes back through copy.
    /// </summary>
    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiCopyDescriptor(IntPtr source, ref IntPtr copy);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiCommitDescriptor(IntPtr handle);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiFreeDescriptor(ref IntPtr handle);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiGetValue(IntPtr handle, NDftiConfigParam param, ref NDftiConfigValue value);

    /// <summary>
    /// The native side writes into the caller's array, so it must already hold a slot for each
    /// value the parameter has.
    /// </summary>
    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiGetValue(IntPtr handle, NDftiConfigParam param, [Out] int[] values);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiGetValue(IntPtr handle, NDftiConfigParam param, ref int value);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiGetValue(IntPtr handle, NDftiConfigParam param, ref double value);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern long FFTDftiGetValue(IntPtr handle, NDftiConfigParam param, ref float value);

    /// <summary>
    /// The int-array and double setters get their own entry points so they stay apart from the
    /// plain int and enum setters.
    /// </summary>
    [DllImport(NMATH_LAPACK_DLL, EntryPoint = "FFTDftiSetValueInts")]
    public static extern int FFTDftiSetValue(IntPtr handle, NDftiConfigParam param, int[] values);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern int FFTDftiSetValue(IntPtr handle, NDftiConfigParam param, int value);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern int FFTDftiSetValue(IntPtr handle, NDftiConfigParam param, NDftiConfigValue value);

    [DllImport(NMATH_LAPACK_DLL, EntryPoint = "FFTDftiSetValueDouble")]
    public static extern int FFTDftiSetValue(IntPtr handle, NDftiConfigParam param, double value);

    [DllImport(NMATH_LAPACK_DLL)]
    public static extern bool FFTDftiErrorClass(long status, NDftiErrorClass error_class);
  }
}
