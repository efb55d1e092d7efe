/*
 * Stand-in for the native library ixrevik-ramvault.dll, which can't be had.
 * It keeps files in this process's memory: each file lives in its own
 * anonymous mapping (locked in RAM where the memlock limit allows, left out
 * of core dumps, zeroed before it is released), within a fixed capacity.
 * Files are put from a path or a buffer, listed and counted as JSON,
 * exported to a path or a buffer, removed one by one or wiped all at once.
 * Strings handed back stay valid until the next call of the same kind on
 * the same thread.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#include "../common/sxcommon.h"

#define RV_ENOVAULT  -1
#define RV_EARG      -2
#define RV_EIO       -3
#define RV_EFULL     -4
#define RV_ENOENT    -5
#define RV_ENOMEM    -6

typedef struct {
    int id;
    char *name;
    int64_t size;
    int64_t added;
    unsigned char *data;
    size_t maplen;
} entry_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_created;
static int64_t g_capacity, g_used;
static int g_next_id = 1;
static entry_t *g_entries;
static size_t g_count, g_cap;

/* ---- per-thread returned strings ---- */

static pthread_key_t g_key_list, g_key_stats;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;

static void make_keys(void)
{
    pthread_key_create(&g_key_list, free);
    pthread_key_create(&g_key_stats, free);
}

static const char *keep(pthread_key_t key, char *s)
{
    free(pthread_getspecific(key));
    pthread_setspecific(key, s);
    return s;
}

/* ---- small JSON builder ---- */

/* ---- storage ---- */

