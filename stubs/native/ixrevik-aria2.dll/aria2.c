/*
 * Stand-in for the native library ixrevik-aria2.dll, which can't be had.
 * It runs Debian's aria2c as a child with JSON-RPC enabled on a free loopback port with a
 * random secret, and drives downloads (HTTP/FTP URIs, .torrent files, magnet links) through
 * aria2's JSON-RPC over plain HTTP sockets: add, pause, resume, remove, status, progress, files.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <cjson/cJSON.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include "../common/proc.h"

enum { S_QUEUED = 0, S_ACTIVE = 1, S_PAUSED = 2, S_COMPLETE = 3, S_ERROR = 4, S_SEEDING = 5, S_NOTFOUND = -1 };

typedef struct {
    char gid[40];
    int removed, status;
    double pct;
    long long speed, total, done;
    char err[512];
    char *files;
    char *ret[2];
    int reti;
} dl;

static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;
static dl *g_dl;
static int g_n, g_cap;
static pid_t g_pid;
static int g_port;
static char g_token[48];
static char g_version[64];
static int g_rpc_id;

static void sleep_ms(int ms)
{
    struct timespec ts = {ms / 1000, (long)(ms % 1000) * 1000000L};
    while (nanosleep(&ts, &ts) < 0 && errno == EINTR) {}
}

/* One JSON-RPC call; params get the secret token prepended. Returns the "result" (caller frees). */
static cJSON *rpc(const char *method, cJSON *params, char *errbuf, size_t errsz)
{
    if (errbuf && errsz) errbuf[0] = 0;
    cJSON *req = cJSON_CreateObject();
    cJSON_AddStringToObject(req, "jsonrpc", "2.0");
    char idbuf[16];
    snprintf(idbuf, sizeof idbuf, "%d", ++g_rpc_id);
    cJSON_AddStringToObject(req, "id", idbuf);
    cJSON_AddStringToObject(req, "method", method);
    if (!params) params = cJSON_CreateArray();
    cJSON_InsertItemInArray(params, 0, cJSON_CreateString(g_token));
    cJSON_AddItemToObject(req, "params", params);
    char *body = cJSON_PrintUnformatted(req);
    cJSON_Delete(req);
    if (!body) return NULL;

    cJSON *result = NULL;
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    struct sockaddr_in sa = {0};
    sa.sin_family = AF_INET;
    sa.sin_port = htons((uint16_t)g_port);
    sa.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    struct timeval tv = {15, 0};
    sbuf resp = {0};
    if (fd < 0) goto out;
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    if (connect(fd, (struct sockaddr *)&sa, sizeof sa) != 0) {
        if (errbuf) snprintf(errbuf, errsz, "aria2 RPC unreachable");
        goto out;
    }
    char head[256];
    size_t blen = strlen(body);
    int hl = snprintf(head, sizeof head,
                      "POST /jsonrpc HTTP/1.1\r\nHost: 127.0.0.1:%d\r\nContent-Type: application/json\r\n"
                      "Content-Length: %zu\r\nConnection: close\r\n\r\n", g_port, blen);
    sbuf reqb = {0};
    sb_add(&reqb, head, (size_t)hl);
    sb_add(&reqb, body, blen);
    size_t off = 0;
    while (reqb.data && off < reqb.len) {
        ssize_t w = send(fd, reqb.data + off, reqb.len - off, MSG_NOSIGNAL);
        if (w <= 0) break;
        off += (size_t)w;
    }
    sb_free(&reqb);
    char buf[16384];
    long clen = -1;
    size_t hdr_end = 0;
    for (;;) {
        ssize_t r = recv(fd, buf, sizeof buf, 0);
        if (r <= 0) break;
        sb_add(&resp, buf, (size_t)r);
        if (!hdr_end && resp.data) {
            char *e = strstr(resp.data, "\r\n\r\n");
            if (e) {
                hdr_end = (size_t)(e - resp.data) + 4;
                char *cl = strcasestr(resp.data, "\r\nContent-Length:");
                if (cl && cl < e) clen = strtol(cl + 17, NULL, 10);
            }
        }
        if (hdr_end && clen >= 0 && resp.len >= hdr_end + (size_t)clen) break;
    }
    if (!hdr_end) {
        if (errbuf) snprintf(errbuf, errsz, "no response from aria2");
        goto out;
    }
    cJSON *doc = cJSON_Parse(resp.data + hdr_end);
    cJSON *res = doc ? cJSON_DetachItemFromObject(doc, "result") : NULL;
    if (res) result = res;
    else if (errbuf) {
        cJSON *e = doc ? cJSON_GetObjectItem(doc, "error") : NULL;
        cJSON *m = e ? cJSON_GetObjectItem(e, "message") : NULL;
        snprintf(errbuf, errsz, "%s", cJSON_IsString(m) ? m->valuestring : "bad RPC response");
    }
    cJSON_Delete(doc);
out:
    if (fd >= 0) close(fd);
    sb_free(&resp);
    free(body);
    return result;
}

