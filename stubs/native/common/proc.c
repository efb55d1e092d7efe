/* Child-process helpers: spawn a command with pipes and collect its output. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <spawn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>
#include "proc.h"

extern char **environ;

HIDDEN void sb_add(sbuf *b, const char *s, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        size_t nc = b->cap ? b->cap : 256;
        while (nc < b->len + n + 1) nc *= 2;
        char *p = realloc(b->data, nc);
        if (!p) return;
        b->data = p;
        b->cap = nc;
    }
    memcpy(b->data + b->len, s, n);
    b->len += n;
    b->data[b->len] = 0;
}

HIDDEN void sb_free(sbuf *b)
{
    free(b->data);
    b->data = NULL;
    b->len = b->cap = 0;
}

HIDDEN pid_t proc_start(const char *const argv[], int *in_w, int *out_r, int *err_r)
{
    int pin[2] = {-1, -1}, pout[2] = {-1, -1}, perr[2] = {-1, -1};
    posix_spawn_file_actions_t fa;
    pid_t pid = -1;
    if ((in_w && pipe2(pin, O_CLOEXEC)) || (out_r && pipe2(pout, O_CLOEXEC)) ||
        (err_r && pipe2(perr, O_CLOEXEC)))
        goto fail;
    posix_spawn_file_actions_init(&fa);
    if (in_w) posix_spawn_file_actions_adddup2(&fa, pin[0], 0);
    else posix_spawn_file_actions_addopen(&fa, 0, "/dev/null", O_RDONLY, 0);
    if (out_r) posix_spawn_file_actions_adddup2(&fa, pout[1], 1);
    else posix_spawn_file_actions_addopen(&fa, 1, "/dev/null", O_WRONLY, 0);
    if (err_r) posix_spawn_file_actions_adddup2(&fa, perr[1], 2);
    else posix_spawn_file_actions_addopen(&fa, 2, "/dev/null", O_WRONLY, 0);
    if (posix_spawnp(&pid, argv[0], &fa, NULL, (char *const *)argv, environ) != 0) pid = -1;
    posix_spawn_file_actions_destroy(&fa);
    if (pid < 0) goto fail;
    if (in_w) { close(pin[0]); *in_w = pin[1]; }
    if (out_r) { close(pout[1]); *out_r = pout[0]; }
    if (err_r) { close(perr[1]); *err_r = perr[0]; }
    return pid;
fail:
    for (int i = 0; i < 2; i++) {
        if (pin[i] >= 0) close(pin[i]);
        if (pout[i] >= 0) close(pout[i]);
        if (perr[i] >= 0) close(perr[i]);
    }
    return -1;
}

HIDDEN int proc_wait(pid_t pid)
{
    int st;
    while (waitpid(pid, &st, 0) < 0)
        if (errno != EINTR) return -1;
    if (WIFEXITED(st)) return WEXITSTATUS(st);
    if (WIFSIGNALED(st)) return 128 + WTERMSIG(st);
    return -1;
}

HIDDEN int proc_run(const char *const argv[], const char *input, size_t inlen, sbuf *out, sbuf *err)
{
    int in_w = -1, out_r = -1, err_r = -1;
    pid_t pid = proc_start(argv, input ? &in_w : NULL, out ? &out_r : NULL, err ? &err_r : NULL);
    if (pid < 0) return -1;
    size_t inpos = 0;
    if (in_w >= 0 && inlen == 0) { close(in_w); in_w = -1; }
    char buf[8192];
    while (in_w >= 0 || out_r >= 0 || err_r >= 0) {
        struct pollfd p[3];
        int n = 0, iw = -1, io = -1, ie = -1;
        if (in_w >= 0) { p[n].fd = in_w; p[n].events = POLLOUT; iw = n++; }
        if (out_r >= 0) { p[n].fd = out_r; p[n].events = POLLIN; io = n++; }
        if (err_r >= 0) { p[n].fd = err_r; p[n].events = POLLIN; ie = n++; }
        if (poll(p, n, -1) < 0) {
            if (errno == EINTR) continue;
            break;
        }
        if (iw >= 0 && p[iw].revents) {
            ssize_t w = write(in_w, input + inpos, inlen - inpos);
            if (w > 0) inpos += (size_t)w;
            if (w <= 0 || inpos >= inlen) { close(in_w); in_w = -1; }
        }
        if (io >= 0 && p[io].revents) {
            ssize_t r = read(out_r, buf, sizeof buf);
            if (r > 0) sb_add(out, buf, (size_t)r);
            else { close(out_r); out_r = -1; }
        }
        if (ie >= 0 && p[ie].revents) {
            ssize_t r = read(err_r, buf, sizeof buf);
            if (r > 0) sb_add(err, buf, (size_t)r);
            else { close(err_r); err_r = -1; }
        }
    }
    if (in_w >= 0) close(in_w);
    if (out_r >= 0) close(out_r);
    if (err_r >= 0) close(err_r);
    return proc_wait(pid);
}

HIDDEN void last_line(const char *text, char *dst, size_t dstsz)
{
    dst[0] = 0;
    if (!text) return;
    const char *end = text + strlen(text);
    while (end > text && (end[-1] == '\n' || end[-1] == '\r' || end[-1] == ' ')) end--;
    const char *start = end;
    while (start > text && start[-1] != '\n' && start[-1] != '\r') start--;
    size_t n = (size_t)(end - start);
    if (n >= dstsz) n = dstsz - 1;
    memcpy(dst, start, n);
    dst[n] = 0;
}
