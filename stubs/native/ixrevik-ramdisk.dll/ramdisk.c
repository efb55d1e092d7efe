/*
 * Stand-in for the native library ixrevik-ramdisk.dll, which can't be had.
 * It gives a RAM disk as a directory in /dev/shm (memory-backed tmpfs):
 * "mounting" letter X makes /dev/shm/ixrevik-ramdisk-X, and where the
 * process may mount (root) it is its own tmpfs of exactly the requested size,
 * so the capacity is enforced by the kernel. Used space is measured from the
 * files really there; bytes written and read are counted by an inotify
 * watcher (growth of files for writes, the size of a file read and closed for
 * reads). Unmounting deletes everything. The port argument is not used.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <sys/mount.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

#include "../common/sxcommon.h"

#define RD_BASE "/dev/shm"

#define RD_ENOTRUN   -1
#define RD_EARG      -2
#define RD_ENOSPC    -3
#define RD_EEXIST    -4
#define RD_ENOTMNT   -5
#define RD_EIO       -6
#define RD_ERUNNING  -7
#define RD_EMOUNTED  -8

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_started, g_mounted, g_own_tmpfs;
static int64_t g_capacity;
static char g_letter;
static char g_path[PATH_MAX];
static int64_t g_read_bytes, g_write_bytes;   /* atomics */

static int g_ino = -1, g_stop[2] = { -1, -1 };
static pthread_t g_thread;

static __thread char *t_stats;

/* ---- walking the tree ---- */

static void usage_at(int dfd, int64_t *bytes, int64_t *files)
{
    DIR *d = fdopendir(dfd);
    if (!d) { close(dfd); return; }
    struct dirent *de;
    while ((de = readdir(d))) {
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
        struct stat st;
        if (fstatat(dirfd(d), de->d_name, &st, AT_SYMLINK_NOFOLLOW) != 0) continue;
        *bytes += (int64_t)st.st_blocks * 512;
        if (S_ISDIR(st.st_mode)) {
            int sub = openat(dirfd(d), de->d_name, O_RDONLY | O_DIRECTORY | O_NOFOLLOW | O_CLOEXEC);
            if (sub >= 0) usage_at(sub, bytes, files);
        } else (*files)++;
    }
    closedir(d);
}

static void remove_at(int dfd)
{
    DIR *d = fdopendir(dfd);
    if (!d) { close(dfd); return; }
    struct dirent *de;
    while ((de = readdir(d))) {
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
        if (unlinkat(dirfd(d), de->d_name, 0) == 0) continue;
        int sub = openat(dirfd(d), de->d_name, O_RDONLY | O_DIRECTORY | O_NOFOLLOW | O_CLOEXEC);
        if (sub >= 0) {
            remove_at(sub);
            unlinkat(dirfd(d), de->d_name, AT_REMOVEDIR);
        }
    }
    closedir(d);
}

/* ---- the watcher: watch descriptors and known file sizes ---- */

typedef struct { int wd; char *path; } watch_t;
static watch_t *g_w;
static size_t g_nw, g_cw;

typedef struct fnode { struct fnode *next; int64_t size; int accessed; char path[]; } fnode;
#define NBUCKET 4096
static fnode *g_files[NBUCKET];

static unsigned hash(const char *s)
{
    unsigned h = 2166136261u;
    while (*s) h = (h ^ (unsigned char)*s++) * 16777619u;
    return h % NBUCKET;
}

static fnode *file_get(const char *path, int create)
{
    unsigned h = hash(path);
    for (fnode *n = g_files[h]; n; n = n->next)
        if (!strcmp(n->path, path)) return n;
    if (!create) return NULL;
    size_t len = strlen(path) + 1;
    fnode *n = calloc(1, sizeof *n + len);
    if (!n) return NULL;
    memcpy(n->path, path, len);
    n->next = g_files[h];
    g_files[h] = n;
    return n;
}

static void file_drop(const char *path, int prefix)
{
    size_t pl = strlen(path);
    for (int b = 0; b < NBUCKET; b++) {
        if (!prefix && (unsigned)b != hash(path)) continue;
        for (fnode **pp = &g_files[b]; *pp;) {
            fnode *n = *pp;
            int hit = prefix ? (!strncmp(n->path, path, pl) && n->path[pl] == '/') : !strcmp(n->path, path);
            if (hit) { *pp = n->next; free(n); } else pp = &n->next;
        }
    }
}

