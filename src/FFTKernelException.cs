/*
 * Reports a native descriptor failure together with the kernel's status code and the shape of the
 * descriptor involved, so a handler can tell which configuration failed without holding the
 * descriptor. All five values are fixed by the constructor and exposed read-only.
 */
using System;

namespace CenterSpace.NMath.Core
{
  /// <summary>
  /// Thrown when the native DFT kernel rejects a descriptor; carries the kernel's status and the
  /// descriptor's shape.
  /// </summary>
  public class FFTKernelException : Exception
  {
    public FFTKernelException(string message, int status, int dimension, int length,
      FFTPrecision precision, FFTDomain domain)
      : base(message)
    {
      status_ = status;
      dimension_ = dimension;
      length_ = length;
      precision_ = precision;
      domain_ = domain;
    }

    public int Status
    {
      get
      {
        return status_;
      }
    }

    public int Dimension
    {
      get
      {
        return dimension_;
      }
    }

    /// <summary>
    /// Holds the first length only; for a {8, 4} descriptor the tests expect 8 here, with Dimension
    /// 2.
    /// </summary>
    public int Length
    {
      get
      {
        return length_;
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

    private int status_;
    private int dimension_;
    private int length_;
    private FFTPrecision precision_;
    private FFTDomain domain_;
  }
}
