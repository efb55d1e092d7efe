/*
 * Stand-in for the native library scorpiox-whispercpp-transcription-inference.dll, which can't
 * be had. It transcribes English speech with CMU PocketSphinx (the pocketsphinx_continuous
 * recognizer and its US-English model) on a 16 kHz mono WAV made by ffmpeg, and returns the
 * whisper.cpp-style JSON (result.language, transcription[].offsets/text) with word times.
 */
#define _GNU_SOURCE
#include <cjson/cJSON.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include "../common/proc.h"

#define PS_MODEL "/usr/share/pocketsphinx/model/en-us"
#define SPLIT_SIL 0.6

static char g_model[4096];
static int g_loaded;

int whisper_inf_load(const char *model_path)
{
    struct stat st;
    if (!model_path || stat(model_path, &st) != 0 || !S_ISREG(st.st_mode) || access(model_path, R_OK) != 0)
        return -1;
    const char *argv[] = {"pocketsphinx_continuous", "-logfn", "/dev/null", "-h", NULL};
    sbuf o = {0};
    int rc = proc_run(argv, NULL, 0, &o, &o);
    sb_free(&o);
    if (rc < 0 || access(PS_MODEL "/en-us/mdef", R_OK) != 0) return -2;
    snprintf(g_model, sizeof g_model, "%s", model_path);
    g_loaded = 1;
    return 0;
}

void whisper_inf_unload(void)
{
    g_loaded = 0;
    g_model[0] = 0;
}

void whisper_inf_free(char *p)
{
    free(p);
}

typedef struct {
    char w[128];
    double from, to, p;
} word;

static void stamp(char *buf, size_t n, long ms)
{
    snprintf(buf, n, "%02ld:%02ld:%02ld,%03ld", ms / 3600000, ms / 60000 % 60, ms / 1000 % 60, ms % 1000);
}

static void emit(cJSON *arr, const word *w, int n)
{
    if (n <= 0) return;
    size_t len = 0;
    for (int i = 0; i < n; i++) len += strlen(w[i].w) + 1;
    char *text = malloc(len + 1);
    if (!text) return;
    text[0] = 0;
    cJSON *words = cJSON_CreateArray();
    for (int i = 0; i < n; i++) {
        if (i) strcat(text, " ");
        strcat(text, w[i].w);
        cJSON *wo = cJSON_CreateObject();
        cJSON_AddStringToObject(wo, "word", w[i].w);
        cJSON_AddNumberToObject(wo, "from", lround(w[i].from * 1000));
        cJSON_AddNumberToObject(wo, "to", lround(w[i].to * 1000));
        cJSON_AddNumberToObject(wo, "p", round(w[i].p * 1000) / 1000);
        cJSON_AddItemToArray(words, wo);
    }
    long from = lround(w[0].from * 1000), to = lround(w[n - 1].to * 1000);
    char a[32], b[32];
    stamp(a, sizeof a, from);
    stamp(b, sizeof b, to);
    cJSON *seg = cJSON_CreateObject();
    cJSON *ts = cJSON_AddObjectToObject(seg, "timestamps");
    cJSON_AddStringToObject(ts, "from", a);
    cJSON_AddStringToObject(ts, "to", b);
    cJSON *of = cJSON_AddObjectToObject(seg, "offsets");
    cJSON_AddNumberToObject(of, "from", from);
    cJSON_AddNumberToObject(of, "to", to);
    cJSON_AddStringToObject(seg, "text", text);
    cJSON_AddItemToObject(seg, "words", words);
    cJSON_AddItemToArray(arr, seg);
    free(text);
}

/* Splits one utterance's words into segments: at long pauses, and at max_len characters. */
static void add_utterance(cJSON *arr, word *w, int n, const double *gap_before, int max_len)
{
    int s = 0, chars = 0;
    for (int i = 0; i < n; i++) {
        int wl = (int)strlen(w[i].w) + (i > s ? 1 : 0);
        int cut = i > s && (gap_before[i] >= SPLIT_SIL || (max_len > 0 && chars + wl > max_len));
        if (cut) {
            emit(arr, w + s, i - s);
            s = i;
            chars = 0;
            wl = (int)strlen(w[i].w);
        }
        chars += wl;
    }
    emit(arr, w + s, n - s);
}