static void files_clear(void)
{
    for (int b = 0; b < NBUCKET; b++)
        while (g_files[b]) { fnode *n = g_files[b]; g_files[b] = n->next; free(n); }
}

static const char *watch_path(int wd)
{
    for (size_t i = 0; i < g_nw; i++) if (g_w[i].wd == wd) return g_w[i].path;
    return NULL;
}

static void watch_set(int wd, const char *path)
{
    for (size_t i = 0; i < g_nw; i++)
        if (g_w[i].wd == wd) { char *p = strdup(path); if (p) { free(g_w[i].path); g_w[i].path = p; } return; }
    if (g_nw == g_cw) {
        size_t nc = g_cw ? g_cw * 2 : 64;
        watch_t *nw = realloc(g_w, nc * sizeof *nw);
        if (!nw) return;
        g_w = nw; g_cw = nc;
    }
    char *p = strdup(path);
    if (!p) return;
    g_w[g_nw].wd = wd;
    g_w[g_nw++].path = p;
}

/* Forget the watches of dir and everything below it. */
static void watch_drop(const char *dir)
{
    size_t pl = strlen(dir);
    for (size_t i = 0; i < g_nw;) {
        const char *p = g_w[i].path;
        if (!strncmp(p, dir, pl) && (p[pl] == 0 || p[pl] == '/')) {
            inotify_rm_watch(g_ino, g_w[i].wd);
            free(g_w[i].path);
            g_w[i] = g_w[--g_nw];
        } else i++;
    }
}

static void watches_clear(void)
{
    for (size_t i = 0; i < g_nw; i++) free(g_w[i].path);
    free(g_w);
    g_w = NULL;
    g_nw = g_cw = 0;
}

#define WATCH_MASK (IN_MODIFY | IN_ACCESS | IN_CLOSE_WRITE | IN_CLOSE_NOWRITE | IN_CREATE | \
                    IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO | IN_ONLYDIR | IN_DONT_FOLLOW)

/* Watch dir and its subdirectories; files found there are noted with their
 * size, and counted as written when they arrived with a new directory. */
static void watch_tree(const char *dir, int count_existing)
{
    int wd = inotify_add_watch(g_ino, dir, WATCH_MASK);
    if (wd < 0) return;
    watch_set(wd, dir);
    DIR *d = opendir(dir);
    if (!d) return;
    struct dirent *de;
    char p[PATH_MAX];
    while ((de = readdir(d))) {
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
        if (snprintf(p, sizeof p, "%s/%s", dir, de->d_name) >= (int)sizeof p) continue;
        struct stat st;
        if (lstat(p, &st) != 0) continue;
        if (S_ISDIR(st.st_mode)) watch_tree(p, count_existing);
        else if (S_ISREG(st.st_mode)) {
            fnode *n = file_get(p, 1);
            if (!n) continue;
            if (count_existing && st.st_size > n->size)
                __atomic_add_fetch(&g_write_bytes, st.st_size - n->size, __ATOMIC_RELAXED);
            n->size = st.st_size;
        }
    }
    closedir(d);
}

static void note_growth(const char *path)
{
    struct stat st;
    if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) return;
    fnode *n = file_get(path, 1);
    if (!n) return;
    if (st.st_size > n->size)
        __atomic_add_fetch(&g_write_bytes, st.st_size - n->size, __ATOMIC_RELAXED);
    n->size = st.st_size;
}

static void handle(const struct inotify_event *ev)
{
    if (ev->mask & IN_IGNORED) {
        for (size_t i = 0; i < g_nw; i++)
            if (g_w[i].wd == ev->wd) { free(g_w[i].path); g_w[i] = g_w[--g_nw]; break; }
        return;
    }
    if (!ev->len) return;
    const char *dir = watch_path(ev->wd);
    if (!dir) return;
    char p[PATH_MAX];
    if (snprintf(p, sizeof p, "%s/%s", dir, ev->name) >= (int)sizeof p) return;

    if (ev->mask & IN_ISDIR) {
        if (ev->mask & (IN_MOVED_FROM | IN_DELETE)) { watch_drop(p); file_drop(p, 1); }
        if (ev->mask & (IN_CREATE | IN_MOVED_TO)) watch_tree(p, (ev->mask & IN_CREATE) != 0);
        return;
    }
    if (ev->mask & (IN_DELETE | IN_MOVED_FROM)) { file_drop(p, 0); return; }
    if (ev->mask & IN_MOVED_TO) {
        struct stat st;
        fnode *n = file_get(p, 1);
        if (n && stat(p, &st) == 0) n->size = st.st_size;
        return;
    }
    if (ev->mask & IN_CREATE) { fnode *n = file_get(p, 1); if (n) n->size = 0; }
    if (ev->mask & (IN_MODIFY | IN_CLOSE_WRITE)) note_growth(p);
    if (ev->mask & IN_ACCESS) { fnode *n = file_get(p, 1); if (n) n->accessed = 1; }
    if (ev->mask & (IN_CLOSE_NOWRITE | IN_CLOSE_WRITE)) {
        fnode *n = file_get(p, 0);
        struct stat st;
        if (n && n->accessed && stat(p, &st) == 0)
            __atomic_add_fetch(&g_read_bytes, (int64_t)st.st_size, __ATOMIC_RELAXED);
        if (n) n->accessed = 0;
    }
}

