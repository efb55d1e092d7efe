/*
 * Stand-in for the native library ixrevik-diskbench.dll, which can't be had.
 * It benchmarks the disk behind a folder for real: it writes a test file of
 * the given size there, then times sequential 1 MiB reads and writes (queue
 * depth 8 and 1) and random 4 KiB reads and writes (queue depth 32 and 1),
 * each for the given duration, with pread/pwrite from as many threads as the
 * queue depth. It uses O_DIRECT where the filesystem allows it; elsewhere
 * the page cache is dropped with posix_fadvise(DONTNEED) around reads and
 * writes are flushed with fdatasync inside the timed span. Results are MB/s
 * (10^6 bytes), IOPS and mean latency, as JSON. The test file is removed
 * afterwards. A Windows drive path such as C:\ maps to /.
 *
 * testMask: bit i (0..3) runs the read of test i, bit i+4 its write; the
 * tests are SEQ1M Q8T1, SEQ1M Q1T1, RND4K Q32T1, RND4K Q1T1 in that order.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>

enum { S_IDLE, S_PREPARING, S_RUNNING, S_DONE, S_CANCELLED, S_ERROR };

#define NTESTS 4
#define ALIGN 4096
#define SYNC_EVERY (64LL << 20)

static const struct { const char *name, *detail; int bs, qd, seq; } TESTS[NTESTS] = {
    { "SEQ1M", "Q8T1", 1 << 20, 8, 1 },
    { "SEQ1M", "Q1T1", 1 << 20, 1, 1 },
    { "RND4K", "Q32T1", 4096, 32, 0 },
    { "RND4K", "Q1T1", 4096, 1, 0 },
};

typedef struct {
    int done;
    double mbps, iops, lat_us;
} measure;

typedef struct bench {
    int id;
    char *dir, *file;
    int64_t size;
    int mask, duration_ms;
    int state;                 /* atomic */
    volatile int cancel;
    pthread_t thread;
    int direct, fd;

    pthread_mutex_t mu;        /* guards the fields below */
    char current[64];
    double live_mbps, percent;
    measure res[NTESTS][2];    /* [test][0 read, 1 write] */
    char error[256];

    struct bench *next;
} bench;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static bench *g_list;
static int g_next_id = 1;

static __thread char *t_progress, *t_result;

