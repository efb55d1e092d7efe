/*
 * Stand-in for the native library ixrevik-videocut.dll, which can't be had.
 * It probes media (duration, streams, keyframes) with ffprobe and cuts a range losslessly
 * with ffmpeg stream copy (the in point snapped to the keyframe at or before it), running
 * each cut on its own thread with progress read from ffmpeg's -progress output.
 */
#define _GNU_SOURCE
#include <cjson/cJSON.h>
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "../common/proc.h"

enum { ST_IDLE = 0, ST_RUNNING = 2, ST_DONE = 3, ST_CANCELLED = 4, ST_ERROR = 5 };
#define MAX_SESS 64
#define RING 4

typedef struct {
    double *t;
    int n;
} kflist;

typedef struct {
    int used, id;
    char *in, *out;
    long long start_ms, end_ms, snapped_ms, cut_ms, out_time_ms, elapsed_ms;
    double percent;
    char speed[32];
    int state, cancel, joinable;
    pid_t pid;
    char err[512];
    pthread_t th;
    char *ret[RING];
    int reti;
} session;

static session g_sess[MAX_SESS];
static int g_next_id = 1;
static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;
static __thread char *t_probe;

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static double jnum(cJSON *o, const char *k)
{
    cJSON *v = cJSON_GetObjectItemCaseSensitive(o, k);
    if (cJSON_IsNumber(v)) return v->valuedouble;
    if (cJSON_IsString(v) && v->valuestring) return atof(v->valuestring);
    return NAN;
}

static const char *jstr(cJSON *o, const char *k)
{
    cJSON *v = cJSON_GetObjectItemCaseSensitive(o, k);
    return cJSON_IsString(v) ? v->valuestring : NULL;
}

static double rate(const char *s)
{
    int a = 0, b = 0;
    if (!s || sscanf(s, "%d/%d", &a, &b) != 2 || a <= 0 || b <= 0) return 0;
    return (double)a / b;
}

static int cmp_d(const void *a, const void *b)
{
    double x = *(const double *)a, y = *(const double *)b;
    return x < y ? -1 : x > y;
}

/* Keyframe times (seconds, relative to the file's start) of stream index vidx. */
static void read_keyframes(const char *path, int vidx, double start, kflist *kf)
{
    char spec[32];
    snprintf(spec, sizeof spec, "%d", vidx);
    const char *argv[] = {"ffprobe", "-v", "error", "-select_streams", spec, "-show_entries",
                          "packet=pts_time,dts_time,flags", "-of", "csv=p=0", path, NULL};
    sbuf out = {0};
    kf->t = NULL;
    kf->n = 0;
    if (proc_run(argv, NULL, 0, &out, NULL) != 0 || !out.data) { sb_free(&out); return; }
    int cap = 0;
    for (char *line = strtok(out.data, "\n"); line; line = strtok(NULL, "\n")) {
        char *f1 = line, *f2 = strchr(f1, ',');
        if (!f2) continue;
        *f2++ = 0;
        char *f3 = strchr(f2, ',');
        if (!f3) continue;
        *f3++ = 0;
        if (!strchr(f3, 'K')) continue;
        double t;
        if (strcmp(f1, "N/A") != 0) t = atof(f1);
        else if (strcmp(f2, "N/A") != 0) t = atof(f2);
        else continue;
        t -= start;
        if (t < 0) t = 0;
        if (kf->n == cap) {
            cap = cap ? cap * 2 : 256;
            double *p = realloc(kf->t, sizeof(double) * cap);
            if (!p) break;
            kf->t = p;
        }
        kf->t[kf->n++] = t;
    }
    sb_free(&out);
    if (kf->n > 1) qsort(kf->t, kf->n, sizeof(double), cmp_d);
}

