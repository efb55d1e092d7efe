/*
 * Stand-in for the native library scorpiox-libtorch-jenny-vits-tts-inference.dll, which can't
 * be had. It speaks English text with espeak-ng (a female US-English variant, rate scaled by
 * the speed factor) and writes a 22.05 kHz mono 16-bit WAV.
 */
#define _GNU_SOURCE
#include <math.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "../common/proc.h"

static int g_loaded;

int jenny_load(const char *model_path, const char *espeak_data_path)
{
    (void)espeak_data_path; /* the system espeak-ng data is used */
    if (!model_path || access(model_path, R_OK) != 0) return -1;
    const char *argv[] = {"espeak-ng", "--version", NULL};
    if (proc_run(argv, NULL, 0, NULL, NULL) != 0) return -2;
    g_loaded = 1;
    return 0;
}

void jenny_unload(void)
{
    g_loaded = 0;
}

int jenny_tts_to_file(const char *text, const char *output_wav, float speed)
{
    if (!g_loaded) return -1;
    if (!text || !*text || !output_wav || !*output_wav) return -2;
    if (!(speed > 0.1f && speed < 10.0f)) speed = 1.0f;
    int w = (int)lround(175 * speed);
    char wpm[16];
    snprintf(wpm, sizeof wpm, "%d", w < 80 ? 80 : w > 450 ? 450 : w);
    const char *es[] = {"espeak-ng", "-b", "1", "-v", "en-us+f3", "-s", wpm, "-w", output_wav, "--stdin", NULL};
    int rc = proc_run(es, text, strlen(text), NULL, NULL);
    struct stat st;
    if (rc != 0 || stat(output_wav, &st) != 0 || st.st_size <= 44) return -3;
    return 0;
}
