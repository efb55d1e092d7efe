#ifndef PROC_H
#define PROC_H
#include <stddef.h>
#include <sys/types.h>

#define HIDDEN __attribute__((visibility("hidden")))

typedef struct { char *data; size_t len, cap; } sbuf;

HIDDEN void sb_add(sbuf *b, const char *s, size_t n);
HIDDEN void sb_free(sbuf *b);
/* Starts argv (PATH lookup); each non-NULL fd pointer gets a pipe end, otherwise /dev/null. */
HIDDEN pid_t proc_start(const char *const argv[], int *in_w, int *out_r, int *err_r);
/* Waits for pid: exit code, 128+signal, or -1. */
HIDDEN int proc_wait(pid_t pid);
/* Runs argv to the end, feeding input (if non-NULL) and collecting stdout/stderr (if non-NULL). */
HIDDEN int proc_run(const char *const argv[], const char *input, size_t inlen, sbuf *out, sbuf *err);
/* Copies the last non-empty line of text. */
HIDDEN void last_line(const char *text, char *dst, size_t dstsz);
#endif
