/*
 * Helpers shared by the native stand-ins, included by a library's single .c
 * file after its own #define _GNU_SOURCE and system headers:
 *   #include "../common/sxcommon.h"
 * Everything here is static, so each library gets its own copy and nothing
 * is exported; functions are inline so that the ones a library doesn't use
 * cost nothing.
 *
 *   sbuf       growable string that aborts when memory runs out; sb_json
 *              writes a JSON string literal (define SX_JSON_SHORT_ESCAPES
 *              before the include to write \n and \t instead of \u000a and
 *              \u0009); hand_out keeps a result string per thread.
 *   json_get   value of a top-level key of a flat JSON object.
 *   saddr      IPv4/IPv6 socket address; is_local tells an address of this
 *              machine; shutdown_and_wait closes a server's connections.
 *   jbuf       growable byte buffer that stops and sets oom when memory runs
 *              out; jb_jstr writes a JSON string, invalid UTF-8 as U+FFFD.
 *   set_err    the library's last error text, set on any thread; last_err
 *              hands a copy of it out to a caller on any other.
 */
#ifndef SXCOMMON_H
#define SXCOMMON_H

#include <arpa/inet.h>
#include <ctype.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>

#define SX_PRINTF(f, a) __attribute__((format(printf, f, a)))

/* ---------- sbuf: strings ---------- */

typedef struct { char *p; size_t n, cap; } sbuf;

static inline void sb_grow(sbuf *b, size_t add)
{
    if (b->n + add + 1 <= b->cap) return;
    size_t cap = b->cap ? b->cap : 256;
    while (cap < b->n + add + 1) cap *= 2;
    char *p = realloc(b->p, cap);
    if (!p) abort();
    b->p = p;
    b->cap = cap;
}

static inline void sb_put(sbuf *b, const char *s, size_t len)
{
    sb_grow(b, len);
    memcpy(b->p + b->n, s, len);
    b->n += len;
    b->p[b->n] = 0;
}

static inline void sb_puts(sbuf *b, const char *s) { sb_put(b, s, strlen(s)); }

SX_PRINTF(2, 3) static inline void sb_printf(sbuf *b, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int len = vsnprintf(NULL, 0, fmt, ap);
    va_end(ap);
    sb_grow(b, (size_t)len);
    va_start(ap, fmt);
    vsnprintf(b->p + b->n, (size_t)len + 1, fmt, ap);
    va_end(ap);
    b->n += (size_t)len;
}

static inline void sb_json(sbuf *b, const char *s)
{
    sb_put(b, "\"", 1);
    for (; s && *s; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') { char e[2] = { '\\', (char)c }; sb_put(b, e, 2); }
#ifdef SX_JSON_SHORT_ESCAPES
        else if (c == '\n') sb_put(b, "\\n", 2);
        else if (c == '\t') sb_put(b, "\\t", 2);
#endif
        else if (c < 0x20) sb_printf(b, "\\u%04x", c);
        else sb_put(b, (const char *)&c, 1);
    }
    sb_put(b, "\"", 1);
}

/* The text built so far, never NULL; the caller frees it. */
static inline char *sb_take(sbuf *b) { return b->p ? b->p : strdup(""); }

/* Result strings: valid until the next call on the same thread. */
static __thread char *tls_out __attribute__((unused));

static inline const char *hand_out(sbuf *b)
{
    free(tls_out);
    tls_out = sb_take(b);
    return tls_out;
}

/* A copy of s taken under lock, as a result string. */
static inline const char *hand_out_locked(pthread_mutex_t *lock, const char *s)
{
    sbuf b = { 0 };
    pthread_mutex_lock(lock);
    sb_puts(&b, s);
    pthread_mutex_unlock(lock);
    return hand_out(&b);
}

/* Formats into buf (n bytes) under lock. */
SX_PRINTF(4, 5) static inline void set_text_locked(pthread_mutex_t *lock, char *buf, size_t n, const char *fmt, ...)
{
    pthread_mutex_lock(lock);
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, n, fmt, ap);
    va_end(ap);
    pthread_mutex_unlock(lock);
}

