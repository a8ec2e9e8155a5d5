/*
 * Stand-in for the native DFT kernel that KernelBase names: the vendor DFT library behind the
 * real kernel is not available here. It keeps FFT descriptors (precision, domain, lengths and
 * their settings) and checks them on commit; it computes no transforms. Its numbers equal the
 * C# enums NDftiConfigParam, NDftiConfigValue and NDftiErrorClass.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { PLACEMENT = 1, INPUT_STRIDES, NUMBER_OF_TRANSFORMS, INPUT_DISTANCE, FORWARD_SCALE,
       BACKWARD_SCALE, INPUT_PACKED_FORMAT };
enum { INPLACE = 1, NOT_INPLACE, SINGLE, DOUBLE, COMPLEX_COMPLEX, REAL_COMPLEX, CCS_FORMAT };
enum { NO_ERROR = 0, MEMORY_ERROR, MULTITHREADED_ERROR, UNIMPLEMENTED, INVALID_CONFIGURATION,
       INCONSISTENT_CONFIGURATION, BAD_DESCRIPTOR };

typedef struct
{
  int precision, domain, dimension, *lengths;
  int placement, strides[2], transforms, distance, packed_format;
  double forward_scale, backward_scale;
} descriptor;

/* A new descriptor with every setting of the source and its own copy of the lengths. */
int64_t FFTDftiCopyDescriptor(const descriptor *source, descriptor **copy)
{
  if (!source)
    return BAD_DESCRIPTOR;
  descriptor *d = malloc(sizeof *d);
  int *own = malloc(source->dimension * sizeof *own);
  if (!d || !own)
  {
    free(d);
    free(own);
    return MEMORY_ERROR;
  }
  *d = *source;
  memcpy(own, source->lengths, source->dimension * sizeof *own);
  d->lengths = own;
  *copy = d;
  return NO_ERROR;
}

int64_t FFTDftiCreateDescriptorLengths(descriptor **handle, int precision, int domain,
                                       int dimension, const int *lengths)
{
  *handle = NULL;
  if ((precision != SINGLE && precision != DOUBLE) ||
      (domain != COMPLEX_COMPLEX && domain != REAL_COMPLEX) || dimension < 1)
    return INVALID_CONFIGURATION;
  for (int i = 0; i < dimension; i++)
    if (lengths[i] < 1)
      return INVALID_CONFIGURATION;
  /* The defaults: in place, input strides {0, 1}, one transform, distance 0, both scales 1. */
  descriptor settings = { precision, domain, dimension, (int *)lengths, INPLACE, { 0, 1 }, 1, 0, 0,
                          1, 1 };
  return FFTDftiCopyDescriptor(&settings, handle);
}

int64_t FFTDftiCreateDescriptor(descriptor **handle, int precision, int domain, int dimension,
                                int length)
{
  if (dimension != 1)
  {
    *handle = NULL;
    return INVALID_CONFIGURATION;
  }
  return FFTDftiCreateDescriptorLengths(handle, precision, domain, 1, &length);
}

int64_t FFTDftiCommitDescriptor(const descriptor *d)
{
  if (!d)
    return BAD_DESCRIPTOR;
  if (d->transforms > 1 && d->distance == 0)
    return INCONSISTENT_CONFIGURATION;
  if (d->dimension > 7)
    return UNIMPLEMENTED;
  return NO_ERROR;
}

int64_t FFTDftiFreeDescriptor(descriptor **handle)
{
  if (*handle)
  {
    free((*handle)->lengths);
    free(*handle);
    *handle = NULL;
  }
  return NO_ERROR;
}

/* Writes the parameter's value: two ints for the input strides, a float or double for a scale
   (by the descriptor's precision), one int for the rest. */
int64_t FFTDftiGetValue(const descriptor *d, int param, void *value)
{
  if (!d)
    return BAD_DESCRIPTOR;
  switch (param)
  {
  case PLACEMENT: *(int *)value = d->placement; break;
  case INPUT_STRIDES: memcpy(value, d->strides, sizeof d->strides); break;
  case NUMBER_OF_TRANSFORMS: *(int *)value = d->transforms; break;
  case INPUT_DISTANCE: *(int *)value = d->distance; break;
  case INPUT_PACKED_FORMAT: *(int *)value = d->packed_format; break;
  case FORWARD_SCALE:
  case BACKWARD_SCALE:
  {
    double scale = param == FORWARD_SCALE ? d->forward_scale : d->backward_scale;
    if (d->precision == SINGLE)
      *(float *)value = (float)scale;
    else
      *(double *)value = scale;
    break;
  }
  default: return INVALID_CONFIGURATION;
  }
  return NO_ERROR;
}

int FFTDftiSetValue(descriptor *d, int param, int value)
{
  if (!d)
    return BAD_DESCRIPTOR;
  switch (param)
  {
  case PLACEMENT: d->placement = value; break;
  case NUMBER_OF_TRANSFORMS: d->transforms = value; break;
  case INPUT_DISTANCE: d->distance = value; break;
  case INPUT_PACKED_FORMAT: d->packed_format = value; break;
  default: return INVALID_CONFIGURATION;
  }
  return NO_ERROR;
}

int FFTDftiSetValueInts(descriptor *d, int param, const int *values)
{
  if (!d)
    return BAD_DESCRIPTOR;
  if (param != INPUT_STRIDES)
    return INVALID_CONFIGURATION;
  memcpy(d->strides, values, sizeof d->strides);
  return NO_ERROR;
}

/* A scale is kept in the descriptor's precision. */
int FFTDftiSetValueDouble(descriptor *d, int param, double value)
{
  if (!d)
    return BAD_DESCRIPTOR;
  if (d->precision == SINGLE)
    value = (float)value;
  if (param == FORWARD_SCALE)
    d->forward_scale = value;
  else if (param == BACKWARD_SCALE)
    d->backward_scale = value;
  else
    return INVALID_CONFIGURATION;
  return NO_ERROR;
}

/* Each status is its own class. */
int FFTDftiErrorClass(int64_t status, int error_class)
{
  return status == error_class;
}