static cJSON *params(const char *gid)
{
    cJSON *p = cJSON_CreateArray();
    if (gid) cJSON_AddItemToArray(p, cJSON_CreateString(gid));
    return p;
}

static long long jll(cJSON *o, const char *k)
{
    cJSON *v = cJSON_GetObjectItem(o, k);
    if (cJSON_IsString(v)) return atoll(v->valuestring);
    if (cJSON_IsNumber(v)) return (long long)v->valuedouble;
    return 0;
}

static const char *jstr(cJSON *o, const char *k)
{
    cJSON *v = cJSON_GetObjectItem(o, k);
    return cJSON_IsString(v) ? v->valuestring : "";
}

static int alive(void)
{
    if (g_pid <= 0) return 0;
    if (waitpid(g_pid, NULL, WNOHANG) == g_pid) {
        g_pid = 0;
        return 0;
    }
    return 1;
}

static dl *get(int id)
{
    return (id >= 0 && id < g_n) ? &g_dl[id] : NULL;
}

/* Refreshes a download's cached state from aria2 (following metadata -> real download). */
static void refresh(dl *d)
{
    if (d->removed || !g_pid) return;
    for (int hop = 0; hop < 4; hop++) {
        cJSON *p = params(d->gid);
        cJSON *keys = cJSON_CreateArray();
        const char *k[] = {"status", "totalLength", "completedLength", "downloadSpeed", "errorMessage",
                           "followedBy", "files", "seeder"};
        for (size_t i = 0; i < sizeof k / sizeof k[0]; i++) cJSON_AddItemToArray(keys, cJSON_CreateString(k[i]));
        cJSON_AddItemToArray(p, keys);
        char err[256];
        cJSON *st = rpc("aria2.tellStatus", p, err, sizeof err);
        if (!st) {
            if (strstr(err, "not found")) { d->status = S_NOTFOUND; d->removed = 1; }
            return;
        }
        const char *s = jstr(st, "status");
        cJSON *fb = cJSON_GetObjectItem(st, "followedBy");
        if (!strcmp(s, "complete") && cJSON_IsArray(fb) && cJSON_GetArraySize(fb) > 0 &&
            cJSON_IsString(cJSON_GetArrayItem(fb, 0))) {
            snprintf(d->gid, sizeof d->gid, "%s", cJSON_GetArrayItem(fb, 0)->valuestring);
            cJSON_Delete(st);
            continue;
        }
        d->total = jll(st, "totalLength");
        d->done = jll(st, "completedLength");
        d->speed = jll(st, "downloadSpeed");
        d->pct = d->total > 0 ? 100.0 * (double)d->done / (double)d->total : 0;
        if (!strcmp(s, "active")) d->status = !strcmp(jstr(st, "seeder"), "true") ? S_SEEDING : S_ACTIVE;
        else if (!strcmp(s, "waiting")) { d->status = S_QUEUED; d->speed = 0; }
        else if (!strcmp(s, "paused")) { d->status = S_PAUSED; d->speed = 0; }
        else if (!strcmp(s, "complete")) { d->status = S_COMPLETE; d->pct = 100; d->speed = 0; }
        else if (!strcmp(s, "error")) {
            d->status = S_ERROR;
            d->speed = 0;
            snprintf(d->err, sizeof d->err, "%s", *jstr(st, "errorMessage") ? jstr(st, "errorMessage") : "download failed");
        } else if (!strcmp(s, "removed")) { d->status = S_NOTFOUND; d->speed = 0; }
        cJSON *arr = cJSON_CreateArray(), *f;
        cJSON_ArrayForEach(f, cJSON_GetObjectItem(st, "files")) {
            const char *path = jstr(f, "path");
            if (*path) cJSON_AddItemToArray(arr, cJSON_CreateString(path));
        }
        free(d->files);
        d->files = cJSON_PrintUnformatted(arr);
        cJSON_Delete(arr);
        cJSON_Delete(st);
        return;
    }
}