static inline void iso_time(time_t t, char *out, size_t n)
{
    struct tm tm;
    gmtime_r(&t, &tm);
    strftime(out, n, "%Y-%m-%dT%H:%M:%SZ", &tm);
}

/* ---------- JSON input ---------- */

static inline void put_utf8(char **w, unsigned cp)
{
    unsigned char *o = (unsigned char *)*w;
    if (cp < 0x80) *o++ = (unsigned char)cp;
    else if (cp < 0x800) { *o++ = (unsigned char)(0xc0 | cp >> 6); *o++ = (unsigned char)(0x80 | (cp & 0x3f)); }
    else if (cp < 0x10000) { *o++ = (unsigned char)(0xe0 | cp >> 12); *o++ = (unsigned char)(0x80 | ((cp >> 6) & 0x3f)); *o++ = (unsigned char)(0x80 | (cp & 0x3f)); }
    else { *o++ = (unsigned char)(0xf0 | cp >> 18); *o++ = (unsigned char)(0x80 | ((cp >> 12) & 0x3f)); *o++ = (unsigned char)(0x80 | ((cp >> 6) & 0x3f)); *o++ = (unsigned char)(0x80 | (cp & 0x3f)); }
    *w = (char *)o;
}

/* Value of a top-level "key" in a flat JSON object: a string (unescaped) or a bare literal. */
static inline int json_get(const char *js, const char *key, char *out, size_t n)
{
    if (!js || n < 8) return 0;
    size_t kl = strlen(key);
    for (const char *p = js; (p = strchr(p, '"')); ) {
        const char *k = p + 1;
        const char *e = k;
        while (*e && *e != '"') e += (*e == '\\' && e[1]) ? 2 : 1;
        if (!*e) return 0;
        const char *v = e + 1;
        while (isspace((unsigned char)*v)) v++;
        if (*v != ':') { p = e + 1; continue; }
        v++;
        while (isspace((unsigned char)*v)) v++;
        int match = (size_t)(e - k) == kl && !strncmp(k, key, kl);
        if (*v == '"') {
            char *w = out, *end = out + n - 5;
            for (v++; *v && *v != '"'; v++) {
                if (w >= end) break;
                if (*v != '\\') { *w++ = *v; continue; }
                v++;
                switch (*v) {
                case 'n': *w++ = '\n'; break;
                case 't': *w++ = '\t'; break;
                case 'r': *w++ = '\r'; break;
                case 'b': *w++ = '\b'; break;
                case 'f': *w++ = '\f'; break;
                case 'u': {
                    unsigned cp = 0;
                    if (sscanf(v + 1, "%4x", &cp) != 1) return 0;
                    v += 4;
                    if (cp >= 0xd800 && cp < 0xdc00 && v[1] == '\\' && v[2] == 'u') {
                        unsigned lo = 0;
                        if (sscanf(v + 3, "%4x", &lo) == 1 && lo >= 0xdc00 && lo < 0xe000) {
                            cp = 0x10000 + ((cp - 0xd800) << 10) + (lo - 0xdc00);
                            v += 6;
                        }
                    }
                    put_utf8(&w, cp);
                    break;
                }
                default: *w++ = *v;
                }
                if (!*v) break;
            }
            *w = 0;
            if (match) return 1;
            p = *v ? v + 1 : v;
        } else {
            size_t i = 0;
            while (v[i] && v[i] != ',' && v[i] != '}' && !isspace((unsigned char)v[i])) i++;
            if (match) {
                if (i >= n) i = n - 1;
                memcpy(out, v, i);
                out[i] = 0;
                return 1;
            }
            p = v + i;
        }
    }
    return 0;
}

/* ---------- addresses ---------- */

typedef union { struct sockaddr sa; struct sockaddr_in in; struct sockaddr_in6 in6; struct sockaddr_storage ss; } saddr;

static inline socklen_t sa_len(const saddr *a) { return a->sa.sa_family == AF_INET6 ? sizeof a->in6 : sizeof a->in; }