/* Runs ffprobe on path; builds the probe JSON. Returns the JSON (caller frees) and fills out params. */
static char *probe_json(const char *path, long long *dur_ms_out, kflist *kf_out)
{
    cJSON *root = cJSON_CreateObject();
    kflist kf = {0};
    long long dur_ms = 0;
    struct stat st;
    if (!path || !*path || stat(path, &st) != 0) {
        cJSON_AddBoolToObject(root, "ok", 0);
        cJSON_AddStringToObject(root, "error", path && *path ? strerror(errno) : "no input path");
        goto done;
    }
    const char *argv[] = {"ffprobe", "-v", "error", "-print_format", "json", "-show_format",
                          "-show_streams", path, NULL};
    sbuf out = {0}, err = {0};
    int rc = proc_run(argv, NULL, 0, &out, &err);
    cJSON *pj = (rc == 0 && out.data) ? cJSON_Parse(out.data) : NULL;
    if (!pj) {
        char msg[512];
        last_line(err.data, msg, sizeof msg);
        cJSON_AddBoolToObject(root, "ok", 0);
        cJSON_AddStringToObject(root, "error", rc < 0 ? "ffprobe not found" : (*msg ? msg : "not a media file"));
        sb_free(&out);
        sb_free(&err);
        goto done;
    }
    sb_free(&out);
    sb_free(&err);
    cJSON *fmt = cJSON_GetObjectItemCaseSensitive(pj, "format");
    double start = fmt ? jnum(fmt, "start_time") : NAN;
    if (isnan(start)) start = 0;
    double dur = fmt ? jnum(fmt, "duration") : NAN;
    cJSON *streams = cJSON_GetObjectItemCaseSensitive(pj, "streams");
    cJSON *arr = cJSON_CreateArray();
    int vidx = -1;
    double maxsd = 0;
    cJSON *s;
    cJSON_ArrayForEach(s, streams) {
        const char *type = jstr(s, "codec_type");
        const char *codec = jstr(s, "codec_name");
        cJSON *o = cJSON_CreateObject();
        double sd = jnum(s, "duration");
        if (!isnan(sd) && sd > maxsd) maxsd = sd;
        cJSON_AddNumberToObject(o, "index", jnum(s, "index"));
        cJSON *disp = cJSON_GetObjectItemCaseSensitive(s, "disposition");
        int pic = disp && jnum(disp, "attached_pic") == 1;
        if (type && !strcmp(type, "video") && !pic) {
            double fps = rate(jstr(s, "avg_frame_rate"));
            if (fps <= 0) fps = rate(jstr(s, "r_frame_rate"));
            cJSON_AddStringToObject(o, "type", "video");
            cJSON_AddStringToObject(o, "codec", codec ? codec : "");
            cJSON_AddNumberToObject(o, "width", isnan(jnum(s, "width")) ? 0 : jnum(s, "width"));
            cJSON_AddNumberToObject(o, "height", isnan(jnum(s, "height")) ? 0 : jnum(s, "height"));
            cJSON_AddNumberToObject(o, "fps", round(fps * 1000) / 1000);
            if (vidx < 0) vidx = (int)jnum(s, "index");
        } else if (type && !strcmp(type, "audio")) {
            cJSON_AddStringToObject(o, "type", "audio");
            cJSON_AddStringToObject(o, "codec", codec ? codec : "");
            double sr = jnum(s, "sample_rate"), ch = jnum(s, "channels");
            cJSON_AddNumberToObject(o, "sample_rate", isnan(sr) ? 0 : sr);
            cJSON_AddNumberToObject(o, "channels", isnan(ch) ? 0 : ch);
        } else {
            cJSON_AddStringToObject(o, "type", pic ? "image" : (type ? type : "unknown"));
            cJSON_AddStringToObject(o, "codec", codec ? codec : "");
        }
        cJSON_AddItemToArray(arr, o);
    }
    if (isnan(dur) || dur <= 0) dur = maxsd;
    dur_ms = (long long)llround(dur * 1000);
    if (vidx >= 0) read_keyframes(path, vidx, start, &kf);
    cJSON_AddBoolToObject(root, "ok", 1);
    cJSON_AddNumberToObject(root, "duration_ms", (double)dur_ms);
    cJSON_AddNumberToObject(root, "start_ms", (double)llround(start * 1000));
    cJSON_AddNumberToObject(root, "size_bytes", (double)st.st_size);
    const char *fname = fmt ? jstr(fmt, "format_name") : NULL;
    cJSON_AddStringToObject(root, "format", fname ? fname : "");
    cJSON *kfa = cJSON_CreateArray();
    for (int i = 0; i < kf.n; i++) cJSON_AddItemToArray(kfa, cJSON_CreateNumber((double)llround(kf.t[i] * 1000)));
    cJSON_AddItemToObject(root, "keyframes_ms", kfa);
    cJSON_AddItemToObject(root, "streams", arr);
    cJSON_Delete(pj);
done:
    if (dur_ms_out) *dur_ms_out = dur_ms;
    if (kf_out) *kf_out = kf;
    else free(kf.t);
    char *js = cJSON_PrintUnformatted(root);
    cJSON_Delete(root);
    return js;
}