static int add(const char *method, cJSON *p)
{
    if (!alive()) return -1;
    char err[256];
    cJSON *r = rpc(method, p, err, sizeof err);
    if (!cJSON_IsString(r)) { cJSON_Delete(r); return -1; }
    if (g_n == g_cap) {
        int nc = g_cap ? g_cap * 2 : 16;
        dl *nd = realloc(g_dl, sizeof(dl) * (size_t)nc);
        if (!nd) { cJSON_Delete(r); return -1; }
        g_dl = nd;
        g_cap = nc;
    }
    dl *d = &g_dl[g_n];
    memset(d, 0, sizeof *d);
    snprintf(d->gid, sizeof d->gid, "%s", r->valuestring);
    cJSON_Delete(r);
    d->status = S_QUEUED;
    return g_n++;
}

static const char *keep(dl *d, char *s)
{
    d->reti ^= 1;
    free(d->ret[d->reti]);
    d->ret[d->reti] = s;
    return s;
}

int aria2_dl_init(void)
{
    pthread_mutex_lock(&g_mu);
    if (alive()) { pthread_mutex_unlock(&g_mu); return 0; }
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    struct sockaddr_in sa = {0};
    socklen_t sl = sizeof sa;
    sa.sin_family = AF_INET;
    sa.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (fd < 0 || bind(fd, (struct sockaddr *)&sa, sizeof sa) != 0 || getsockname(fd, (struct sockaddr *)&sa, &sl) != 0) {
        if (fd >= 0) close(fd);
        pthread_mutex_unlock(&g_mu);
        return -1;
    }
    close(fd);
    g_port = ntohs(sa.sin_port);
    unsigned char rnd[16];
    if (getrandom(rnd, sizeof rnd, 0) != (ssize_t)sizeof rnd) { pthread_mutex_unlock(&g_mu); return -1; }
    char secret[33];
    for (int i = 0; i < 16; i++) sprintf(secret + 2 * i, "%02x", rnd[i]);
    snprintf(g_token, sizeof g_token, "token:%s", secret);
    char a_port[48], a_secret[64], a_stop[48];
    snprintf(a_port, sizeof a_port, "--rpc-listen-port=%d", g_port);
    snprintf(a_secret, sizeof a_secret, "--rpc-secret=%s", secret);
    snprintf(a_stop, sizeof a_stop, "--stop-with-process=%d", (int)getpid());
    const char *argv[] = {"aria2c", "--enable-rpc=true", "--rpc-listen-all=false", a_port, a_secret, a_stop,
                          "--rpc-max-request-size=64M", "--quiet=true", "--continue=true",
                          "--file-allocation=none", "--auto-file-renaming=true", "--max-concurrent-downloads=8",
                          NULL};
    g_pid = proc_start(argv, NULL, NULL, NULL);
    if (g_pid <= 0) { g_pid = 0; pthread_mutex_unlock(&g_mu); return -2; }
    int ok = 0;
    for (int i = 0; i < 100 && alive(); i++) {
        cJSON *v = rpc("aria2.getVersion", NULL, NULL, 0);
        if (v) {
            snprintf(g_version, sizeof g_version, "aria2 %s", jstr(v, "version"));
            cJSON_Delete(v);
            ok = 1;
            break;
        }
        sleep_ms(50);
    }
    if (!ok) {
        if (g_pid > 0) { kill(g_pid, SIGKILL); waitpid(g_pid, NULL, 0); }
        g_pid = 0;
        pthread_mutex_unlock(&g_mu);
        return -3;
    }
    pthread_mutex_unlock(&g_mu);
    return 0;
}

static cJSON *dir_opts(const char *dir)
{
    cJSON *o = cJSON_CreateObject();
    if (dir && *dir) cJSON_AddStringToObject(o, "dir", dir);
    return o;
}

int aria2_dl_add_uri(const char *url, const char *output_dir, const char *filename, int connections)
{
    if (!url || !*url) return -1;
    cJSON *p = cJSON_CreateArray();
    cJSON *uris = cJSON_CreateArray();
    cJSON_AddItemToArray(uris, cJSON_CreateString(url));
    cJSON_AddItemToArray(p, uris);
    cJSON *o = dir_opts(output_dir);
    if (filename && *filename) cJSON_AddStringToObject(o, "out", filename);
    if (connections < 1) connections = 1;
    char n[16], per[16];
    snprintf(n, sizeof n, "%d", connections > 64 ? 64 : connections);
    snprintf(per, sizeof per, "%d", connections > 16 ? 16 : connections);
    cJSON_AddStringToObject(o, "split", n);
    cJSON_AddStringToObject(o, "max-connection-per-server", per);
    cJSON_AddStringToObject(o, "min-split-size", "1M");
    cJSON_AddItemToArray(p, o);
    pthread_mutex_lock(&g_mu);
    int id = add("aria2.addUri", p);
    pthread_mutex_unlock(&g_mu);
    return id;
}

