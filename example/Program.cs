/*
 * Walks FFT descriptors through their lifetime. Build packs every setting into a SerializationInfo
 * and hands it to the prototype, which returns a committed manager. Later steps change settings
 * and commit them, show a commit that the kernel refuses, clone a manager, save and rebuild one
 * through GetObjectData, and release a descriptor. Print reads every setting back, so each step's
 * output shows what the descriptor holds.
 */
using System;
using System.Runtime.Serialization;

using CenterSpace.NMath.Core;
using CenterSpace.NMath.Kernel;

// Sets up FFT descriptors through FFTManager, as a caller holding an IFFTManager prototype would.
IFFTManager prototype = new FFTManager();

IFFTManager Build(FFTPrecision precision, int[] lengths)
{
  SerializationInfo si = new SerializationInfo(typeof(FFTManager), new FormatterConverter());
  si.AddValue("Dimension", lengths.Length);
  si.AddValue("Lengths", lengths);
  si.AddValue("Precision", precision);
  si.AddValue("Domain", FFTDomain.RealToComplex);
  si.AddValue("InPlace", true);
  si.AddValue("ForwardScale", 1.0);
  // The backward scale is the reciprocal of the first length only, so {8, 4} gives 0.125 and {16}
  // gives 0.0625.
  si.AddValue("BackwardScale", 1.0 / lengths[0]);
  si.AddValue("DataStride", 1);
  si.AddValue("DataOffset", 0);
  si.AddValue("SignalStride", 0);
  si.AddValue("SignalCount", 1);
  return prototype.FromSerializationInfo(si, new StreamingContext());
}

void Print(string job, IFFTManager m)
{
  Console.WriteLine($"{job}: dimension {m.Dimension}, length {m.Length}, {m.Precision}, {m.Domain}, " +
    $"in place {m.IsInPlace()}, scales {m.GetForwardScaleFactor()}/{m.GetBackwardScaleFactor()}, " +
    $"stride {m.DataStride}, offset {m.DataOffset}, signals {m.SignalCount} every {m.SignalStride}");
}

// 1. Build committed descriptors from settings.
IFFTManager twoLengths = Build(FFTPrecision.SinglePrecision, new[] { 8, 4 });
IFFTManager oneLength = Build(FFTPrecision.DoublePrecision, new[] { 16 });
Print("1. built (single, two lengths)", twoLengths);
Print("1. built (double, one length)", oneLength);

// 2. Reconfigure and commit.
oneLength.SetOutOfPlace();
oneLength.SetForwardScale(0.5);
// Two signals 64 apart, starting at offset 2 with stride 3; the commit below applies all six
// changes at once.
oneLength.DataOffset = 2;
oneLength.DataStride = 3;
oneLength.SignalStride = 64;
oneLength.SignalCount = 2;
oneLength.CommitConfiguration();
Print("2. reconfigured", oneLength);

// 3. A configuration the kernel rejects: several signals with no distance between them.
twoLengths.SignalCount = 3;
try
{
  twoLengths.CommitConfiguration();
}
catch (FFTKernelException e)
{
  Console.WriteLine($"3. rejected: {e.Message} (status {e.Status}, dimension {e.Dimension}, " +
    $"length {e.Length}, {e.Precision}, {e.Domain})");
}

// 4. Clone.
IFFTManager copy = (IFFTManager)((ICloneable)oneLength).Clone();
// The clone has its own descriptor, so this change leaves oneLength at two signals, as the next
// Print shows.
copy.SignalCount = 1;
Print("4. clone, one signal", copy);
Print("4. original", oneLength);

// 5. Save and rebuild.
SerializationInfo saved = new SerializationInfo(typeof(FFTManager), new FormatterConverter());
((ISerializable)oneLength).GetObjectData(saved, new StreamingContext());
// Rebuilding from the saved values gives a new manager with the step 2 settings, which the tests
// also check for a three-length descriptor.
Print("5. rebuilt", prototype.FromSerializationInfo(saved, new StreamingContext()));

// 6. Release.
FFTManager released = (FFTManager)twoLengths;
released.Dispose();
// A second Dispose is harmless; the tests dispose twice the same way and expect the handle to read
// IntPtr.Zero afterwards.
released.Dispose();
Console.WriteLine($"6. released: handle {released.DescriptorHandle}");