const char *videocut_probe(const char *in_path)
{
    free(t_probe);
    t_probe = probe_json(in_path, NULL, NULL);
    return t_probe;
}

static session *find(int id)
{
    if (id <= 0) return NULL;
    session *s = &g_sess[id % MAX_SESS];
    return (s->used && s->id == id) ? s : NULL;
}

static const char *keep(session *s, char *str)
{
    s->reti = (s->reti + 1) % RING;
    free(s->ret[s->reti]);
    s->ret[s->reti] = str;
    return str;
}

static void finish(session *s, int state, const char *err)
{
    pthread_mutex_lock(&g_mu);
    s->state = state;
    if (err) snprintf(s->err, sizeof s->err, "%s", err);
    s->pid = 0;
    pthread_mutex_unlock(&g_mu);
}

static void *cut_thread(void *arg)
{
    session *s = arg;
    long long t0 = now_ms(), dur_ms = 0;
    kflist kf = {0};
    char *pj = probe_json(s->in, &dur_ms, &kf);
    cJSON *p = cJSON_Parse(pj);
    free(pj);
    int ok = p && cJSON_IsTrue(cJSON_GetObjectItemCaseSensitive(p, "ok"));
    if (!ok) {
        const char *e = p ? jstr(p, "error") : NULL;
        char msg[512];
        snprintf(msg, sizeof msg, "probe failed: %s", e ? e : "unknown");
        cJSON_Delete(p);
        free(kf.t);
        finish(s, ST_ERROR, msg);
        return NULL;
    }
    cJSON_Delete(p);

    double start_s = s->start_ms / 1000.0, kf_s = start_s;
    if (kf.n > 0) {
        kf_s = 0;
        for (int i = 0; i < kf.n && kf.t[i] <= start_s + 0.0005; i++) kf_s = kf.t[i];
    }
    free(kf.t);
    long long end_ms = (s->end_ms < 0 || (dur_ms > 0 && s->end_ms > dur_ms)) ? dur_ms : s->end_ms;
    long long snapped = llround(kf_s * 1000);
    if (end_ms - snapped <= 0) {
        finish(s, ST_ERROR, "empty range after snapping to keyframe");
        return NULL;
    }
    char ss[64], tt[64];
    snprintf(ss, sizeof ss, "%.6f", kf_s > 0 ? kf_s + 0.0001 : 0);
    snprintf(tt, sizeof tt, "%.3f", (end_ms - snapped) / 1000.0);
    int whole_tail = end_ms >= dur_ms;
    const char *argv[40];
    int a = 0;
    argv[a++] = "ffmpeg";
    argv[a++] = "-hide_banner";
    argv[a++] = "-nostdin";
    argv[a++] = "-y";
    argv[a++] = "-loglevel";
    argv[a++] = "error";
    argv[a++] = "-nostats";
    argv[a++] = "-progress";
    argv[a++] = "pipe:1";
    if (kf_s > 0) { argv[a++] = "-ss"; argv[a++] = ss; }
    argv[a++] = "-i";
    argv[a++] = s->in;
    if (!whole_tail) { argv[a++] = "-t"; argv[a++] = tt; }
    argv[a++] = "-map";
    argv[a++] = "0:v?";
    argv[a++] = "-map";
    argv[a++] = "0:a?";
    argv[a++] = "-c";
    argv[a++] = "copy";
    argv[a++] = "-map_metadata";
    argv[a++] = "0";
    argv[a++] = "-avoid_negative_ts";
    argv[a++] = "make_zero";
    argv[a++] = s->out;
    argv[a] = NULL;

    pthread_mutex_lock(&g_mu);
    s->snapped_ms = snapped;
    s->end_ms = end_ms;
    s->cut_ms = end_ms - snapped;
    int out_r = -1, err_r = -1;
    pid_t pid = s->cancel ? -1 : proc_start(argv, NULL, &out_r, &err_r);
    s->pid = pid > 0 ? pid : 0;
    int cancelled = s->cancel;
    pthread_mutex_unlock(&g_mu);
    if (cancelled) { finish(s, ST_CANCELLED, "cancelled"); return NULL; }
    if (pid < 0) { finish(s, ST_ERROR, "cannot start ffmpeg"); return NULL; }

    FILE *fo = fdopen(out_r, "r");
    sbuf err = {0};
    char line[512];
    while (fo && fgets(line, sizeof line, fo)) {
        long long us;
        pthread_mutex_lock(&g_mu);
        if (sscanf(line, "out_time_us=%lld", &us) == 1 && us >= 0) {
            s->out_time_ms = us / 1000;
            double pc = s->cut_ms > 0 ? 100.0 * s->out_time_ms / s->cut_ms : 0;
            s->percent = pc > 99.9 ? 99.9 : pc;
        } else if (!strncmp(line, "speed=", 6)) {
            snprintf(s->speed, sizeof s->speed, "%.31s", line + 6);
            s->speed[strcspn(s->speed, "\r\n")] = 0;
        }
        pthread_mutex_unlock(&g_mu);
    }
    if (fo) fclose(fo);
    else close(out_r);
    ssize_t r;
    while ((r = read(err_r, line, sizeof line)) > 0) sb_add(&err, line, (size_t)r);
    close(err_r);
    int rc = proc_wait(pid);

    pthread_mutex_lock(&g_mu);
    cancelled = s->cancel;
    s->elapsed_ms = now_ms() - t0;
    pthread_mutex_unlock(&g_mu);
    struct stat st;
    if (cancelled) {
        unlink(s->out);
        finish(s, ST_CANCELLED, "cancelled");
    } else if (rc == 0 && stat(s->out, &st) == 0 && st.st_size > 0) {
        pthread_mutex_lock(&g_mu);
        s->percent = 100;
        s->out_time_ms = s->cut_ms;
        pthread_mutex_unlock(&g_mu);
        finish(s, ST_DONE, NULL);
    } else {
        char msg[512];
        last_line(err.data, msg, sizeof msg);
        if (!*msg) snprintf(msg, sizeof msg, "ffmpeg exited with code %d", rc);
        finish(s, ST_ERROR, msg);
    }
    sb_free(&err);
    return NULL;
}

