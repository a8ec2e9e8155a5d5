/*
 * xUnit tests that drive FFTManager only through a prototype and the IFFTManager contract. Build
 * assembles a full settings record for the prototype to turn into a descriptor, and AssertSettings
 * compares every readable setting with Build's values. Most tests build, change or copy a
 * descriptor and then check it. Others cover kernel errors surfacing as FFTKernelException, and
 * release by Dispose and by the finalizer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using CenterSpace.NMath.Core;
using CenterSpace.NMath.Kernel;
using Xunit;

namespace ScientificComputing.Tests
{
  public class FFTManagerTests
  {
    private static readonly IFFTManager Prototype = new FFTManager();

    private static IFFTManager Build(FFTPrecision precision, int[] lengths, int count = 1,
      int signal_stride = 0, double scale = 0.5)
    {
      SerializationInfo si = new SerializationInfo(typeof(FFTManager), new FormatterConverter());
      si.AddValue("Dimension", lengths.Length);
      si.AddValue("Lengths", lengths);
      si.AddValue("Precision", precision);
      si.AddValue("Domain", FFTDomain.RealToComplex);
      // Out of place, backward scale 2, stride 2 and offset 3 are what AssertSettings expects back
      // from every descriptor it checks.
      si.AddValue("InPlace", false);
      si.AddValue("ForwardScale", scale);
      si.AddValue("BackwardScale", 2.0);
      si.AddValue("DataStride", 2);
      si.AddValue("DataOffset", 3);
      si.AddValue("SignalStride", signal_stride);
      si.AddValue("SignalCount", count);
      return Prototype.FromSerializationInfo(si, new StreamingContext());
    }

    private static void AssertSettings(IFFTManager m, FFTPrecision precision, int[] lengths, double scale)
    {
      // Length is expected to be the first entry of lengths, for example 8 for {8, 4}, while
      // Dimension counts the entries.
      Assert.Equal((lengths.Length, lengths[0], precision, FFTDomain.RealToComplex, false),
        (m.Dimension, m.Length, m.Precision, m.Domain, m.IsInPlace()));
      // SignalStride 0 and SignalCount 1 are fixed here, so only descriptors built with those
      // defaults, or reset to them as in the clone test, pass this check.
      Assert.Equal((scale, 2.0, 2, 3, 0, 1),
        (m.GetForwardScaleFactor(), m.GetBackwardScaleFactor(), m.DataStride, m.DataOffset,
         m.SignalStride, m.SignalCount));
    }

    [Theory]
    [InlineData(FFTPrecision.DoublePrecision, new[] { 16 }, 0.1)]
    // A single-precision descriptor keeps the scale as a float.
    [InlineData(FFTPrecision.SinglePrecision, new[] { 8, 4 }, (double)0.1f)]
    public void FromSerializationInfoBuildsCommittedDescriptor(FFTPrecision precision, int[] lengths,
      double read_scale)
    {
      IFFTManager m = Build(precision, lengths, scale: 0.1);
      Assert.NotEqual(IntPtr.Zero, m.DescriptorHandle);
      AssertSettings(m, precision, lengths, read_scale);
    }

    [Fact]
    public void ReconfigureKeepsEachSettingAndCommits()
    {
      IFFTManager m = Build(FFTPrecision.DoublePrecision, new[] { 16 });
      m.SetInPlace();
      m.SetForwardScale(0.25);
      m.SetBackwardScale(4);
      m.DataOffset = 5;
      m.DataStride = 7;
      m.SignalStride = 32;
      m.SignalCount = 3;
      // One commit after all six changes; each new value differs from the others, so the check
      // shows that none overwrote another.
      m.CommitConfiguration();
      Assert.Equal((true, 0.25, 4.0, 7, 5, 32, 3),
        (m.IsInPlace(), m.GetForwardScaleFactor(), m.GetBackwardScaleFactor(), m.DataStride,
         m.DataOffset, m.SignalStride, m.SignalCount));
      m.SetOutOfPlace();
      Assert.False(m.IsInPlace());
    }

    [Fact]
    public void RejectedConfigurationThrowsWithKernelStatus()
    {
      IFFTManager m = Build(FFTPrecision.SinglePrecision, new[] { 8, 4 });
      // Three transforms with the SignalStride of 0 left from Build; setting the count does not
      // throw, but the commit is refused.
      m.SignalCount = 3;
      FFTKernelException ex = Assert.Throws<FFTKernelException>(() => m.CommitConfiguration());
      Assert.Equal("Error in initializing or committing an FFT descriptor, or in FFT computation.", ex.Message);
      Assert.NotEqual(0, ex.Status);
      // Committing again gives the same status the exception carries, compared after narrowing the
      // native long to int.
      Assert.Equal((int)MKLWrapper.FFTDftiCommitDescriptor(m.DescriptorHandle), ex.Status);
      Assert.Equal((2, 8, FFTPrecision.SinglePrecision, FFTDomain.RealToComplex),
        (ex.Dimension, ex.Length, ex.Precision, ex.Domain));
    }

    [Fact]
    public void UnsupportedDimensionIsReportedAsUnimplemented()
    {
      FFTKernelException ex = Assert.Throws<FFTKernelException>(
        () => Build(FFTPrecision.DoublePrecision, new[] { 2, 2, 2, 2, 2, 2, 2, 2 }));
      Assert.Equal("DFT doesn't support this configuration", ex.Message);
      Assert.Equal(8, ex.Dimension);
    }

    [Fact]
    public void CloneIsCommittedIndependentCopy()
    {
      IFFTManager m = Build(FFTPrecision.SinglePrecision, new[] { 8, 4 }, 2, 64);
      IFFTManager copy = (IFFTManager)((ICloneable)m).Clone();
      Assert.NotEqual(m.DescriptorHandle, copy.DescriptorHandle);
      Assert.Equal((2, 64), (copy.SignalCount, copy.SignalStride));
      copy.SignalCount = 1;
      // Resetting the copy to one signal lets AssertSettings check the rest of it, while the
      // original still reports two signals.
      copy.SignalStride = 0;
      AssertSettings(copy, FFTPrecision.SinglePrecision, new[] { 8, 4 }, 0.5);
      Assert.Equal(2, m.SignalCount);
    }

    [Fact]
    public void SavedSettingsRebuildTheSameDescriptor()
    {
      IFFTManager m = Build(FFTPrecision.DoublePrecision, new[] { 6, 5, 4 });
      SerializationInfo si = new SerializationInfo(typeof(FFTManager), new FormatterConverter());
      ((ISerializable)m).GetObjectData(si, new StreamingContext());
      AssertSettings(Prototype.FromSerializationInfo(si, new StreamingContext()),
        FFTPrecision.DoublePrecision, new[] { 6, 5, 4 }, 0.5);
    }

    [Fact]
    public void DisposeFreesDescriptorOnce()
    {
      FFTManager m = (FFTManager)Build(FFTPrecision.DoublePrecision, new[] { 16 });
      m.Dispose();
      Assert.Equal(IntPtr.Zero, m.DescriptorHandle);
      m.Dispose();
      // The finalizer frees a descriptor that was never disposed.
      Abandon();
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// NoInlining keeps the built manager's only reference inside this frame, so after it returns
    /// the manager is unreachable, and GC.Collect with WaitForPendingFinalizers runs its finalizer.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Abandon()
    {
      Build(FFTPrecision.SinglePrecision, new[] { 8 });
    }
  }
}