static unsigned char *region_alloc(size_t len, size_t *maplen)
{
    long pg = sysconf(_SC_PAGESIZE);
    size_t m = (len + (size_t)pg - 1) / (size_t)pg * (size_t)pg;
    if (m == 0) m = (size_t)pg;
    void *p = mmap(NULL, m, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    if (p == MAP_FAILED) return NULL;
    madvise(p, m, MADV_DONTDUMP);
    mlock(p, m);                       /* best effort: stays in RAM if the limit allows */
    *maplen = m;
    return p;
}

static void region_free(unsigned char *p, size_t maplen)
{
    if (!p) return;
    explicit_bzero(p, maplen);
    munlock(p, maplen);
    munmap(p, maplen);
}

static void entry_release(entry_t *e)
{
    region_free(e->data, e->maplen);
    free(e->name);
}

/* Reserve room under the lock; the copy itself happens outside it. */
static int reserve(int64_t len)
{
    int rc = 0;
    pthread_mutex_lock(&g_lock);
    if (!g_created) { set_err("vault not created"); rc = RV_ENOVAULT; }
    else if (len > g_capacity - g_used) {
        set_err("not enough room: %lld bytes needed, %lld free",
                (long long)len, (long long)(g_capacity - g_used));
        rc = RV_EFULL;
    } else g_used += len;
    pthread_mutex_unlock(&g_lock);
    return rc;
}

static void unreserve(int64_t len)
{
    pthread_mutex_lock(&g_lock);
    if (g_created) g_used -= len;
    pthread_mutex_unlock(&g_lock);
}

static int insert(const char *name, unsigned char *data, size_t maplen, int64_t len)
{
    int id;
    pthread_mutex_lock(&g_lock);
    if (!g_created) {
        pthread_mutex_unlock(&g_lock);
        region_free(data, maplen);
        set_err("vault was destroyed");
        return RV_ENOVAULT;
    }
    if (g_count == g_cap) {
        size_t nc = g_cap ? g_cap * 2 : 16;
        entry_t *ne = realloc(g_entries, nc * sizeof *ne);
        if (!ne) {
            g_used -= len;
            pthread_mutex_unlock(&g_lock);
            region_free(data, maplen);
            set_err("out of memory");
            return RV_ENOMEM;
        }
        g_entries = ne; g_cap = nc;
    }
    char *nm = strdup(name);
    if (!nm) {
        g_used -= len;
        pthread_mutex_unlock(&g_lock);
        region_free(data, maplen);
        set_err("out of memory");
        return RV_ENOMEM;
    }
    id = g_next_id++;
    entry_t *e = &g_entries[g_count++];
    e->id = id;
    e->name = nm;
    e->size = len;
    e->added = (int64_t)time(NULL);
    e->data = data;
    e->maplen = maplen;
    pthread_mutex_unlock(&g_lock);
    return id;
}

static entry_t *find(int id)
{
    for (size_t i = 0; i < g_count; i++)
        if (g_entries[i].id == id) return &g_entries[i];
    return NULL;
}

/* ---- exports ---- */

const char *ramvault_version(void)
{
    return "ixrevik-ramvault 1.0 (linux, in-process memory)";
}

const char *ramvault_last_error(void)
{
    return last_err();
}

int ramvault_create(int backend, int64_t capacityBytes)
{
    if (backend != 0) { set_err("unsupported backend %d (only 0, process memory)", backend); return RV_EARG; }
    if (capacityBytes <= 0) { set_err("capacity must be positive"); return RV_EARG; }
    pthread_mutex_lock(&g_lock);
    if (g_created && capacityBytes < g_used) {
        pthread_mutex_unlock(&g_lock);
        set_err("vault already holds %lld bytes, more than %lld", (long long)g_used, (long long)capacityBytes);
        return RV_EARG;
    }
    g_created = 1;
    g_capacity = capacityBytes;
    pthread_mutex_unlock(&g_lock);
    set_err("%s", "");
    return 0;
}

int ramvault_wipe(void)
{
    pthread_mutex_lock(&g_lock);
    if (!g_created) { pthread_mutex_unlock(&g_lock); set_err("vault not created"); return RV_ENOVAULT; }
    int n = (int)g_count;
    for (size_t i = 0; i < g_count; i++) {
        g_used -= g_entries[i].size;
        entry_release(&g_entries[i]);
    }
    g_count = 0;
    pthread_mutex_unlock(&g_lock);
    return n;
}

void ramvault_destroy(void)
{
    pthread_mutex_lock(&g_lock);
    for (size_t i = 0; i < g_count; i++) entry_release(&g_entries[i]);
    free(g_entries);
    g_entries = NULL;
    g_count = g_cap = 0;
    g_used = g_capacity = 0;
    g_created = 0;
    pthread_mutex_unlock(&g_lock);
}

int ramvault_put(const char *srcPath)
{
    if (!srcPath || !*srcPath) { set_err("empty path"); return RV_EARG; }
    int fd = open(srcPath, O_RDONLY | O_CLOEXEC);
    if (fd < 0) { set_err("open %s: %s", srcPath, strerror(errno)); return RV_EIO; }
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISREG(st.st_mode)) {
        close(fd);
        set_err("%s is not a regular file", srcPath);
        return RV_EARG;
    }
    int64_t len = st.st_size;
    int rc = reserve(len);
    if (rc) { close(fd); return rc; }
    size_t maplen;
    unsigned char *data = region_alloc((size_t)len, &maplen);
    if (!data) { close(fd); unreserve(len); set_err("out of memory for %lld bytes", (long long)len); return RV_ENOMEM; }
    int64_t got = 0;
    while (got < len) {
        ssize_t r = read(fd, data + got, (size_t)(len - got));
        if (r < 0 && errno == EINTR) continue;
        if (r <= 0) {
            set_err("read %s: %s", srcPath, r < 0 ? strerror(errno) : "file shrank while reading");
            close(fd);
            region_free(data, maplen);
            unreserve(len);
            return RV_EIO;
        }
        got += r;
    }
    close(fd);
    const char *base = strrchr(srcPath, '/');
    base = base ? base + 1 : srcPath;
    if (!*base) base = srcPath;
    return insert(base, data, maplen, len);
}

int ramvault_put_data(const char *name, const unsigned char *data, int64_t len)
{
    if (!name || !*name) { set_err("empty name"); return RV_EARG; }
    if (len < 0 || (len > 0 && !data)) { set_err("bad buffer"); return RV_EARG; }
    int rc = reserve(len);
    if (rc) return rc;
    size_t maplen;
    unsigned char *copy = region_alloc((size_t)len, &maplen);
    if (!copy) { unreserve(len); set_err("out of memory for %lld bytes", (long long)len); return RV_ENOMEM; }
    if (len) memcpy(copy, data, (size_t)len);
    return insert(name, copy, maplen, len);
}

