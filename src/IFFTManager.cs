/*
 * Contract for a manager owning one native DFT descriptor: a prototype's GetInstance and
 * FromSerializationInfo make new managers, settings are read and written through the properties
 * and Set methods, and CommitConfiguration applies them, throwing FFTKernelException when the
 * kernel refuses.
 */
using System;
using System.Runtime.Serialization;

namespace CenterSpace.NMath.Core
{
  /// <summary>
  /// Sets up and configures native FFT descriptors; a prototype instance makes new managers.
  /// </summary>
  public interface IFFTManager
  {
    IntPtr DescriptorHandle { get; }
    IFFTManager GetInstance();
    IFFTManager FromSerializationInfo(SerializationInfo si, StreamingContext ctx);
    int Length { get; }
    FFTPrecision Precision { get; }
    FFTDomain Domain { get; }
    int Dimension { get; }
    bool IsInPlace();
    int DataStride { get; set; }
    int DataOffset { get; set; }
    int SignalCount { get; set; }
    int SignalStride { get; set; }
    void SetInPlace();
    void SetOutOfPlace();
    void SetForwardScale(double scale);
    double GetForwardScaleFactor();
    void SetBackwardScale(double scale);
    double GetBackwardScaleFactor();
    void CommitConfiguration();
  }
}