int videocut_start(const char *in_path, const char *out_path, long long start_ms, long long end_ms)
{
    if (!in_path || !*in_path || !out_path || !*out_path) return -1;
    if (access(in_path, R_OK) != 0) return -2;
    if (!strcmp(in_path, out_path)) return -3;
    if (start_ms < 0) start_ms = 0;
    if (end_ms >= 0 && end_ms <= start_ms) return -4;
    pthread_mutex_lock(&g_mu);
    session *s = NULL;
    for (int tries = 0; tries < MAX_SESS && !s; tries++) {
        int id = g_next_id++;
        if (g_next_id <= 0) g_next_id = 1;
        if (!g_sess[id % MAX_SESS].used) {
            s = &g_sess[id % MAX_SESS];
            memset(s, 0, sizeof *s);
            s->id = id;
        }
    }
    if (!s) { pthread_mutex_unlock(&g_mu); return -5; }
    s->used = 1;
    s->in = strdup(in_path);
    s->out = strdup(out_path);
    s->start_ms = start_ms;
    s->end_ms = end_ms;
    s->state = ST_RUNNING;
    int id = s->id;
    if (pthread_create(&s->th, NULL, cut_thread, s) != 0) {
        free(s->in);
        free(s->out);
        s->used = 0;
        pthread_mutex_unlock(&g_mu);
        return -6;
    }
    s->joinable = 1;
    pthread_mutex_unlock(&g_mu);
    return id;
}

int videocut_status(int id)
{
    pthread_mutex_lock(&g_mu);
    session *s = find(id);
    int st = s ? s->state : -1;
    pthread_mutex_unlock(&g_mu);
    return st;
}