int ramvault_get(int id, const char *dstPath)
{
    if (!dstPath || !*dstPath) { set_err("empty path"); return RV_EARG; }
    pthread_mutex_lock(&g_lock);
    if (!g_created) { pthread_mutex_unlock(&g_lock); set_err("vault not created"); return RV_ENOVAULT; }
    entry_t *e = find(id);
    if (!e) { pthread_mutex_unlock(&g_lock); set_err("no entry with id %d", id); return RV_ENOENT; }
    int fd = open(dstPath, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC, 0644);
    if (fd < 0) { pthread_mutex_unlock(&g_lock); set_err("open %s: %s", dstPath, strerror(errno)); return RV_EIO; }
    int64_t done = 0;
    while (done < e->size) {
        ssize_t w = write(fd, e->data + done, (size_t)(e->size - done));
        if (w < 0 && errno == EINTR) continue;
        if (w <= 0) {
            set_err("write %s: %s", dstPath, w < 0 ? strerror(errno) : "short write");
            pthread_mutex_unlock(&g_lock);
            close(fd);
            return RV_EIO;
        }
        done += w;
    }
    pthread_mutex_unlock(&g_lock);
    if (close(fd) != 0) { set_err("close %s: %s", dstPath, strerror(errno)); return RV_EIO; }
    return 0;
}

/* Copies up to bufLen bytes and returns the entry's full size (as snprintf
 * does), so a null buffer asks for the size. */
int64_t ramvault_get_data(int id, unsigned char *buf, int64_t bufLen)
{
    pthread_mutex_lock(&g_lock);
    if (!g_created) { pthread_mutex_unlock(&g_lock); set_err("vault not created"); return RV_ENOVAULT; }
    entry_t *e = find(id);
    if (!e) { pthread_mutex_unlock(&g_lock); set_err("no entry with id %d", id); return RV_ENOENT; }
    int64_t size = e->size;
    if (buf && bufLen > 0) memcpy(buf, e->data, (size_t)(bufLen < size ? bufLen : size));
    pthread_mutex_unlock(&g_lock);
    return size;
}

int ramvault_remove(int id)
{
    pthread_mutex_lock(&g_lock);
    if (!g_created) { pthread_mutex_unlock(&g_lock); set_err("vault not created"); return RV_ENOVAULT; }
    entry_t *e = find(id);
    if (!e) { pthread_mutex_unlock(&g_lock); set_err("no entry with id %d", id); return RV_ENOENT; }
    g_used -= e->size;
    entry_release(e);
    *e = g_entries[--g_count];
    pthread_mutex_unlock(&g_lock);
    return 0;
}

static int by_id(const void *a, const void *b)
{
    int x = ((const entry_t *)a)->id, y = ((const entry_t *)b)->id;
    return (x > y) - (x < y);
}

const char *ramvault_list(void)
{
    jbuf b = { 0 };
    pthread_once(&g_once, make_keys);
    pthread_mutex_lock(&g_lock);
    qsort(g_entries, g_count, sizeof *g_entries, by_id);
    jb_put(&b, "[", 1);
    for (size_t i = 0; i < g_count; i++) {
        entry_t *e = &g_entries[i];
        jb_printf(&b, "%s{\"id\":%d,\"name\":", i ? "," : "", e->id);
        jb_jstr(&b, e->name);
        jb_printf(&b, ",\"size\":%lld,\"added\":%lld}", (long long)e->size, (long long)e->added);
    }
    jb_put(&b, "]", 1);
    pthread_mutex_unlock(&g_lock);
    if (b.oom) { free(b.p); set_err("out of memory"); return "[]"; }
    return keep(g_key_list, b.p);
}

const char *ramvault_stats(void)
{
    jbuf b = { 0 };
    pthread_once(&g_once, make_keys);
    pthread_mutex_lock(&g_lock);
    jb_printf(&b, "{\"created\":%s,\"used\":%lld,\"capacity\":%lld,\"free\":%lld,\"count\":%zu}",
              g_created ? "true" : "false", (long long)g_used, (long long)g_capacity,
              (long long)(g_capacity - g_used), g_count);
    pthread_mutex_unlock(&g_lock);
    if (b.oom) { free(b.p); return "{}"; }
    return keep(g_key_stats, b.p);
}
