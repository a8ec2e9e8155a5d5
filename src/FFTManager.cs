/*
 * Wraps a native MKL DFTI descriptor handle together with managed copies of its precision, domain,
 * dimension and lengths. Most configuration reads go straight to the descriptor through
 * MKLWrapper, and most setters write a value and then recommit. The deserializing constructor
 * rebuilds a descriptor from stored keys, and GetObjectData writes those same keys from the live
 * descriptor. Only CommitConfiguration, Clone and the deserializing constructor pass a commit
 * status to HandleStatus, which turns failures into FFTKernelException. The native descriptor is
 * released by Dispose or, failing that, by the finalizer.
 */
using System;
using System.Runtime.Serialization;

using CenterSpace.NMath.Core;

namespace CenterSpace.NMath.Kernel
{
  /// <summary>
  /// Provides methods to setup and configure Fast Fourier Transforms (FFTs)
  /// using the Intel Math Kernel Library (MKL) Discrete Fourier Transform (DFT)
  /// functions.
  /// </summary>
  /// <remarks>
  /// <para>
  /// The NMath Custom FFTEngine makes calls to the Intel Math Kernel Library
  /// (MKL) Discrete Fourier Transform (DFT) library. The FFTManager class
  /// provides an interface to the low-level functions in the DFT library for
  /// generating calls to MKL DFT. This is a thin layer on top of the function
  /// calls in the MKL DFT library.
  /// </para>
  /// </remarks>
  [Serializable]
  public sealed class FFTManager : IFFTManager, ICloneable, IDisposable, ISerializable
  {
    public IntPtr DescriptorHandle
    {
      get
      {
        return desc_handle_;
      }
    }

    /// <summary>
    /// Returns a fresh manager from the parameterless constructor, so its handle and managed fields
    /// keep their default values until something configures them.
    /// </summary>
    public IFFTManager GetInstance()
    {
      return new FFTManager();
    }

    public IFFTManager FromSerializationInfo(SerializationInfo si, StreamingContext ctx)
    {
      return new FFTManager(si, ctx);
    }

    /// <summary>
    /// Copies the native descriptor into the new instance and commits the copy. It then copies the
    /// managed fields, giving the clone its own lengths array so later changes to one instance do
    /// not reach the other.
    /// </summary>
    public object Clone()
    {
      FFTManager result = new FFTManager();
      MKLWrapper.FFTDftiCopyDescriptor(this.desc_handle_, ref result.desc_handle_);
      long status = MKLWrapper.FFTDftiCommitDescriptor(result.desc_handle_);
      // The commit status belongs to the clone, but HandleStatus builds any exception from this
      // instance's dimension, length, precision and domain.
      this.HandleStatus(status);

      result.precision_ = this.precision_;
      result.domain_ = this.domain_;
      result.dimension_ = this.dimension_;
      result.lengths_ = new int[lengths_.Length];
      Array.Copy(lengths_, result.lengths_, lengths_.Length);

      return result;
    }

    /// <summary>
    /// Placement, scales, strides and signal settings are read from the live descriptor rather than
    /// from fields, so the stored values reflect the current native configuration. The key names
    /// must match those read by the deserializing constructor.
    /// </summary>
    public void GetObjectData(SerializationInfo si, StreamingContext cxt)
    {
      si.AddValue(DimensionName, this.dimension_, typeof(int));
      si.AddValue(LengthsName, this.lengths_, typeof(int[]));
      si.AddValue(PrecisionName, this.precision_, typeof(FFTPrecision));
      si.AddValue(DomainName, this.domain_, typeof(FFTDomain));
      si.AddValue(InPlaceName, this.IsInPlace(), typeof(bool));
      si.AddValue(BackwardScaleName, this.GetBackwardScaleFactor(), typeof(double));
      si.AddValue(ForwardScaleName, this.GetForwardScaleFactor(), typeof(double));
      si.AddValue(DataStrideName, this.DataStride, typeof(int));
      si.AddValue(DataOffsetName, this.DataOffset, typeof(int));
      si.AddValue(SignalStrideName, this.SignalStride, typeof(int));
      si.AddValue(SignalCountName, this.SignalCount, typeof(int));
    }