int aria2_dl_add_torrent(const char *torrent_path, const char *output_dir)
{
    FILE *f = torrent_path ? fopen(torrent_path, "rb") : NULL;
    if (!f) return -1;
    sbuf raw = {0};
    char buf[8192];
    size_t r;
    while ((r = fread(buf, 1, sizeof buf, f)) > 0) sb_add(&raw, buf, r);
    fclose(f);
    if (!raw.len) { sb_free(&raw); return -1; }
    static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    size_t olen = (raw.len + 2) / 3 * 4;
    char *enc = malloc(olen + 1);
    if (!enc) { sb_free(&raw); return -1; }
    const unsigned char *s = (const unsigned char *)raw.data;
    size_t j = 0;
    for (size_t i = 0; i < raw.len; i += 3) {
        unsigned v = (unsigned)s[i] << 16 | (i + 1 < raw.len ? (unsigned)s[i + 1] << 8 : 0) |
                     (i + 2 < raw.len ? s[i + 2] : 0);
        enc[j++] = b64[v >> 18 & 63];
        enc[j++] = b64[v >> 12 & 63];
        enc[j++] = i + 1 < raw.len ? b64[v >> 6 & 63] : '=';
        enc[j++] = i + 2 < raw.len ? b64[v & 63] : '=';
    }
    enc[j] = 0;
    sb_free(&raw);
    cJSON *p = cJSON_CreateArray();
    cJSON_AddItemToArray(p, cJSON_CreateString(enc));
    free(enc);
    cJSON_AddItemToArray(p, cJSON_CreateArray());
    cJSON *o = dir_opts(output_dir);
    cJSON_AddStringToObject(o, "check-integrity", "true");
    cJSON_AddItemToArray(p, o);
    pthread_mutex_lock(&g_mu);
    int id = add("aria2.addTorrent", p);
    pthread_mutex_unlock(&g_mu);
    return id;
}

int aria2_dl_add_magnet(const char *magnet_uri, const char *output_dir)
{
    if (!magnet_uri || strncasecmp(magnet_uri, "magnet:", 7) != 0) return -1;
    cJSON *p = cJSON_CreateArray();
    cJSON *uris = cJSON_CreateArray();
    cJSON_AddItemToArray(uris, cJSON_CreateString(magnet_uri));
    cJSON_AddItemToArray(p, uris);
    cJSON *o = dir_opts(output_dir);
    cJSON_AddStringToObject(o, "check-integrity", "true");
    cJSON_AddItemToArray(p, o);
    pthread_mutex_lock(&g_mu);
    int id = add("aria2.addUri", p);
    pthread_mutex_unlock(&g_mu);
    return id;
}

static int simple_call(int id, const char *method, int want_status)
{
    pthread_mutex_lock(&g_mu);
    dl *d = get(id);
    int rc = -1;
    if (d && !d->removed && alive()) {
        refresh(d);
        cJSON *r = rpc(method, params(d->gid), NULL, 0);
        if (r) rc = 0;
        cJSON_Delete(r);
        refresh(d);
        if (rc != 0 && d->status == want_status) rc = 0;
    }
    pthread_mutex_unlock(&g_mu);
    return rc;
}

int aria2_dl_pause(int id) { return simple_call(id, "aria2.forcePause", S_PAUSED); }
int aria2_dl_resume(int id) { return simple_call(id, "aria2.unpause", S_ACTIVE); }

