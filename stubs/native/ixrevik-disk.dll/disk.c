/*
 * Stand-in for the native library ixrevik-disk.dll, which can't be had.
 * It scans a real directory tree on a background thread (readdir/fstatat),
 * adding up file sizes (apparent size), file and folder counts per folder,
 * and hands back the tree, the largest files and the totals per extension as
 * JSON. Virtual filesystems are skipped: /proc, /sys, /dev and /run, and any
 * mount met below the scanned folder whose statfs type is proc, sysfs, tmpfs,
 * devpts, cgroup and the like. A Windows drive path such as C:\ maps to /.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <linux/magic.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/vfs.h>
#include <time.h>
#include <unistd.h>

#include "../common/sxcommon.h"

#define ST_QUEUED     0
#define ST_RUNNING    1
#define ST_DONE       2
#define ST_ERROR     -1
#define ST_CANCELLED -2

typedef struct node {
    char *name;
    int64_t size, files, dirs;
    struct node *kids;
    uint32_t nkids, ckids;
    int is_dir;
} node;

typedef struct ext_t { struct ext_t *next; int64_t size, count; char ext[]; } ext_t;
#define EXT_BUCKETS 1024

typedef struct scan {
    int id;
    char *root_path;
    int depth, follow;
    int status;
    volatile int cancel;
    pthread_t thread;
    node root;
    ext_t *ext[EXT_BUCKETS];
    int64_t errors, skipped;
    double ms;
    char *result, *top, *exts;
    struct scan *next;
} scan;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static scan *g_scans;
static int g_next_id = 1;

/* ---- small JSON builder ---- */

static char *jb_take(jbuf *b)
{
    if (b->oom) { free(b->p); return NULL; }
    return b->p;
}

/* ---- path helpers ---- */

typedef struct { char *p; size_t n, cap; } pathbuf;

static int pb_push(pathbuf *pb, const char *name, size_t *saved)
{
    size_t nl = strlen(name), need = pb->n + nl + 2;
    if (need > pb->cap) {
        size_t c = pb->cap ? pb->cap * 2 : 4096;
        while (c < need) c *= 2;
        char *q = realloc(pb->p, c);
        if (!q) return -1;
        pb->p = q; pb->cap = c;
    }
    *saved = pb->n;
    if (pb->n == 0 || pb->p[pb->n - 1] != '/') pb->p[pb->n++] = '/';
    memcpy(pb->p + pb->n, name, nl + 1);
    pb->n += nl;
    return 0;
}

static int pb_init(pathbuf *pb, const char *path)
{
    pb->n = strlen(path);
    pb->cap = pb->n + 4096;
    pb->p = malloc(pb->cap);
    if (!pb->p) return -1;
    memcpy(pb->p, path, pb->n + 1);
    return 0;
}

static void pb_pop(pathbuf *pb, size_t saved)
{
    pb->n = saved;
    pb->p[saved] = 0;
}

/* "C:\Users\x" -> "/Users/x"; anything else is kept, minus trailing slashes. */
static char *map_path(const char *in)
{
    char *out;
    if (isalpha((unsigned char)in[0]) && in[1] == ':' && (in[2] == 0 || in[2] == '\\' || in[2] == '/')) {
        out = malloc(strlen(in) + 2);
        if (!out) return NULL;
        out[0] = '/';
        strcpy(out + 1, in[2] ? in + 3 : "");
        for (char *c = out; *c; c++) if (*c == '\\') *c = '/';
    } else out = strdup(in);
    if (!out) return NULL;
    size_t n = strlen(out);
    while (n > 1 && out[n - 1] == '/') out[--n] = 0;
    return out;
}