static void *watcher(void *arg)
{
    (void)arg;
    char buf[64 * 1024] __attribute__((aligned(__alignof__(struct inotify_event))));
    struct pollfd pf[2] = { { g_ino, POLLIN, 0 }, { g_stop[0], POLLIN, 0 } };
    for (;;) {
        if (poll(pf, 2, -1) < 0) { if (errno == EINTR) continue; break; }
        if (pf[1].revents) break;
        ssize_t n = read(g_ino, buf, sizeof buf);
        if (n <= 0) continue;
        for (char *q = buf; q < buf + n;) {
            const struct inotify_event *ev = (const struct inotify_event *)q;
            handle(ev);
            q += sizeof *ev + ev->len;
        }
    }
    return NULL;
}

/* ---- exports ---- */

const char *ramdisk_version(void)
{
    return "ixrevik-ramdisk 1.0 (linux, /dev/shm)";
}

const char *ramdisk_last_error(void)
{
    return last_err();
}

int ramdisk_start(int64_t sizeBytes, int port)
{
    (void)port;
    if (sizeBytes <= 0) { set_err("size must be positive"); return RD_EARG; }
    pthread_mutex_lock(&g_lock);
    if (g_started) { pthread_mutex_unlock(&g_lock); set_err("RAM disk already running"); return RD_ERUNNING; }
    struct statvfs vs;
    if (statvfs(RD_BASE, &vs) != 0) {
        pthread_mutex_unlock(&g_lock);
        set_err("%s: %s", RD_BASE, strerror(errno));
        return RD_EIO;
    }
    int64_t avail = (int64_t)vs.f_bavail * (int64_t)vs.f_frsize;
    if (avail < sizeBytes) {
        pthread_mutex_unlock(&g_lock);
        set_err("%s has only %lld bytes free, %lld requested", RD_BASE, (long long)avail, (long long)sizeBytes);
        return RD_ENOSPC;
    }
    g_started = 1;
    g_capacity = sizeBytes;
    __atomic_store_n(&g_read_bytes, 0, __ATOMIC_RELAXED);
    __atomic_store_n(&g_write_bytes, 0, __ATOMIC_RELAXED);
    pthread_mutex_unlock(&g_lock);
    return 0;
}

int ramdisk_mount(unsigned char letter)
{
    if (letter < 'A' || letter > 'Z') { set_err("bad drive letter"); return RD_EARG; }
    pthread_mutex_lock(&g_lock);
    int rc = 0;
    if (!g_started) { set_err("RAM disk not started"); rc = RD_ENOTRUN; goto out; }
    if (g_mounted) { set_err("already mounted at %s", g_path); rc = RD_EMOUNTED; goto out; }

    snprintf(g_path, sizeof g_path, "%s/ixrevik-ramdisk-%c", RD_BASE, letter);
    if (mkdir(g_path, 0700) != 0) {
        struct stat st;
        DIR *d;
        struct dirent *de;
        int empty = 1;
        if (errno != EEXIST || lstat(g_path, &st) != 0 || !S_ISDIR(st.st_mode) || !(d = opendir(g_path))) {
            set_err("cannot create %s: %s", g_path, strerror(errno));
            rc = RD_EIO;
            goto out;
        }
        while ((de = readdir(d)))
            if (strcmp(de->d_name, ".") && strcmp(de->d_name, "..")) empty = 0;
        closedir(d);
        if (!empty) { set_err("%s already exists and is not empty", g_path); rc = RD_EEXIST; goto out; }
    }
    char opts[64];
    snprintf(opts, sizeof opts, "size=%lld,mode=0700", (long long)g_capacity);
    g_own_tmpfs = mount("tmpfs", g_path, "tmpfs", MS_NOSUID | MS_NODEV, opts) == 0;

    g_ino = inotify_init1(IN_CLOEXEC | IN_NONBLOCK);
    if (g_ino < 0 || pipe2(g_stop, O_CLOEXEC) != 0) {
        set_err("inotify: %s", strerror(errno));
        rc = RD_EIO;
    } else {
        watch_tree(g_path, 0);
        if (pthread_create(&g_thread, NULL, watcher, NULL) != 0) { set_err("cannot start watcher"); rc = RD_EIO; }
    }
    if (rc) {
        if (g_ino >= 0) close(g_ino);
        if (g_stop[0] >= 0) { close(g_stop[0]); close(g_stop[1]); }
        g_ino = g_stop[0] = g_stop[1] = -1;
        watches_clear();
        files_clear();
        if (g_own_tmpfs) umount2(g_path, MNT_DETACH);
        rmdir(g_path);
        goto out;
    }
    g_letter = (char)letter;
    g_mounted = 1;
out:
    pthread_mutex_unlock(&g_lock);
    return rc;
}

