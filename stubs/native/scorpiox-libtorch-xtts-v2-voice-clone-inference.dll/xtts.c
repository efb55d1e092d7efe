/*
 * Stand-in for the native library scorpiox-libtorch-xtts-v2-voice-clone-inference.dll, which
 * can't be had. It speaks text with espeak-ng in the requested language and, when a reference
 * voice is given, moves the result toward that voice: a male/female espeak variant chosen from
 * the reference's median pitch, then a sox pitch shift by the ratio of the two median pitches
 * (measured in C). The output is a 24 kHz mono 16-bit WAV.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include "../common/pitch.h"
#include "../common/proc.h"

static int g_loaded;

int xtts_load(const char *model_path, const char *vocab_path, const char *espeak_data_path)
{
    (void)espeak_data_path; /* the system espeak-ng data is used */
    if (!model_path || access(model_path, R_OK) != 0) return -1;
    if (!vocab_path || access(vocab_path, R_OK) != 0) return -2;
    const char *argv[] = {"espeak-ng", "--version", NULL};
    if (proc_run(argv, NULL, 0, NULL, NULL) != 0) return -3;
    g_loaded = 1;
    return 0;
}

void xtts_unload(void)
{
    g_loaded = 0;
}

static const char *espeak_voice(const char *lang)
{
    static const char *map[][2] = {
        {"en", "en-us"}, {"es", "es"}, {"fr", "fr"}, {"de", "de"}, {"it", "it"}, {"pt", "pt-br"},
        {"pl", "pl"}, {"tr", "tr"}, {"ru", "ru"}, {"nl", "nl"}, {"cs", "cs"}, {"ar", "ar"},
        {"zh", "cmn"}, {"ja", "ja"}, {"hu", "hu"}, {"ko", "ko"}, {"hi", "hi"}, {"vi", "vi"},
        {"uk", "uk"}, {"sv", "sv"}, {"id", "id"}, {"th", "th"}, {"ms", "ms"},
    };
    char base[8] = "";
    if (lang) {
        int i = 0;
        while (lang[i] && isalpha((unsigned char)lang[i]) && i < 7) { base[i] = (char)tolower((unsigned char)lang[i]); i++; }
        base[i] = 0;
    }
    for (size_t i = 0; i < sizeof map / sizeof map[0]; i++)
        if (!strcmp(base, map[i][0])) return map[i][1];
    return "en-us";
}

int xtts_tts_to_file(const char *text, const char *speaker_wav, const char *language, const char *output_wav,
                     float speed)
{
    if (!g_loaded) return -1;
    if (!text || !*text || !output_wav || !*output_wav) return -2;
    double ref = 0;
    if (speaker_wav && *speaker_wav && access(speaker_wav, R_OK) == 0) ref = median_pitch_hz(speaker_wav);

    const char *tmpd = getenv("TMPDIR");
    char dir[512], raw[600];
    snprintf(dir, sizeof dir, "%s/xtts-XXXXXX", tmpd && *tmpd ? tmpd : "/tmp");
    if (!mkdtemp(dir)) return -3;
    snprintf(raw, sizeof raw, "%s/speech.wav", dir);

    char voice[64], wpm[16];
    snprintf(voice, sizeof voice, "%s%s", espeak_voice(language), ref > 0 ? (ref >= 165 ? "+f3" : "+m3") : "");
    if (!(speed > 0.1f && speed < 10.0f)) speed = 1.0f;
    int w = (int)lround(175 * speed);
    snprintf(wpm, sizeof wpm, "%d", w < 80 ? 80 : w > 450 ? 450 : w);
    const char *es[] = {"espeak-ng", "-b", "1", "-v", voice, "-s", wpm, "-w", raw, "--stdin", NULL};
    int rc = proc_run(es, text, strlen(text), NULL, NULL);
    struct stat st;
    if (rc != 0 || stat(raw, &st) != 0 || st.st_size <= 44) { unlink(raw); rmdir(dir); return -4; }

    char cents[32] = "0";
    if (ref > 0) pitch_shift_cents(median_pitch_hz(raw), ref, cents, sizeof cents);
    const char *sx[] = {"sox", "-q", "-G", raw, "-r", "24000", "-c", "1", "-b", "16", "-e", "signed-integer",
                        "-t", "wav", output_wav, "pitch", cents, NULL};
    rc = proc_run(sx, NULL, 0, NULL, NULL);
    unlink(raw);
    rmdir(dir);
    if (rc != 0 || stat(output_wav, &st) != 0 || st.st_size <= 44) return -5;
    return 0;
}