static double now_s(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void fill_random(unsigned char *p, size_t n, uint64_t *x)
{
    for (size_t i = 0; i + 8 <= n; i += 8) {
        *x ^= *x << 13; *x ^= *x >> 7; *x ^= *x << 17;
        memcpy(p + i, x, 8);
    }
}

static uint64_t next_rand(uint64_t *x)
{
    *x ^= *x << 13; *x ^= *x >> 7; *x ^= *x << 17;
    return *x;
}

static void fail(bench *b, const char *fmt, ...)
{
    pthread_mutex_lock(&b->mu);
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(b->error, sizeof b->error, fmt, ap);
    va_end(ap);
    pthread_mutex_unlock(&b->mu);
}

static void set_progress(bench *b, const char *cur, double live, double pct)
{
    pthread_mutex_lock(&b->mu);
    if (cur) snprintf(b->current, sizeof b->current, "%s", cur);
    b->live_mbps = live;
    b->percent = pct;
    pthread_mutex_unlock(&b->mu);
}

/* ---- one timed phase ---- */

typedef struct {
    bench *b;
    int test, write;
    double t_end;
    int64_t *next_block;       /* sequential: shared block counter */
    int64_t bytes, ops;        /* atomics, summed over workers */
    double lat_sum;            /* guarded by lat_mu */
    pthread_mutex_t lat_mu;
    int err;
} phase;

static void *worker(void *arg)
{
    phase *ph = arg;
    bench *b = ph->b;
    int bs = TESTS[ph->test].bs, seq = TESTS[ph->test].seq;
    int64_t nblocks = b->size / bs, since_sync = 0;
    uint64_t rnd = 0x9E3779B97F4A7C15ULL ^ ((uint64_t)(uintptr_t)&rnd) ^ (uint64_t)(now_s() * 1e9);
    unsigned char *buf;
    double lat = 0;
    if (posix_memalign((void **)&buf, ALIGN, (size_t)bs) != 0) { ph->err = ENOMEM; return NULL; }
    fill_random(buf, (size_t)bs, &rnd);

    while (!b->cancel) {
        int64_t blk = seq ? __atomic_fetch_add(ph->next_block, 1, __ATOMIC_RELAXED) % nblocks
                          : (int64_t)(next_rand(&rnd) % (uint64_t)nblocks);
        off_t off = (off_t)blk * bs;
        double t0 = now_s();
        if (t0 >= ph->t_end) break;
        ssize_t r;
        if (ph->write) {
            memcpy(buf, &t0, sizeof t0);                 /* every block differs */
            r = pwrite(b->fd, buf, (size_t)bs, off);
        } else r = pread(b->fd, buf, (size_t)bs, off);
        if (r != bs) { ph->err = r < 0 ? errno : EIO; break; }
        if (!b->direct) {
            if (!ph->write) posix_fadvise(b->fd, off, bs, POSIX_FADV_DONTNEED);
            else if ((since_sync += bs) >= SYNC_EVERY) { fdatasync(b->fd); since_sync = 0; }
        }
        lat += now_s() - t0;
        __atomic_add_fetch(&ph->bytes, bs, __ATOMIC_RELAXED);
        __atomic_add_fetch(&ph->ops, 1, __ATOMIC_RELAXED);
    }
    free(buf);
    pthread_mutex_lock(&ph->lat_mu);
    ph->lat_sum += lat;
    pthread_mutex_unlock(&ph->lat_mu);
    return NULL;
}

static int run_phase(bench *b, int test, int write, double units_done, double units_total)
{
    char label[64];
    snprintf(label, sizeof label, "%s %s %s", TESTS[test].name, TESTS[test].detail, write ? "Write" : "Read");
    set_progress(b, label, 0, 100.0 * units_done / units_total);

    if (!b->direct && !write) {
        fdatasync(b->fd);
        posix_fadvise(b->fd, 0, 0, POSIX_FADV_DONTNEED);
    }
    /* no readahead: pages read ahead would outlive the per-read DONTNEED and be served from cache */
    posix_fadvise(b->fd, 0, 0, POSIX_FADV_RANDOM);

    int qd = TESTS[test].qd;
    int64_t next_block = 0;
    phase ph = { .b = b, .test = test, .write = write, .next_block = &next_block };
    pthread_mutex_init(&ph.lat_mu, NULL);
    pthread_t th[32];
    int started = 0;
    double t0 = now_s(), dur = b->duration_ms / 1000.0;
    ph.t_end = t0 + dur;
    for (; started < qd; started++)
        if (pthread_create(&th[started], NULL, worker, &ph) != 0) break;

    while (now_s() < ph.t_end && !b->cancel && !ph.err) {
        struct timespec ts = { 0, 100 * 1000 * 1000 };
        nanosleep(&ts, NULL);
        double el = now_s() - t0;
        double frac = el / dur > 1 ? 1 : el / dur;
        set_progress(b, NULL, __atomic_load_n(&ph.bytes, __ATOMIC_RELAXED) / 1e6 / el,
                     100.0 * (units_done + frac * 0.99) / units_total);
    }
    for (int i = 0; i < started; i++) pthread_join(th[i], NULL);
    if (write) fdatasync(b->fd);                 /* the flush belongs to the write time */
    double secs = now_s() - t0;
    pthread_mutex_destroy(&ph.lat_mu);

    if (ph.err) { fail(b, "%s failed: %s", label, strerror(ph.err)); return -1; }
    if (started == 0) { fail(b, "cannot start I/O threads"); return -1; }
    if (b->cancel) return -1;
    pthread_mutex_lock(&b->mu);
    measure *m = &b->res[test][write];
    m->done = 1;
    m->mbps = ph.bytes / 1e6 / secs;
    m->iops = ph.ops / secs;
    m->lat_us = ph.ops ? ph.lat_sum / ph.ops * 1e6 : 0;
    pthread_mutex_unlock(&b->mu);
    return 0;
}

/* ---- the test file ---- */

static int prepare(bench *b, double units_total)
{
    struct statvfs vs;
    if (statvfs(b->dir, &vs) == 0) {
        int64_t avail = (int64_t)vs.f_bavail * (int64_t)vs.f_frsize;
        if (avail < b->size + (64LL << 20)) {
            fail(b, "not enough free space in %s: %lld MB free, %lld MB needed",
                 b->dir, (long long)(avail >> 20), (long long)((b->size >> 20) + 64));
            return -1;
        }
    }
    int fd = open(b->file, O_RDWR | O_CREAT | O_EXCL | O_CLOEXEC | O_DIRECT, 0600);
    b->direct = fd >= 0;
    if (fd < 0 && errno == EINVAL) fd = open(b->file, O_RDWR | O_CREAT | O_EXCL | O_CLOEXEC, 0600);
    if (fd < 0) { fail(b, "cannot create %s: %s", b->file, strerror(errno)); return -1; }
    b->fd = fd;

    const size_t chunk = 1 << 20;
    unsigned char *buf;
    uint64_t rnd = 0x2545F4914F6CDD1DULL ^ (uint64_t)b->id;
    if (posix_memalign((void **)&buf, ALIGN, chunk) != 0) { fail(b, "out of memory"); return -1; }
    double t0 = now_s();
    for (int64_t off = 0; off < b->size && !b->cancel; off += (int64_t)chunk) {
        fill_random(buf, chunk, &rnd);
        ssize_t w = pwrite(fd, buf, chunk, off);
        if (w < 0 && errno == EINVAL && b->direct && off == 0) {
            /* the filesystem took O_DIRECT at open but refuses it on write */
            int fl = fcntl(fd, F_GETFL);
            fcntl(fd, F_SETFL, fl & ~O_DIRECT);
            b->direct = 0;
            w = pwrite(fd, buf, chunk, off);
        }
        if (w != (ssize_t)chunk) {
            fail(b, "writing the test file failed: %s", w < 0 ? strerror(errno) : "short write");
            free(buf);
            return -1;
        }
        double el = now_s() - t0;
        set_progress(b, "Preparing", el > 0 ? (off + (int64_t)chunk) / 1e6 / el : 0,
                     100.0 * (double)(off + (int64_t)chunk) / (double)b->size / units_total);
    }
    free(buf);
    if (fdatasync(fd) != 0) { fail(b, "fdatasync: %s", strerror(errno)); return -1; }
    return b->cancel ? -1 : 0;
}

static void *bench_thread(void *arg)
{
    bench *b = arg;
    int phases = 0;
    for (int i = 0; i < 2 * NTESTS; i++) if (b->mask & (1 << i)) phases++;
    double units_total = phases + 1, done = 1;

    __atomic_store_n(&b->state, S_PREPARING, __ATOMIC_RELEASE);
    int rc = prepare(b, units_total);
    if (rc == 0) {
        __atomic_store_n(&b->state, S_RUNNING, __ATOMIC_RELEASE);
        for (int write = 0; write < 2 && rc == 0; write++)
            for (int t = 0; t < NTESTS && rc == 0; t++)
                if (b->mask & (1 << (t + 4 * write))) {
                    rc = run_phase(b, t, write, done, units_total);
                    done++;
                }
    }
    if (b->fd >= 0) close(b->fd);
    b->fd = -1;
    unlink(b->file);
    if (rc == 0) set_progress(b, "Done", 0, 100);
    __atomic_store_n(&b->state, b->cancel ? S_CANCELLED : rc ? S_ERROR : S_DONE, __ATOMIC_RELEASE);
    return NULL;
}

/* ---- exports ---- */

static bench *find(int id)
{
    for (bench *b = g_list; b; b = b->next) if (b->id == id) return b;
    return NULL;
}

/* "C:\x\y" -> "/x/y" */
static char *map_path(const char *in)
{
    if (isalpha((unsigned char)in[0]) && in[1] == ':' && (in[2] == 0 || in[2] == '\\' || in[2] == '/')) {
        char *out = malloc(strlen(in) + 2);
        if (!out) return NULL;
        out[0] = '/';
        strcpy(out + 1, in[2] ? in + 3 : "");
        for (char *c = out; *c; c++) if (*c == '\\') *c = '/';
        return out;
    }
    return strdup(in);
}

int diskbench_start(const char *dirPath, int fileSizeMb, int testMask, int durationMs)
{
    if (!dirPath || !*dirPath || fileSizeMb <= 0 || (testMask & 0xFF) == 0) return -1;
    char *dir = map_path(dirPath);
    if (!dir) return -1;
    struct stat st;
    if (stat(dir, &st) != 0 || !S_ISDIR(st.st_mode) || access(dir, W_OK) != 0) { free(dir); return -2; }
    bench *b = calloc(1, sizeof *b);
    if (!b) { free(dir); return -1; }
    pthread_mutex_init(&b->mu, NULL);
    b->dir = dir;
    b->size = (int64_t)fileSizeMb << 20;
    b->mask = testMask & 0xFF;
    b->duration_ms = durationMs > 0 ? durationMs : 5000;
    b->fd = -1;
    pthread_mutex_lock(&g_lock);
    b->id = g_next_id++;
    size_t fl = strlen(dir) + 64;
    b->file = malloc(fl);
    if (b->file)
        snprintf(b->file, fl, "%s%sdiskbench-%d-%d.tmp", dir, dir[strlen(dir) - 1] == '/' ? "" : "/",
                 (int)getpid(), b->id);
    if (!b->file || pthread_create(&b->thread, NULL, bench_thread, b) != 0) {
        pthread_mutex_unlock(&g_lock);
        free(b->file); free(dir); free(b);
        return -1;
    }
    b->next = g_list;
    g_list = b;
    pthread_mutex_unlock(&g_lock);
    return b->id;
}

int diskbench_status(int id)
{
    pthread_mutex_lock(&g_lock);
    bench *b = find(id);
    int st = b ? __atomic_load_n(&b->state, __ATOMIC_ACQUIRE) : -1;
    pthread_mutex_unlock(&g_lock);
    return st;
}

static void json_str(char *dst, size_t cap, const char *s)
{
    size_t n = 0;
    for (; *s && n + 8 < cap; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') { dst[n++] = '\\'; dst[n++] = (char)c; }
        else if (c < 0x20) n += (size_t)snprintf(dst + n, cap - n, "\\u%04x", c);
        else dst[n++] = (char)c;
    }
    dst[n] = 0;
}

const char *diskbench_progress(int id)
{
    char cur[160];
    pthread_mutex_lock(&g_lock);
    bench *b = find(id);
    char *s = malloc(512);
    if (!s) { pthread_mutex_unlock(&g_lock); return "{}"; }
    if (!b) snprintf(s, 512, "{\"state\":-1}");
    else {
        pthread_mutex_lock(&b->mu);
        json_str(cur, sizeof cur, b->current);
        snprintf(s, 512, "{\"state\":%d,\"current_test\":\"%s\",\"live_mbps\":%.2f,\"percent\":%.1f,\"direct_io\":%s}",
                 __atomic_load_n(&b->state, __ATOMIC_ACQUIRE), cur, b->live_mbps, b->percent,
                 b->direct ? "true" : "false");
        pthread_mutex_unlock(&b->mu);
    }
    pthread_mutex_unlock(&g_lock);
    free(t_progress);
    t_progress = s;
    return s;
}

const char *diskbench_result(int id)
{
    pthread_mutex_lock(&g_lock);
    bench *b = find(id);
    size_t cap = 4096 + (b ? 2 * strlen(b->dir) : 0);
    char *s = malloc(cap);
    if (!s) { pthread_mutex_unlock(&g_lock); return "{}"; }
    if (!b) snprintf(s, cap, "{\"state\":-1,\"error\":\"unknown benchmark id\",\"results\":[]}");
    else {
        char dir[2048], err[600];
        size_t n = 0;
        pthread_mutex_lock(&b->mu);
        json_str(dir, sizeof dir, b->dir);
        json_str(err, sizeof err, b->error);
        n += (size_t)snprintf(s + n, cap - n, "{\"state\":%d,%s%s%s\"path\":\"%s\",\"file_size_mb\":%lld,"
                              "\"duration_ms\":%d,\"direct_io\":%s,\"results\":[",
                              __atomic_load_n(&b->state, __ATOMIC_ACQUIRE),
                              err[0] ? "\"error\":\"" : "", err, err[0] ? "\"," : "",
                              dir, (long long)(b->size >> 20), b->duration_ms, b->direct ? "true" : "false");
        for (int t = 0; t < NTESTS; t++) {
            const measure *r = &b->res[t][0], *w = &b->res[t][1];
            n += (size_t)snprintf(s + n, cap - n,
                "%s{\"name\":\"%s\",\"detail\":\"%s\",\"block_size\":%d,\"queue_depth\":%d,"
                "\"read_done\":%d,\"read_mbps\":%.3f,\"read_iops\":%.1f,\"read_lat_us\":%.1f,"
                "\"write_done\":%d,\"write_mbps\":%.3f,\"write_iops\":%.1f,\"write_lat_us\":%.1f}",
                t ? "," : "", TESTS[t].name, TESTS[t].detail, TESTS[t].bs, TESTS[t].qd,
                r->done, r->mbps, r->iops, r->lat_us, w->done, w->mbps, w->iops, w->lat_us);
        }
        snprintf(s + n, cap - n, "]}");
        pthread_mutex_unlock(&b->mu);
    }
    pthread_mutex_unlock(&g_lock);
    free(t_result);
    t_result = s;
    return s;
}

void diskbench_cancel(int id)
{
    pthread_mutex_lock(&g_lock);
    bench *b = find(id);
    if (b) b->cancel = 1;
    pthread_mutex_unlock(&g_lock);
}

void diskbench_free(int id)
{
    pthread_mutex_lock(&g_lock);
    bench **pp = &g_list;
    while (*pp && (*pp)->id != id) pp = &(*pp)->next;
    bench *b = *pp;
    if (b) *pp = b->next;
    pthread_mutex_unlock(&g_lock);
    if (!b) return;
    b->cancel = 1;
    pthread_join(b->thread, NULL);
    pthread_mutex_destroy(&b->mu);
    free(b->dir);
    free(b->file);
    free(b);
}

const char *diskbench_version(void)
{
    return "ixrevik-diskbench 1.0 (linux, pread/pwrite, O_DIRECT when available)";
}
