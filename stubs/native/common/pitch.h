#ifndef PITCH_H
#define PITCH_H
#include <stdio.h>
#include "proc.h"
/* Median F0 in Hz of the voiced frames of an audio file; 0 if none was found. */
HIDDEN double median_pitch_hz(const char *path);
/* The shift in cents, within an octave, that moves from_hz to to_hz, as sox's pitch argument; "0" unless both are found. */
HIDDEN void pitch_shift_cents(double from_hz, double to_hz, char *out, size_t n);
#endif