int aria2_dl_cancel(int id)
{
    pthread_mutex_lock(&g_mu);
    dl *d = get(id);
    int rc = -1;
    if (d && !d->removed) {
        if (alive()) {
            refresh(d);
            if (d->status == S_QUEUED || d->status == S_ACTIVE || d->status == S_PAUSED || d->status == S_SEEDING) {
                cJSON_Delete(rpc("aria2.forceRemove", params(d->gid), NULL, 0));
                for (int i = 0; i < 40; i++) {
                    cJSON *p = params(d->gid);
                    cJSON *keys = cJSON_CreateArray();
                    cJSON_AddItemToArray(keys, cJSON_CreateString("status"));
                    cJSON_AddItemToArray(p, keys);
                    cJSON *st = rpc("aria2.tellStatus", p, NULL, 0);
                    int stopped = !st || strcmp(jstr(st, "status"), "active") != 0;
                    cJSON_Delete(st);
                    if (stopped) break;
                    sleep_ms(25);
                }
            }
            cJSON_Delete(rpc("aria2.removeDownloadResult", params(d->gid), NULL, 0));
        }
        d->removed = 1;
        d->status = S_NOTFOUND;
        d->speed = 0;
        rc = 0;
    }
    pthread_mutex_unlock(&g_mu);
    return rc;
}

int aria2_dl_get_progress(int id, double *percent, long long *speed_bps, long long *total_bytes,
                          long long *downloaded_bytes)
{
    pthread_mutex_lock(&g_mu);
    dl *d = get(id);
    if (!d) { pthread_mutex_unlock(&g_mu); return -1; }
    refresh(d);
    if (percent) *percent = d->pct;
    if (speed_bps) *speed_bps = d->speed;
    if (total_bytes) *total_bytes = d->total;
    if (downloaded_bytes) *downloaded_bytes = d->done;
    pthread_mutex_unlock(&g_mu);
    return 0;
}

int aria2_dl_get_status(int id)
{
    pthread_mutex_lock(&g_mu);
    dl *d = get(id);
    int st = S_NOTFOUND;
    if (d) {
        alive();
        refresh(d);
        if (!d->removed && !g_pid && d->status != S_COMPLETE) {
            d->status = S_ERROR;
            snprintf(d->err, sizeof d->err, "the aria2 engine has stopped");
        }
        st = d->removed ? S_NOTFOUND : d->status;
    }
    pthread_mutex_unlock(&g_mu);
    return st;
}

const char *aria2_dl_get_error(int id)
{
    pthread_mutex_lock(&g_mu);
    dl *d = get(id);
    const char *r = d ? keep(d, strdup(d->err)) : NULL;
    pthread_mutex_unlock(&g_mu);
    return r;
}

const char *aria2_dl_get_files(int id)
{
    pthread_mutex_lock(&g_mu);
    dl *d = get(id);
    const char *r = NULL;
    if (d) {
        refresh(d);
        r = keep(d, strdup(d->files ? d->files : "[]"));
    }
    pthread_mutex_unlock(&g_mu);
    return r;
}

int aria2_dl_get_active_count(void)
{
    pthread_mutex_lock(&g_mu);
    int n = 0;
    if (alive()) {
        cJSON *s = rpc("aria2.getGlobalStat", NULL, NULL, 0);
        if (s) n = (int)(jll(s, "numActive") + jll(s, "numWaiting"));
        cJSON_Delete(s);
    }
    pthread_mutex_unlock(&g_mu);
    return n;
}

int aria2_dl_run(int timeout_ms)
{
    if (timeout_ms > 0) sleep_ms(timeout_ms > 5000 ? 5000 : timeout_ms);
    pthread_mutex_lock(&g_mu);
    int n = -1;
    if (alive()) {
        cJSON *s = rpc("aria2.getGlobalStat", NULL, NULL, 0);
        if (s) n = (int)jll(s, "numActive");
        cJSON_Delete(s);
    }
    pthread_mutex_unlock(&g_mu);
    return n;
}

const char *aria2_dl_version(void)
{
    return g_version;
}

void aria2_dl_shutdown(void)
{
    pthread_mutex_lock(&g_mu);
    if (alive()) {
        cJSON_Delete(rpc("aria2.forceShutdown", NULL, NULL, 0));
        int gone = 0;
        for (int i = 0; i < 100 && !gone; i++) {
            if (waitpid(g_pid, NULL, WNOHANG) == g_pid) gone = 1;
            else sleep_ms(30);
        }
        if (!gone) { kill(g_pid, SIGKILL); waitpid(g_pid, NULL, 0); }
    }
    g_pid = 0;
    for (int i = 0; i < g_n; i++) {
        free(g_dl[i].files);
        free(g_dl[i].ret[0]);
        free(g_dl[i].ret[1]);
    }
    free(g_dl);
    g_dl = NULL;
    g_n = g_cap = 0;
    pthread_mutex_unlock(&g_mu);
}