    public int Length
    {
      get
      {
        // Only the first extent is reported, which is the whole length for a one-dimensional
        // transform.
        return lengths_[0];
      }
    }

    public FFTPrecision Precision
    {
      get
      {
        return precision_;
      }
    }

    public FFTDomain Domain
    {
      get
      {
        return domain_;
      }
    }

    public int Dimension
    {
      get
      {
        return dimension_;
      }
    }

    public bool IsInPlace()
    {
      NDftiConfigValue config_val = default(NDftiConfigValue);
      MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiPlacement, ref config_val);
      // Any placement value other than DftiInplace, including a value the call did not write,
      // yields false.
      if (config_val == NDftiConfigValue.DftiInplace)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public int DataStride
    {
      get
      {
        // DftiInputStrides is read as a two-element array: element 0 is the offset and element 1
        // is the stride between data elements.
        int[] strides = new int[2];
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiInputStrides, strides);
        return strides[1];
      }
      set
      {
        // The current offset is read back first so it survives the write. For example, with offset
        // 3 and stride 2, setting the stride to 4 writes {3, 4}.
        int[] strides = new int[2];
        strides[0] = DataOffset;
        strides[1] = value;
        MKLWrapper.FFTDftiSetValue(desc_handle_, NDftiConfigParam.DftiInputStrides, strides);
        // This commit's status is discarded, so a rejected stride does not throw here.
        MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
      }
    }