static int is_filler(const char *t)
{
    return t[0] == '<' || t[0] == '[' || (t[0] == '+' && t[1] == '+');
}

char *whisper_inf_transcribe(const char *wav_path, const char *language, int translate, int max_len)
{
    if (!g_loaded || !wav_path || access(wav_path, R_OK) != 0) return NULL;
    if (language && *language && strcasecmp(language, "auto") && strcasecmp(language, "en") &&
        strcasecmp(language, "english"))
        return NULL; /* only the US-English model is available */

    const char *tmpd = getenv("TMPDIR");
    char dir[512], wav16[600];
    snprintf(dir, sizeof dir, "%s/whisperps-XXXXXX", tmpd && *tmpd ? tmpd : "/tmp");
    if (!mkdtemp(dir)) return NULL;
    snprintf(wav16, sizeof wav16, "%s/a16k.wav", dir);
    const char *conv[] = {"ffmpeg", "-hide_banner", "-nostdin", "-y", "-loglevel", "error", "-i", wav_path,
                          "-vn", "-ac", "1", "-ar", "16000", "-c:a", "pcm_s16le", wav16, NULL};
    sbuf out = {0};
    int rc = proc_run(conv, NULL, 0, NULL, NULL);
    if (rc == 0) {
        const char *asr[] = {"pocketsphinx_continuous", "-infile", wav16, "-time", "yes", "-logfn", "/dev/null",
                             "-hmm", PS_MODEL "/en-us", "-lm", PS_MODEL "/en-us.lm.bin",
                             "-dict", PS_MODEL "/cmudict-en-us.dict", NULL};
        rc = proc_run(asr, NULL, 0, &out, NULL);
    }
    unlink(wav16);
    rmdir(dir);
    if (rc != 0) { sb_free(&out); return NULL; }

    cJSON *root = cJSON_CreateObject();
    cJSON *params = cJSON_AddObjectToObject(root, "params");
    cJSON_AddStringToObject(params, "model", g_model);
    cJSON_AddStringToObject(params, "language", "en");
    cJSON_AddBoolToObject(params, "translate", translate != 0);
    cJSON_AddNumberToObject(params, "max_len", max_len);
    cJSON *res = cJSON_AddObjectToObject(root, "result");
    cJSON_AddStringToObject(res, "language", "en");
    cJSON *arr = cJSON_AddArrayToObject(root, "transcription");

    int cap = 64, n = 0;
    word *w = malloc(sizeof(word) * cap);
    double *gap = malloc(sizeof(double) * cap);
    double last_end = -1;
    char *save = NULL;
    for (char *line = out.data ? strtok_r(out.data, "\n", &save) : NULL; line && w && gap;
         line = strtok_r(NULL, "\n", &save)) {
        char tok[128];
        double a, b, p;
        if (sscanf(line, "%127s %lf %lf %lf", tok, &a, &b, &p) != 4) continue; /* hypothesis line */
        if (!strcmp(tok, "<s>")) { n = 0; last_end = -1; continue; }
        if (!strcmp(tok, "</s>")) { add_utterance(arr, w, n, gap, max_len); n = 0; continue; }
        if (is_filler(tok)) continue;
        char *paren = strchr(tok, '(');
        if (paren && paren != tok) *paren = 0;
        if (n == cap) {
            cap *= 2;
            word *nw = realloc(w, sizeof(word) * cap);
            double *ng = realloc(gap, sizeof(double) * cap);
            if (nw) w = nw;
            if (ng) gap = ng;
            if (!nw || !ng) break;
        }
        snprintf(w[n].w, sizeof w[n].w, "%s", tok);
        w[n].from = a;
        w[n].to = b;
        w[n].p = p;
        gap[n] = last_end < 0 ? 0 : a - last_end;
        last_end = b;
        n++;
    }
    if (w && n > 0) add_utterance(arr, w, n, gap, max_len);
    free(w);
    free(gap);
    sb_free(&out);
    char *js = cJSON_PrintUnformatted(root);
    cJSON_Delete(root);
    return js;
}