const char *videocut_progress(int id)
{
    pthread_mutex_lock(&g_mu);
    session *s = find(id);
    const char *r = NULL;
    if (s) {
        cJSON *o = cJSON_CreateObject();
        cJSON_AddNumberToObject(o, "percent", round(s->percent * 10) / 10);
        cJSON_AddNumberToObject(o, "state", s->state);
        cJSON_AddNumberToObject(o, "out_time_ms", (double)s->out_time_ms);
        cJSON_AddNumberToObject(o, "total_ms", (double)s->cut_ms);
        cJSON_AddStringToObject(o, "speed", s->speed);
        r = keep(s, cJSON_PrintUnformatted(o));
        cJSON_Delete(o);
    }
    pthread_mutex_unlock(&g_mu);
    return r ? r : "{\"percent\":0,\"state\":-1}";
}

const char *videocut_result(int id)
{
    pthread_mutex_lock(&g_mu);
    session *s = find(id);
    const char *r = NULL;
    if (s) {
        cJSON *o = cJSON_CreateObject();
        struct stat st;
        if (s->state == ST_DONE) {
            cJSON_AddBoolToObject(o, "ok", 1);
            cJSON_AddStringToObject(o, "out_path", s->out);
            cJSON_AddNumberToObject(o, "out_size_bytes", stat(s->out, &st) == 0 ? (double)st.st_size : 0);
            cJSON_AddNumberToObject(o, "elapsed_ms", (double)s->elapsed_ms);
            cJSON_AddNumberToObject(o, "start_ms", (double)s->snapped_ms);
            cJSON_AddNumberToObject(o, "requested_start_ms", (double)s->start_ms);
            cJSON_AddNumberToObject(o, "end_ms", (double)s->end_ms);
            cJSON_AddNumberToObject(o, "duration_ms", (double)s->cut_ms);
        } else {
            cJSON_AddBoolToObject(o, "ok", 0);
            cJSON_AddNumberToObject(o, "state", s->state);
            cJSON_AddStringToObject(o, "error", s->state == ST_RUNNING ? "still running" : s->err);
        }
        r = keep(s, cJSON_PrintUnformatted(o));
        cJSON_Delete(o);
    }
    pthread_mutex_unlock(&g_mu);
    return r ? r : "{\"ok\":false,\"error\":\"no such session\"}";
}

void videocut_cancel(int id)
{
    pthread_mutex_lock(&g_mu);
    session *s = find(id);
    if (s && s->state == ST_RUNNING) {
        s->cancel = 1;
        if (s->pid > 0) kill(s->pid, SIGTERM);
    }
    pthread_mutex_unlock(&g_mu);
}

void videocut_free(int id)
{
    pthread_mutex_lock(&g_mu);
    session *s = find(id);
    if (!s) { pthread_mutex_unlock(&g_mu); return; }
    if (s->state == ST_RUNNING) {
        s->cancel = 1;
        if (s->pid > 0) kill(s->pid, SIGTERM);
    }
    int join = s->joinable;
    s->joinable = 0;
    pthread_t th = s->th;
    pthread_mutex_unlock(&g_mu);
    if (join) pthread_join(th, NULL);
    pthread_mutex_lock(&g_mu);
    free(s->in);
    free(s->out);
    for (int i = 0; i < RING; i++) free(s->ret[i]);
    memset(s, 0, sizeof *s);
    pthread_mutex_unlock(&g_mu);
}

static char g_version[128];
static pthread_once_t g_ver_once = PTHREAD_ONCE_INIT;

static void version_init(void)
{
    const char *argv[] = {"ffmpeg", "-hide_banner", "-version", NULL};
    sbuf out = {0};
    if (proc_run(argv, NULL, 0, &out, NULL) == 0 && out.data) {
        char v[64] = "";
        if (sscanf(out.data, "ffmpeg version %63s", v) == 1)
            snprintf(g_version, sizeof g_version, "videocut 1.0 (ffmpeg %s)", v);
    }
    sb_free(&out);
}

const char *videocut_version(void)
{
    pthread_once(&g_ver_once, version_init);
    return g_version;
}
