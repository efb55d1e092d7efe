/*
 * Stand-in for the native library ixrevik-rnnoise.dll, which can't be had.
 * It suppresses stationary background noise in an audio (or video) file and writes a 16-bit
 * WAV: ffmpeg decodes the input, the quietest half second is found by frame energy (in C),
 * sox learns a noise profile there (noiseprof) and removes it spectrally (noisered).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "../common/proc.h"

#define AN_RATE 16000
#define FRAME 400   /* 25 ms at 16 kHz */
#define WIN_FRAMES 20 /* 0.5 s */

static char g_err[1024];
static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;

static int fail(int code, const char *fmt, const char *arg)
{
    pthread_mutex_lock(&g_mu);
    snprintf(g_err, sizeof g_err, fmt, arg);
    pthread_mutex_unlock(&g_mu);
    return code;
}

/* Finds the start (seconds) and length of the quietest non-silent stretch of the decoded file. */
static int quietest_window(const char *wav, double *start, double *len)
{
    const char *argv[] = {"ffmpeg", "-hide_banner", "-nostdin", "-loglevel", "error", "-i", wav,
                          "-ac", "1", "-ar", "16000", "-f", "s16le", "-", NULL};
    sbuf pcm = {0};
    if (proc_run(argv, NULL, 0, &pcm, NULL) != 0 || pcm.len < FRAME * 2) { sb_free(&pcm); return -1; }
    const int16_t *x = (const int16_t *)pcm.data;
    size_t nfr = pcm.len / 2 / FRAME;
    double *e = malloc(sizeof(double) * nfr);
    if (!e) { sb_free(&pcm); return -1; }
    for (size_t f = 0; f < nfr; f++) {
        double s = 0;
        for (int i = 0; i < FRAME; i++) { double v = x[f * FRAME + i]; s += v * v; }
        e[f] = s / FRAME;
    }
    sb_free(&pcm);
    size_t w = nfr < WIN_FRAMES ? nfr : WIN_FRAMES;
    double best = -1, floor_e = 1.0; /* below ~-90 dBFS counts as digital silence */
    size_t best_i = 0;
    for (int pass = 0; pass < 2 && best < 0; pass++) {
        for (size_t i = 0; i + w <= nfr; i++) {
            double s = 0, mn = INFINITY;
            for (size_t k = 0; k < w; k++) { s += e[i + k]; if (e[i + k] < mn) mn = e[i + k]; }
            if (pass == 0 && mn < floor_e) continue;
            if (best < 0 || s < best) { best = s; best_i = i; }
        }
    }
    free(e);
    *start = (double)best_i * FRAME / AN_RATE;
    *len = (double)w * FRAME / AN_RATE;
    return 0;
}

static void cleanup(const char *dir, const char *a, const char *b)
{
    unlink(a);
    unlink(b);
    rmdir(dir);
}

int rnnoise_process_file(const char *input_path, const char *output_path)
{
    if (!input_path || !*input_path || !output_path || !*output_path)
        return fail(-1, "%s", "input and output paths are required");
    struct stat st;
    if (stat(input_path, &st) != 0) return fail(-2, "cannot open input: %s", strerror(errno));
    if (!strcmp(input_path, output_path)) return fail(-1, "%s", "output must differ from input");

    const char *tmpd = getenv("TMPDIR");
    char dir[512], wav[600], prof[600];
    snprintf(dir, sizeof dir, "%s/rnnoise-XXXXXX", tmpd && *tmpd ? tmpd : "/tmp");
    if (!mkdtemp(dir)) return fail(-3, "cannot create temp dir: %s", strerror(errno));
    snprintf(wav, sizeof wav, "%s/in.wav", dir);
    snprintf(prof, sizeof prof, "%s/noise.prof", dir);

    const char *dec[] = {"ffmpeg", "-hide_banner", "-nostdin", "-y", "-loglevel", "error", "-i", input_path,
                         "-vn", "-sn", "-dn", "-c:a", "pcm_s16le", "-f", "wav", wav, NULL};
    sbuf err = {0};
    int rc = proc_run(dec, NULL, 0, NULL, &err);
    if (rc != 0) {
        char msg[800];
        last_line(err.data, msg, sizeof msg);
        sb_free(&err);
        cleanup(dir, wav, prof);
        if (rc < 0) return fail(-3, "%s", "ffmpeg not found");
        if (strstr(msg, "does not contain any stream")) return fail(-4, "%s", "the input has no audio stream");
        return fail(-4, "cannot decode input: %s", *msg ? msg : "ffmpeg error");
    }
    sb_free(&err);

    double ws = 0, wl = 0;
    if (quietest_window(wav, &ws, &wl) != 0) {
        cleanup(dir, wav, prof);
        return fail(-4, "%s", "input has no audio samples");
    }
    char s_start[32], s_len[32];
    snprintf(s_start, sizeof s_start, "%.3f", ws);
    snprintf(s_len, sizeof s_len, "%.3f", wl);
    const char *np[] = {"sox", "-q", wav, "-n", "trim", s_start, s_len, "noiseprof", prof, NULL};
    rc = proc_run(np, NULL, 0, NULL, &err);
    if (rc == 0) {
        sb_free(&err);
        const char *nr[] = {"sox", "-q", "-G", wav, "-b", "16", "-e", "signed-integer", "-t", "wav", output_path,
                            "noisered", prof, "0.21", "highpass", "60", NULL};
        rc = proc_run(nr, NULL, 0, NULL, &err);
    }
    cleanup(dir, wav, prof);
    if (rc != 0) {
        char msg[800];
        last_line(err.data, msg, sizeof msg);
        sb_free(&err);
        unlink(output_path);
        if (rc < 0) return fail(-3, "%s", "sox not found");
        return fail(-5, "noise reduction failed: %s", *msg ? msg : "sox error");
    }
    sb_free(&err);
    if (stat(output_path, &st) != 0 || st.st_size <= 44) return fail(-5, "%s", "no audio was written");
    pthread_mutex_lock(&g_mu);
    g_err[0] = 0;
    pthread_mutex_unlock(&g_mu);
    return 0;
}

const char *rnnoise_get_error(void)
{
    return g_err[0] ? g_err : NULL;
}