static int is_virtual_fs(long type)
{
    switch ((unsigned long)type) {
    case PROC_SUPER_MAGIC: case SYSFS_MAGIC: case TMPFS_MAGIC: case RAMFS_MAGIC:
    case DEVPTS_SUPER_MAGIC: case CGROUP_SUPER_MAGIC: case CGROUP2_SUPER_MAGIC:
    case DEBUGFS_MAGIC: case TRACEFS_MAGIC: case SECURITYFS_MAGIC: case PSTOREFS_MAGIC:
    case BPF_FS_MAGIC: case EFIVARFS_MAGIC: case HUGETLBFS_MAGIC: case BINFMTFS_MAGIC:
    case NSFS_MAGIC: case AUTOFS_SUPER_MAGIC:
    case 0x62656570: /* configfs */
    case 0x65735543: /* fusectl */
    case 0x19800202: /* mqueue */
        return 1;
    }
    return 0;
}

static int is_virtual_path(const char *p)
{
    static const char *const skip[] = { "/proc", "/sys", "/dev", "/run" };
    for (size_t i = 0; i < sizeof skip / sizeof *skip; i++)
        if (!strcmp(p, skip[i])) return 1;
    return 0;
}

/* ---- extension totals ---- */

static void ext_add(scan *s, const char *name, int64_t size)
{
    char e[24];
    const char *dot = strrchr(name, '.');
    size_t n = dot ? strlen(dot) : 0;
    if (!dot || dot == name || n < 2 || n >= sizeof e) strcpy(e, "(none)");
    else {
        for (size_t i = 0; i <= n; i++) e[i] = (char)tolower((unsigned char)dot[i]);
        for (size_t i = 1; i < n; i++)
            if (isspace((unsigned char)e[i])) { strcpy(e, "(none)"); break; }
    }
    unsigned h = 5381;
    for (const char *c = e; *c; c++) h = h * 33 + (unsigned char)*c;
    h %= EXT_BUCKETS;
    ext_t *x;
    for (x = s->ext[h]; x; x = x->next) if (!strcmp(x->ext, e)) break;
    if (!x) {
        x = calloc(1, sizeof *x + strlen(e) + 1);
        if (!x) return;
        strcpy(x->ext, e);
        x->next = s->ext[h];
        s->ext[h] = x;
    }
    x->size += size;
    x->count++;
}

/* ---- the walk ---- */

typedef struct anc { dev_t dev; ino_t ino; const struct anc *up; } anc;

static node *add_kid(node *d, const char *name, int is_dir)
{
    if (d->nkids == d->ckids) {
        uint32_t nc = d->ckids ? d->ckids * 2 : 8;
        node *k = realloc(d->kids, nc * sizeof *k);
        if (!k) return NULL;
        d->kids = k; d->ckids = nc;
    }
    node *k = &d->kids[d->nkids];
    memset(k, 0, sizeof *k);
    if (!(k->name = strdup(name))) return NULL;
    k->is_dir = is_dir;
    d->nkids++;
    return k;
}