/* Loopback or an address of one of this machine's interfaces. */
static inline int is_local(const saddr *a)
{
    if (a->sa.sa_family == AF_INET && (ntohl(a->in.sin_addr.s_addr) >> 24) == 127) return 1;
    if (a->sa.sa_family == AF_INET6 && IN6_IS_ADDR_LOOPBACK(&a->in6.sin6_addr)) return 1;
    struct ifaddrs *ifs, *i;
    int hit = 0;
    if (getifaddrs(&ifs) != 0) return 0;
    for (i = ifs; i && !hit; i = i->ifa_next) {
        if (!i->ifa_addr || i->ifa_addr->sa_family != a->sa.sa_family) continue;
        if (a->sa.sa_family == AF_INET) hit = ((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr == a->in.sin_addr.s_addr;
        else hit = !memcmp(&((struct sockaddr_in6 *)i->ifa_addr)->sin6_addr, &a->in6.sin6_addr, 16);
    }
    freeifaddrs(ifs);
    return hit;
}

/* With lock held: shuts down the n sockets in fds, then waits on cond, at most
   secs seconds, until *active is 0. */
static inline void shutdown_and_wait(pthread_mutex_t *lock, pthread_cond_t *cond, const int *fds, int n,
                                     const int *active, int secs)
{
    for (int i = 0; i < n; i++) shutdown(fds[i], SHUT_RDWR);
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += secs;
    while (*active > 0 && pthread_cond_timedwait(cond, lock, &until) == 0) {}
}

/* ---------- jbuf: output that may run out of memory ---------- */

typedef struct { char *p; size_t n, cap; int oom; } jbuf;

static inline void jb_put(jbuf *b, const void *s, size_t len)
{
    if (b->oom) return;
    if (b->n + len + 1 > b->cap) {
        size_t c = b->cap ? b->cap : 256;
        while (c < b->n + len + 1) c *= 2;
        char *q = realloc(b->p, c);
        if (!q) { b->oom = 1; return; }
        b->p = q; b->cap = c;
    }
    memcpy(b->p + b->n, s, len);
    b->n += len;
    b->p[b->n] = 0;
}

/* Output longer than 255 bytes is cut there. */
SX_PRINTF(2, 3) static inline void jb_printf(jbuf *b, const char *fmt, ...)
{
    char tmp[256];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    if (n > 0) jb_put(b, tmp, (size_t)n < sizeof tmp ? (size_t)n : sizeof tmp - 1);
}

/* Length of the valid UTF-8 sequence at s, or 0. */
static inline size_t utf8_seq(const unsigned char *s)
{
    unsigned c = s[0], cp, min;
    size_t n;
    if (c < 0x80) return 1;
    if ((c & 0xE0) == 0xC0) { n = 2; min = 0x80; }
    else if ((c & 0xF0) == 0xE0) { n = 3; min = 0x800; }
    else if ((c & 0xF8) == 0xF0) { n = 4; min = 0x10000; }
    else return 0;
    cp = c & (0x7F >> n);
    for (size_t i = 1; i < n; i++) {
        if ((s[i] & 0xC0) != 0x80) return 0;
        cp = (cp << 6) | (s[i] & 0x3F);
    }
    if (cp < min || cp > 0x10FFFF || (cp >= 0xD800 && cp <= 0xDFFF)) return 0;
    return n;
}

static inline void jb_jstr(jbuf *b, const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    jb_put(b, "\"", 1);
    while (*u) {
        size_t n = utf8_seq(u);
        if (n == 0) { jb_put(b, "\\ufffd", 6); u++; continue; }
        if (*u == '"' || *u == '\\') { char e[2] = { '\\', (char)*u }; jb_put(b, e, 2); }
        else if (*u < 0x20) jb_printf(b, "\\u%04x", *u);
        else jb_put(b, u, n);
        u += n;
    }
    jb_put(b, "\"", 1);
}

/* ---------- last error text ---------- */

static char g_err[512] __attribute__((unused));
static pthread_mutex_t g_err_lock __attribute__((unused)) = PTHREAD_MUTEX_INITIALIZER;

SX_PRINTF(1, 2) static inline void set_err(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    pthread_mutex_lock(&g_err_lock);
    vsnprintf(g_err, sizeof g_err, fmt, ap);
    pthread_mutex_unlock(&g_err_lock);
    va_end(ap);
}

static inline const char *last_err(void) { return hand_out_locked(&g_err_lock, g_err); }

#endif
