/* Median fundamental frequency of a recording: ffmpeg decodes to 16 kHz mono, YIN per frame. */
#define _GNU_SOURCE
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include "pitch.h"
#include "proc.h"

#define SR 16000
#define WIN 640  /* 40 ms */
#define HOP 160  /* 10 ms */
#define LAG_MIN (SR / 500)
#define LAG_MAX (SR / 60)
#define MAX_SECONDS 120

static int cmp_d(const void *a, const void *b)
{
    double x = *(const double *)a, y = *(const double *)b;
    return x < y ? -1 : x > y;
}

/* YIN estimate for one frame; 0 when unvoiced. */
static double yin(const float *x)
{
    static const int W = WIN - LAG_MAX;
    double d[LAG_MAX + 1], run = 0;
    d[0] = 1;
    for (int tau = 1; tau <= LAG_MAX; tau++) {
        double s = 0;
        for (int i = 0; i < W; i++) {
            double v = x[i] - x[i + tau];
            s += v * v;
        }
        run += s;
        d[tau] = run > 0 ? s * tau / run : 1;
    }
    for (int tau = LAG_MIN; tau < LAG_MAX; tau++) {
        if (d[tau] < 0.15) {
            while (tau + 1 < LAG_MAX && d[tau + 1] < d[tau]) tau++;
            double a = d[tau - 1], b = d[tau], c = d[tau + 1], den = a - 2 * b + c;
            double shift = den != 0 ? 0.5 * (a - c) / den : 0;
            if (shift < -1 || shift > 1) shift = 0;
            return SR / (tau + shift);
        }
    }
    return 0;
}

HIDDEN double median_pitch_hz(const char *path)
{
    char limit[16];
    snprintf(limit, sizeof limit, "%d", MAX_SECONDS);
    const char *argv[] = {"ffmpeg", "-hide_banner", "-nostdin", "-loglevel", "error", "-i", path, "-t", limit,
                          "-vn", "-ac", "1", "-ar", "16000", "-f", "s16le", "-", NULL};
    sbuf pcm = {0};
    if (proc_run(argv, NULL, 0, &pcm, NULL) != 0 || pcm.len < WIN * 2) { sb_free(&pcm); return 0; }
    size_t n = pcm.len / 2;
    const int16_t *s = (const int16_t *)pcm.data;
    float *x = malloc(sizeof(float) * n);
    size_t nfr = (n - WIN) / HOP + 1;
    double *rms = malloc(sizeof(double) * nfr), *f0 = malloc(sizeof(double) * nfr);
    double res = 0;
    if (!x || !rms || !f0) goto out;
    for (size_t i = 0; i < n; i++) x[i] = s[i] / 32768.0f;
    double peak = 0;
    for (size_t f = 0; f < nfr; f++) {
        double e = 0;
        for (int i = 0; i < WIN; i++) e += (double)x[f * HOP + i] * x[f * HOP + i];
        rms[f] = sqrt(e / WIN);
        if (rms[f] > peak) peak = rms[f];
    }
    size_t nv = 0;
    for (size_t f = 0; f < nfr; f++) {
        if (rms[f] < peak * 0.1 || rms[f] < 1e-3) continue;
        double hz = yin(x + f * HOP);
        if (hz >= 60 && hz <= 500) f0[nv++] = hz;
    }
    if (nv >= 5) {
        qsort(f0, nv, sizeof(double), cmp_d);
        res = f0[nv / 2];
    }
out:
    free(x);
    free(rms);
    free(f0);
    sb_free(&pcm);
    return res;
}

void pitch_shift_cents(double from_hz, double to_hz, char *out, size_t n)
{
    double c = from_hz > 0 && to_hz > 0 ? 1200.0 * log2(to_hz / from_hz) : 0;
    if (c > 1200) c = 1200;
    if (c < -1200) c = -1200;
    snprintf(out, n, "%.0f", c);
}