static void walk(scan *s, node *d, pathbuf *pb, dev_t dev, const anc *up)
{
    int nofollow = !s->follow && up->up ? O_NOFOLLOW : 0;   /* the root itself may be a link */
    int fd = open(pb->p, O_RDONLY | O_DIRECTORY | O_CLOEXEC | nofollow);
    DIR *dir = fd >= 0 ? fdopendir(fd) : NULL;
    if (!dir) { if (fd >= 0) close(fd); s->errors++; return; }
    struct dirent *de;
    while (!s->cancel && (de = readdir(dir))) {
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
        struct stat st;
        if (fstatat(dirfd(dir), de->d_name, &st, s->follow ? 0 : AT_SYMLINK_NOFOLLOW) != 0) {
            if (errno != ENOENT) s->errors++;
            continue;
        }
        if (S_ISREG(st.st_mode)) {
            node *k = add_kid(d, de->d_name, 0);
            if (!k) { s->errors++; continue; }
            k->size = st.st_size;
            ext_add(s, de->d_name, st.st_size);
        } else if (S_ISDIR(st.st_mode)) {
            size_t saved;
            if (pb_push(pb, de->d_name, &saved) != 0) { s->errors++; continue; }
            int skip = is_virtual_path(pb->p);
            if (!skip && st.st_dev != dev) {
                struct statfs fs;
                skip = statfs(pb->p, &fs) == 0 && is_virtual_fs((long)fs.f_type);
            }
            for (const anc *a = up; a && !skip; a = a->up)
                if (a->dev == st.st_dev && a->ino == st.st_ino) skip = 1;   /* symlink loop */
            pb_pop(pb, saved);
            if (skip) { s->skipped++; continue; }
            node *k = add_kid(d, de->d_name, 1);
            if (!k) { s->errors++; continue; }
            k->dirs = (int64_t)st.st_dev;      /* kept here until the walk below */
            k->files = (int64_t)st.st_ino;
        }
    }
    closedir(dir);

    for (uint32_t i = 0; i < d->nkids; i++) {
        node *k = &d->kids[i];
        if (k->is_dir && !s->cancel) {
            anc me = { (dev_t)k->dirs, (ino_t)k->files, up };
            size_t saved;
            k->dirs = k->files = 0;
            if (pb_push(pb, k->name, &saved) == 0) {
                walk(s, k, pb, me.dev, &me);
                pb_pop(pb, saved);
            }
        } else if (k->is_dir) k->dirs = k->files = 0;
        d->size += k->size;
        d->files += k->is_dir ? k->files : 1;
        d->dirs += k->is_dir ? 1 + k->dirs : 0;
    }
}

static void emit(jbuf *b, const node *n, int level, int depth)
{
    jb_put(b, "{\"name\":", 8);
    jb_jstr(b, n->name);
    if (!n->is_dir) { jb_printf(b, ",\"size\":%lld,\"is_dir\":false}", (long long)n->size); return; }
    jb_printf(b, ",\"size\":%lld,\"files\":%lld,\"total_dirs\":%lld,\"is_dir\":true",
              (long long)n->size, (long long)n->files, (long long)n->dirs);
    if (depth <= 0 || level < depth) {
        jb_put(b, ",\"children\":[", 13);
        for (uint32_t i = 0; i < n->nkids; i++) {
            if (i) jb_put(b, ",", 1);
            emit(b, &n->kids[i], level + 1, depth);
        }
        jb_put(b, "]", 1);
    }
    jb_put(b, "}", 1);
}

static void set_status(scan *s, int st)
{
    __atomic_store_n(&s->status, st, __ATOMIC_RELEASE);
}

static int get_status(scan *s)
{
    return __atomic_load_n(&s->status, __ATOMIC_ACQUIRE);
}

static void *scan_thread(void *arg)
{
    scan *s = arg;
    struct timespec t0, t1;
    clock_gettime(CLOCK_MONOTONIC, &t0);
    set_status(s, ST_RUNNING);

    struct stat st;
    pathbuf pb;
    if (stat(s->root_path, &st) != 0 || !S_ISDIR(st.st_mode) || pb_init(&pb, s->root_path) != 0) {
        set_status(s, ST_ERROR);
        return NULL;
    }
    anc top = { st.st_dev, st.st_ino, NULL };
    s->root.is_dir = 1;
    s->root.name = strdup(s->root_path);
    walk(s, &s->root, &pb, st.st_dev, &top);
    free(pb.p);

    clock_gettime(CLOCK_MONOTONIC, &t1);
    s->ms = (t1.tv_sec - t0.tv_sec) * 1e3 + (t1.tv_nsec - t0.tv_nsec) / 1e6;
    if (s->cancel) { set_status(s, ST_CANCELLED); return NULL; }

    jbuf b = { 0 };
    jb_put(&b, "{\"name\":", 8);
    jb_jstr(&b, s->root_path);
    jb_put(&b, ",\"path\":", 8);
    jb_jstr(&b, s->root_path);
    jb_printf(&b, ",\"size\":%lld,\"files\":%lld,\"total_size\":%lld,\"total_files\":%lld,\"total_dirs\":%lld",
              (long long)s->root.size, (long long)s->root.files, (long long)s->root.size,
              (long long)s->root.files, (long long)s->root.dirs);
    jb_printf(&b, ",\"scan_time_ms\":%.1f,\"errors\":%lld,\"skipped\":%lld,\"is_dir\":true,\"children\":[",
              s->ms, (long long)s->errors, (long long)s->skipped);
    for (uint32_t i = 0; i < s->root.nkids; i++) {
        if (i) jb_put(&b, ",", 1);
        emit(&b, &s->root.kids[i], 1, s->depth);
    }
    jb_put(&b, "]}", 2);
    s->result = jb_take(&b);
    set_status(s, s->result ? ST_DONE : ST_ERROR);
    return NULL;
}