    public int DataOffset
    {
      get
      {
        int[] strides = new int[2];
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiInputStrides, strides);
        return strides[0];
      }
      set
      {
        int[] strides = new int[2];
        strides[0] = value;
        // The current stride is kept, mirroring the DataStride setter. Setting the offset to 5
        // when the stride is 2 writes {5, 2}.
        strides[1] = DataStride;
        MKLWrapper.FFTDftiSetValue(desc_handle_, NDftiConfigParam.DftiInputStrides, strides);
        MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
      }
    }

    public int SignalCount
    {
      get
      {
        // -1 is returned if the native call leaves the value unchanged.
        int count = -1;
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiNumberOfTransforms, ref count);
        return count;
      }
      set
      {
        MKLWrapper.FFTDftiSetValue(desc_handle_, NDftiConfigParam.DftiNumberOfTransforms, value);
        MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
      }
    }

    public int SignalStride
    {
      get
      {
        // -1 is returned if the native call leaves the value unchanged; the value is the distance
        // between consecutive input signals.
        int stride = -1;
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiInputDistance, ref stride);
        return stride;
      }
      set
      {
        MKLWrapper.FFTDftiSetValue(desc_handle_, NDftiConfigParam.DftiInputDistance, value);
        MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
      }
    }

    public void SetInPlace()
    {
      MKLWrapper.FFTDftiSetValue(desc_handle_,
        NDftiConfigParam.DftiPlacement, NDftiConfigValue.DftiInplace);
      MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
    }

    public void SetOutOfPlace()
    {
      MKLWrapper.FFTDftiSetValue(desc_handle_,
        NDftiConfigParam.DftiPlacement, NDftiConfigValue.DftiNotInplace);
      MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
    }

    public void SetForwardScale(double scale)
    {
      MKLWrapper.FFTDftiSetValue(desc_handle_,
        NDftiConfigParam.DftiForwardScale, scale);
      MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
    }

    public double GetForwardScaleFactor()
    {
      // The scale is read into a variable whose type matches the descriptor's precision. In single
      // precision a float is read and then widened to double for the caller.
      if (precision_ == FFTPrecision.DoublePrecision)
      {
        double result = 0;
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiForwardScale, ref result);
        return result;
      }
      else
      {
        float result = 0;
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiForwardScale, ref result);
        return result;
      }
    }

    public void SetBackwardScale(double scale)
    {
      MKLWrapper.FFTDftiSetValue(desc_handle_,
        NDftiConfigParam.DftiBackwardScale, scale);
      MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
    }

    public double GetBackwardScaleFactor()
    {
      // Same precision-dependent read as GetForwardScaleFactor.
      if (precision_ == FFTPrecision.DoublePrecision)
      {
        double result = 0;
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiBackwardScale, ref result);
        return result;
      }
      else
      {
        float result = 0;
        MKLWrapper.FFTDftiGetValue(desc_handle_, NDftiConfigParam.DftiBackwardScale, ref result);
        return result;
      }
    }

    /// <summary>
    /// This is the public way to commit with error checking; the property setters commit without
    /// checking.
    /// </summary>
    public void CommitConfiguration()
    {
      long status = MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
      HandleStatus(status);
    }

    /// <summary>
    /// Rebuilds a descriptor from serialized data. The precision, domain, dimension and lengths
    /// must be read first, because they fix the descriptor that every later setter writes to.
    /// </summary>
    public unsafe FFTManager(SerializationInfo si, StreamingContext cxt)
    {
      precision_ = (FFTPrecision)si.GetValue(PrecisionName,
        typeof(FFTPrecision));

      domain_ = (FFTDomain)si.GetValue(DomainName,
        typeof(FFTDomain));

      dimension_ = (int)si.GetValue(DimensionName,
        typeof(int));

      lengths_ = (int[])si.GetValue(LengthsName,
        typeof(int[]));

      // A one-dimensional descriptor takes its single length as a scalar. A multi-dimensional
      // descriptor takes a pointer to the whole lengths array.
      if (dimension_ == 1)
      {
        // The ComplexToReal domain selects DftiComplexComplex, and every other domain selects
        // DftiRealComplex.
        if (domain_ == FFTDomain.ComplexToReal)
        {
          if (precision_ == FFTPrecision.SinglePrecision)
            MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_,
              NDftiConfigValue.DftiSinglePrecision, NDftiConfigValue.DftiComplexComplex,
              dimension_, lengths_[0]);
          else
            MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_,
              NDftiConfigValue.DftiDoublePrecision, NDftiConfigValue.DftiComplexComplex,
              dimension_, lengths_[0]);
        }
        else
        {
          if (precision_ == FFTPrecision.SinglePrecision)
            MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_,
              NDftiConfigValue.DftiSinglePrecision, NDftiConfigValue.DftiRealComplex,
              dimension_, lengths_[0]);
          else
            MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_,
              NDftiConfigValue.DftiDoublePrecision, NDftiConfigValue.DftiRealComplex,
              dimension_, lengths_[0]);
        }
      }
      else
      {
        // The lengths array is pinned so the native call sees a stable address for the duration of
        // creation.
        fixed (int* ptr = &lengths_[0])
        {
          if (domain_ == FFTDomain.ComplexToReal)
          {
            if (precision_ == FFTPrecision.SinglePrecision)
              MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_, NDftiConfigValue.DftiSinglePrecision,
                NDftiConfigValue.DftiComplexComplex, dimension_, ptr);
            else
              MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_, NDftiConfigValue.DftiDoublePrecision,
                NDftiConfigValue.DftiComplexComplex, dimension_, ptr);
          }
          else
          {
            if (precision_ == FFTPrecision.SinglePrecision)
              MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_, NDftiConfigValue.DftiSinglePrecision,
              NDftiConfigValue.DftiRealComplex, dimension_, ptr);
            else
              MKLWrapper.FFTDftiCreateDescriptor(ref desc_handle_, NDftiConfigValue.DftiDoublePrecision,
              NDftiConfigValue.DftiRealComplex, dimension_, ptr);
          }
        }
      }

      // Input is set to CCS packed format on every rebuilt descriptor.
      MKLWrapper.FFTDftiSetValue(desc_handle_,
        NDftiConfigParam.DftiInputPackedFormat,
        NDftiConfigValue.DftiCcsFormat);

      bool inplace = (bool)si.GetValue(InPlaceName,
        typeof(bool));

      // Each of the following setters commits on its own, with its status unchecked. The final
      // commit at the end is the one whose status is checked.
      if (inplace)
        SetInPlace();
      else
        SetOutOfPlace();

      double forward_scale = (double)si.GetValue(ForwardScaleName,
        typeof(double));

      SetForwardScale(forward_scale);

      double backward_scale = (double)si.GetValue(BackwardScaleName,
        typeof(double));

      SetBackwardScale(backward_scale);

      // DataStride is restored first and reads the descriptor's offset at that moment. DataOffset
      // is then written together with the stride just restored.
      DataStride = (int)si.GetValue(DataStrideName,
        typeof(int));
      DataOffset = (int)si.GetValue(DataOffsetName,
        typeof(int));

      SignalStride = (int)si.GetValue(SignalStrideName,
        typeof(int));
      SignalCount = (int)si.GetValue(SignalCountName,
        typeof(int));
      long status = MKLWrapper.FFTDftiCommitDescriptor(desc_handle_);
      HandleStatus(status);
    }

    /// <summary>
    /// These are the serialization keys shared by GetObjectData and the deserializing constructor;
    /// renaming one breaks reading previously stored data.
    /// </summary>
    private static string DomainName = "Domain";
    private static string PrecisionName = "Precision";
    private static string DimensionName = "Dimension";
    private static string LengthsName = "Lengths";
    private static string InPlaceName = "InPlace";
    private static string ForwardScaleName = "ForwardScale";
    private static string BackwardScaleName = "BackwardScale";
    private static string DataStrideName = "DataStride";
    private static string DataOffsetName = "DataOffset";
    private static string SignalStrideName = "SignalStride";
    private static string SignalCountName = "SignalCount";

    /// <summary>
    /// The native descriptor handle is owned by this instance and freed by Dispose or the
    /// finalizer.
    /// </summary>
    private IntPtr desc_handle_;
    private FFTPrecision precision_;
    private FFTDomain domain_;
    private int dimension_;
    /// <summary>
    /// Holds one extent per dimension, passed to descriptor creation as a scalar or a pointer
    /// depending on the dimension.
    /// </summary>
    private int[] lengths_;

    public FFTManager()
    {
    }

