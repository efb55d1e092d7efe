#ifndef PITCH_H
#define PITCH_H
#include <stdio.h>
#include "proc.h"
/* Median F0 in Hz of the voiced frames of an audio file; 0 if none was found. */
HIDDEN double median_pitch_hz(const char *path);
#endif