static void free_node(node *n)
{
    for (uint32_t i = 0; i < n->nkids; i++) free_node(&n->kids[i]);
    free(n->kids);
    free(n->name);
}

static scan *find_scan(int id)
{
    for (scan *s = g_scans; s; s = s->next) if (s->id == id) return s;
    return NULL;
}

/* ---- exports ---- */

int disk_scan(const char *path, int depth, int followSymlinks)
{
    if (!path || !*path) return -1;
    char *root = map_path(path);
    if (!root) return -1;
    struct stat st;
    if (stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) { free(root); return -2; }
    scan *s = calloc(1, sizeof *s);
    if (!s) { free(root); return -1; }
    s->root_path = root;
    s->depth = depth;
    s->follow = followSymlinks != 0;
    pthread_mutex_lock(&g_lock);
    s->id = g_next_id++;
    if (pthread_create(&s->thread, NULL, scan_thread, s) != 0) {
        pthread_mutex_unlock(&g_lock);
        free(root);
        free(s);
        return -1;
    }
    s->next = g_scans;
    g_scans = s;
    pthread_mutex_unlock(&g_lock);
    return s->id;
}

int disk_scan_status(int scanId)
{
    pthread_mutex_lock(&g_lock);
    scan *s = find_scan(scanId);
    int st = s ? get_status(s) : ST_ERROR;
    pthread_mutex_unlock(&g_lock);
    return st;
}

const char *disk_scan_result(int scanId)
{
    pthread_mutex_lock(&g_lock);
    scan *s = find_scan(scanId);
    const char *r = s && get_status(s) == ST_DONE ? s->result : NULL;
    pthread_mutex_unlock(&g_lock);
    return r;
}

void disk_scan_cancel(int scanId)
{
    pthread_mutex_lock(&g_lock);
    scan *s = find_scan(scanId);
    if (s) s->cancel = 1;
    pthread_mutex_unlock(&g_lock);
}

typedef struct { int64_t size; char *path; } topent;

static void heap_down(topent *h, int n, int i)
{
    for (;;) {
        int l = 2 * i + 1, r = l + 1, m = i;
        if (l < n && h[l].size < h[m].size) m = l;
        if (r < n && h[r].size < h[m].size) m = r;
        if (m == i) return;
        topent t = h[i]; h[i] = h[m]; h[m] = t;
        i = m;
    }
}

static void heap_up(topent *h, int i)
{
    while (i > 0 && h[(i - 1) / 2].size > h[i].size) {
        topent t = h[i]; h[i] = h[(i - 1) / 2]; h[(i - 1) / 2] = t;
        i = (i - 1) / 2;
    }
}

static void collect_top(const node *d, pathbuf *pb, topent *h, int *cnt, int cap)
{
    for (uint32_t i = 0; i < d->nkids; i++) {
        const node *k = &d->kids[i];
        size_t saved;
        if (!k->is_dir && *cnt == cap && k->size <= h[0].size) continue;
        if (pb_push(pb, k->name, &saved) != 0) continue;
        if (k->is_dir) collect_top(k, pb, h, cnt, cap);
        else {
            char *p = strdup(pb->p);
            if (p) {
                if (*cnt < cap) { h[*cnt].size = k->size; h[*cnt].path = p; heap_up(h, (*cnt)++); }
                else { free(h[0].path); h[0].size = k->size; h[0].path = p; heap_down(h, cap, 0); }
            }
        }
        pb_pop(pb, saved);
    }
}