#pragma warning disable 1587
    /// <summary>
    /// Releases resources or performs other cleanup operations before the object
    /// is reclaimed by garbage collection.
    /// </summary>
    ~FFTManager()
    {
      // The finalizer only runs if Dispose was not called, since Dispose suppresses finalization.
      MKLWrapper.FFTDftiFreeDescriptor(ref desc_handle_);
    }
#pragma warning restore 1587
    /// <summary>
    /// Checks are ordered: an unimplemented configuration is tested first, then success returns.
    /// Memory and multithreading errors get their own message, and every other failure gets a
    /// generic one. Each exception carries the raw status and the transform's dimension, length,
    /// precision and domain.
    /// </summary>
    private void HandleStatus(long status)
    {
      if (MKLWrapper.FFTDftiErrorClass(status,
        NDftiErrorClass.DFTI_UNIMPLEMENTED))
      {
        throw new FFTKernelException("DFT doesn't support this configuration",
          (int)status, this.Dimension, this.Length, this.Precision, this.Domain);
      }
      else  // handle other errors
      {
        if (MKLWrapper.FFTDftiErrorClass(status,
          NDftiErrorClass.DFTI_NO_ERROR) == false)
        {
          if (MKLWrapper.FFTDftiErrorClass(status,
            NDftiErrorClass.DFTI_MEMORY_ERROR)
            || MKLWrapper.FFTDftiErrorClass(status,
            NDftiErrorClass.DFTI_MULTITHREADED_ERROR))
          {
            throw new FFTKernelException("Memory allocation error. Unable to continue the transform.",
              (int)status, this.Dimension, this.Length, this.Precision, this.Domain);
          }
          else
          {
            throw new FFTKernelException("Error in initializing or committing an FFT descriptor, or in FFT computation.",
              (int)status, this.Dimension, this.Length, this.Precision, this.Domain);
          }
        }
        else  // Success!
          return;
      }
    }

    /// <summary>
    /// Releases all resources used by this <see cref="FFTManager" />.
    /// </summary>
    public void Dispose()
    {
      MKLWrapper.FFTDftiFreeDescriptor(ref desc_handle_);
      // Suppressing finalization keeps the finalizer from freeing the same handle a second time.
      GC.SuppressFinalize(this);
    }
  }
}