static int unmount_locked(void)
{
    if (!g_mounted) { set_err("not mounted"); return RD_ENOTMNT; }
    if (write(g_stop[1], "x", 1) == 1) pthread_join(g_thread, NULL);
    close(g_ino);
    close(g_stop[0]);
    close(g_stop[1]);
    g_ino = g_stop[0] = g_stop[1] = -1;
    watches_clear();
    files_clear();

    int dfd = open(g_path, O_RDONLY | O_DIRECTORY | O_NOFOLLOW | O_CLOEXEC);
    if (dfd >= 0) remove_at(dfd);
    if (g_own_tmpfs && umount2(g_path, 0) != 0) umount2(g_path, MNT_DETACH);
    g_own_tmpfs = 0;
    int rc = 0;
    if (rmdir(g_path) != 0) { set_err("could not remove %s: %s", g_path, strerror(errno)); rc = RD_EIO; }
    g_mounted = 0;
    g_letter = 0;
    return rc;
}

int ramdisk_unmount(void)
{
    pthread_mutex_lock(&g_lock);
    int rc = unmount_locked();
    pthread_mutex_unlock(&g_lock);
    return rc;
}

int ramdisk_stop(void)
{
    pthread_mutex_lock(&g_lock);
    int rc = 0;
    if (!g_started) { set_err("RAM disk not started"); rc = RD_ENOTRUN; }
    else {
        if (g_mounted) rc = unmount_locked();
        g_started = 0;
        g_capacity = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

const char *ramdisk_stats(void)
{
    char path[PATH_MAX] = "";
    int64_t used = 0, files = 0, cap;
    int started, mounted, own;
    char letter;

    pthread_mutex_lock(&g_lock);
    started = g_started; mounted = g_mounted; own = g_own_tmpfs;
    cap = g_capacity; letter = g_letter;
    if (mounted) {
        memcpy(path, g_path, sizeof path);
        int dfd = open(path, O_RDONLY | O_DIRECTORY | O_CLOEXEC);
        if (dfd >= 0) usage_at(dfd, &used, &files);
        struct statvfs vs;
        if (own && statvfs(path, &vs) == 0)
            used = (int64_t)(vs.f_blocks - vs.f_bfree) * (int64_t)vs.f_frsize;
    }
    pthread_mutex_unlock(&g_lock);

    /* path is /dev/shm/ixrevik-ramdisk-X: nothing in it needs escaping */
    size_t sz = strlen(path) + 512;
    char *s = malloc(sz);
    if (!s) return "{}";
    snprintf(s, sz,
             "{\"running\":%s,\"mounted\":%s,\"letter\":\"%s%s\",\"path\":\"%s\",\"own_tmpfs\":%s,"
             "\"capacity\":%lld,\"used\":%lld,\"free\":%lld,\"files\":%lld,"
             "\"read_bytes\":%lld,\"write_bytes\":%lld}",
             started ? "true" : "false", mounted ? "true" : "false",
             letter ? (char[2]){ letter, 0 } : "", letter ? ":" : "", path, own ? "true" : "false",
             (long long)cap, (long long)used, (long long)(cap > used ? cap - used : 0), (long long)files,
             (long long)__atomic_load_n(&g_read_bytes, __ATOMIC_RELAXED),
             (long long)__atomic_load_n(&g_write_bytes, __ATOMIC_RELAXED));
    free(t_stats);
    t_stats = s;
    return s;
}