static int by_size_desc(const void *a, const void *b)
{
    int64_t x = ((const topent *)a)->size, y = ((const topent *)b)->size;
    return (x < y) - (x > y);
}

const char *disk_get_top(int scanId, int n)
{
    pthread_mutex_lock(&g_lock);
    scan *s = find_scan(scanId);
    if (!s || get_status(s) != ST_DONE) { pthread_mutex_unlock(&g_lock); return NULL; }
    if (n < 0) n = 0;
    if (n > 100000) n = 100000;
    topent *h = calloc(n ? (size_t)n : 1, sizeof *h);
    int cnt = 0;
    jbuf b = { 0 };
    if (h && n) {
        pathbuf pb;
        if (pb_init(&pb, s->root_path) == 0) {
            collect_top(&s->root, &pb, h, &cnt, n);
            free(pb.p);
        }
        qsort(h, (size_t)cnt, sizeof *h, by_size_desc);
    }
    jb_put(&b, "[", 1);
    for (int i = 0; i < cnt; i++) {
        jb_put(&b, i ? ",{\"path\":" : "{\"path\":", i ? 9 : 8);
        jb_jstr(&b, h[i].path);
        jb_printf(&b, ",\"size\":%lld}", (long long)h[i].size);
        free(h[i].path);
    }
    jb_put(&b, "]", 1);
    free(h);
    free(s->top);
    s->top = jb_take(&b);
    const char *r = s->top;
    pthread_mutex_unlock(&g_lock);
    return r;
}

static int ext_desc(const void *a, const void *b)
{
    int64_t x = (*(ext_t *const *)a)->size, y = (*(ext_t *const *)b)->size;
    return (x < y) - (x > y);
}

const char *disk_get_extensions(int scanId)
{
    pthread_mutex_lock(&g_lock);
    scan *s = find_scan(scanId);
    if (!s || get_status(s) != ST_DONE) { pthread_mutex_unlock(&g_lock); return NULL; }
    size_t n = 0, i = 0;
    for (int k = 0; k < EXT_BUCKETS; k++) for (ext_t *x = s->ext[k]; x; x = x->next) n++;
    ext_t **v = malloc((n ? n : 1) * sizeof *v);
    jbuf b = { 0 };
    jb_put(&b, "[", 1);
    if (v) {
        for (int k = 0; k < EXT_BUCKETS; k++) for (ext_t *x = s->ext[k]; x; x = x->next) v[i++] = x;
        qsort(v, n, sizeof *v, ext_desc);
        for (i = 0; i < n; i++) {
            jb_put(&b, i ? ",{\"ext\":" : "{\"ext\":", i ? 8 : 7);
            jb_jstr(&b, v[i]->ext);
            jb_printf(&b, ",\"total_size\":%lld,\"count\":%lld}", (long long)v[i]->size, (long long)v[i]->count);
        }
        free(v);
    }
    jb_put(&b, "]", 1);
    free(s->exts);
    s->exts = jb_take(&b);
    const char *r = s->exts;
    pthread_mutex_unlock(&g_lock);
    return r;
}

void disk_free(int scanId)
{
    pthread_mutex_lock(&g_lock);
    scan **pp = &g_scans;
    while (*pp && (*pp)->id != scanId) pp = &(*pp)->next;
    scan *s = *pp;
    if (s) *pp = s->next;
    pthread_mutex_unlock(&g_lock);
    if (!s) return;
    s->cancel = 1;
    pthread_join(s->thread, NULL);
    free_node(&s->root);
    for (int k = 0; k < EXT_BUCKETS; k++)
        while (s->ext[k]) { ext_t *x = s->ext[k]; s->ext[k] = x->next; free(x); }
    free(s->result);
    free(s->top);
    free(s->exts);
    free(s->root_path);
    free(s);
}
