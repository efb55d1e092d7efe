/*
 * Stand-in for the native library ixrevik-email.dll, which can't be had.
 * It runs a plain SMTP server with POSIX sockets and threads: mail for
 * accounts of the server's own domains (the configured hostname, localhost
 * and this machine's name) is written into a maildir, one file a message at
 * <maildir>/<account>/new/<unique>, and mail for other domains is refused.
 * email_server_send is a small SMTP client that hands a UTF-8 text message to
 * the running server over loopback.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#include "../common/sxcommon.h"

#define EXPORT __attribute__((visibility("default")))
#define MAX_MSG (25 * 1024 * 1024)
#define MAX_RCPT 100
#define MAX_CONN 64

/* ---------- state ---------- */

static pthread_mutex_t g_ctl = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;
static volatile int g_running;
static int g_listen = -1;
static pthread_t g_accept;
static char g_host[256] = "localhost", g_maildir[4096];
static int g_smtp_port = 2525, g_imap_port = 1143;
static int g_conn_fd[MAX_CONN], g_conn_n;
static long long g_received;
static unsigned g_seq;

static int is_local_domain(const char *d)
{
    char me[256] = "";
    gethostname(me, sizeof me - 1);
    return !strcasecmp(d, g_host) || !strcasecmp(d, "localhost") || !strcasecmp(d, "localhost.localdomain") ||
           !strcmp(d, "[127.0.0.1]") || !strcasecmp(d, "[ipv6:::1]") || (me[0] && !strcasecmp(d, me));
}

/* Account (lower-cased local part) for a local address, or -1. */
static int local_account(const char *addr, char *acct, size_t n)
{
    const char *at = strrchr(addr, '@');
    size_t l = at ? (size_t)(at - addr) : strlen(addr);
    if (l == 0 || l > 64 || l >= n || (at && !is_local_domain(at + 1))) return -1;
    if (addr[0] == '.') return -1;
    for (size_t i = 0; i < l; i++) {
        unsigned char c = (unsigned char)addr[i];
        if (c <= ' ' || c == '/' || c == '\\' || c == '"' || c >= 0x7f) return -1;
        acct[i] = (char)tolower(c);
    }
    acct[l] = 0;
    return 0;
}

static int mkdirs(const char *path)
{
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(tmp, 0700); *p = '/'; }
    return mkdir(tmp, 0700) == 0 || errno == EEXIST ? 0 : -1;
}

static int deliver(const char *acct, const char *head, const char *data, size_t len)
{
    char base[4400], tmp[4600], fin[4600], host[128] = "localhost";
    gethostname(host, sizeof host - 1);
    for (char *h = host; *h; h++) if (*h == '/' || *h == ':') *h = '_';
    const char *sub[] = { "tmp", "new", "cur" };
    for (int i = 0; i < 3; i++) {
        snprintf(base, sizeof base, "%s/%s/%s", g_maildir, acct, sub[i]);
        if (mkdirs(base) != 0) return -1;
    }
    struct timeval tv;
    gettimeofday(&tv, NULL);
    pthread_mutex_lock(&g_lock);
    unsigned seq = ++g_seq;
    pthread_mutex_unlock(&g_lock);
    char name[300];
    snprintf(name, sizeof name, "%lld.M%06ldP%dQ%u.%s", (long long)tv.tv_sec, (long)tv.tv_usec, (int)getpid(), seq, host);
    snprintf(tmp, sizeof tmp, "%s/%s/tmp/%s", g_maildir, acct, name);
    snprintf(fin, sizeof fin, "%s/%s/new/%s", g_maildir, acct, name);
    FILE *f = fopen(tmp, "wb");
    if (!f) return -1;
    int ok = fputs(head, f) >= 0 && fwrite(data, 1, len, f) == len;
    ok = (fclose(f) == 0) && ok;
    if (!ok || rename(tmp, fin) != 0) { unlink(tmp); return -1; }
    return 0;
}

static void rfc2822_date(char *out, size_t n)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(out, n, "%a, %d %b %Y %H:%M:%S %z", &tm);
}

/* ---------- SMTP server ---------- */

typedef struct { int fd; char buf[8192]; int len, pos; } conn;

/* Reads a line without CRLF; returns its length, -1 on close/error/stop, -2 if too long. */
static int read_line(conn *c, char *out, int cap)
{
    int w = 0, idle = 0, toolong = 0;
    for (;;) {
        while (c->pos < c->len) {
            char ch = c->buf[c->pos++];
            if (ch == '\n') {
                if (w > 0 && out[w - 1] == '\r') w--;
                out[w] = 0;
                return toolong ? -2 : w;
            }
            if (w < cap - 1) out[w++] = ch;
            else toolong = 1;
        }
        struct pollfd pf = { c->fd, POLLIN, 0 };
        int r = poll(&pf, 1, 500);
        if (!g_running) return -1;
        if (r == 0) { if (++idle > 600) return -1; continue; }
        ssize_t n = recv(c->fd, c->buf, sizeof c->buf, 0);
        if (n <= 0) return -1;
        c->len = (int)n;
        c->pos = 0;
        idle = 0;
    }
}

static void say(int fd, const char *s) { send(fd, s, strlen(s), MSG_NOSIGNAL); }

/* Address inside "<...>" after a "FROM:" / "TO:" prefix. */
static int path_arg(const char *arg, char *out, size_t n)
{
    while (*arg == ' ') arg++;
    const char *lt = strchr(arg, '<');
    const char *s = lt ? lt + 1 : arg;
    const char *e = lt ? strchr(s, '>') : s + strcspn(s, " ");
    if (!e || (size_t)(e - s) >= n) return -1;
    memcpy(out, s, (size_t)(e - s));
    out[e - s] = 0;
    return 0;
}

static void *client_main(void *arg)
{
    conn *c = arg;
    char line[1024], helo[256] = "unknown", from[512] = "", ip[64] = "";
    char (*rcpt)[65] = calloc(MAX_RCPT, 65);
    int nrcpt = 0, have_from = 0;
    struct sockaddr_storage ss;
    socklen_t sl = sizeof ss;
    if (getpeername(c->fd, (struct sockaddr *)&ss, &sl) == 0) {
        if (ss.ss_family == AF_INET6) {
            struct sockaddr_in6 *a = (struct sockaddr_in6 *)&ss;
            if (IN6_IS_ADDR_V4MAPPED(&a->sin6_addr)) inet_ntop(AF_INET, a->sin6_addr.s6_addr + 12, ip, sizeof ip);
            else inet_ntop(AF_INET6, &a->sin6_addr, ip, sizeof ip);
        } else inet_ntop(AF_INET, &((struct sockaddr_in *)&ss)->sin_addr, ip, sizeof ip);
    }
    char greet[400];
    snprintf(greet, sizeof greet, "220 %s ESMTP ready\r\n", g_host);
    say(c->fd, greet);
    for (;;) {
        int n = read_line(c, line, sizeof line);
        if (n == -1) break;
        if (n == -2) { say(c->fd, "500 5.5.2 Line too long\r\n"); continue; }
        char verb[16] = "";
        int vi = 0;
        while (line[vi] && line[vi] != ' ' && vi < 15) { verb[vi] = (char)toupper((unsigned char)line[vi]); vi++; }
        verb[vi] = 0;
        const char *arg = line + vi;
        while (*arg == ' ') arg++;
        if (!strcmp(verb, "EHLO") || !strcmp(verb, "HELO")) {
            snprintf(helo, sizeof helo, "%.255s", *arg ? arg : "unknown");
            have_from = 0;
            nrcpt = 0;
            char r[600];
            if (verb[0] == 'E') snprintf(r, sizeof r, "250-%s greets %s\r\n250-8BITMIME\r\n250-PIPELINING\r\n250 SIZE %d\r\n", g_host, helo, MAX_MSG);
            else snprintf(r, sizeof r, "250 %s\r\n", g_host);
            say(c->fd, r);
        } else if (!strcmp(verb, "MAIL")) {
            if (strncasecmp(arg, "FROM:", 5) || path_arg(arg + 5, from, sizeof from) != 0) { say(c->fd, "501 5.5.4 Syntax: MAIL FROM:<address>\r\n"); continue; }
            const char *sz = strcasestr(arg, "SIZE=");
            if (sz && atoll(sz + 5) > MAX_MSG) { say(c->fd, "552 5.3.4 Message too big\r\n"); continue; }
            have_from = 1;
            nrcpt = 0;
            say(c->fd, "250 2.1.0 OK\r\n");
        } else if (!strcmp(verb, "RCPT")) {
            char to[512], acct[65];
            if (!have_from) { say(c->fd, "503 5.5.1 MAIL first\r\n"); continue; }
            if (strncasecmp(arg, "TO:", 3) || path_arg(arg + 3, to, sizeof to) != 0 || !to[0]) { say(c->fd, "501 5.5.4 Syntax: RCPT TO:<address>\r\n"); continue; }
            if (local_account(to, acct, sizeof acct) != 0) { say(c->fd, "550 5.7.1 Relaying denied: not a local mailbox\r\n"); continue; }
            if (nrcpt >= MAX_RCPT) { say(c->fd, "452 4.5.3 Too many recipients\r\n"); continue; }
            snprintf(rcpt[nrcpt++], 65, "%s", acct);
            say(c->fd, "250 2.1.5 OK\r\n");
        } else if (!strcmp(verb, "DATA")) {
            if (!have_from || nrcpt == 0) { say(c->fd, "503 5.5.1 Need MAIL and RCPT first\r\n"); continue; }
            say(c->fd, "354 End data with <CR><LF>.<CR><LF>\r\n");
            sbuf data = { 0 };
            int big = 0, closed = 0;
            char l2[4096];
            for (;;) {
                int m = read_line(c, l2, sizeof l2);
                if (m == -1) { closed = 1; break; }
                if (m == -2) { big = 1; continue; }
                if (!strcmp(l2, ".")) break;
                const char *s = l2[0] == '.' ? l2 + 1 : l2;
                if (data.n + (size_t)m + 2 > MAX_MSG) { big = 1; continue; }
                sb_puts(&data, s);
                sb_put(&data, "\r\n", 2);
            }
            if (closed) { free(data.p); break; }
            if (big) { say(c->fd, "552 5.3.4 Message too big or line too long\r\n"); }
            else {
                char head[2048], date[64];
                rfc2822_date(date, sizeof date);
                int failed = 0;
                for (int i = 0; i < nrcpt; i++) {
                    snprintf(head, sizeof head, "Return-Path: <%s>\r\nDelivered-To: %s@%s\r\nReceived: from %s ([%s])\r\n\tby %s with ESMTP; %s\r\n",
                             from, rcpt[i], g_host, helo, ip, g_host, date);
                    if (deliver(rcpt[i], head, data.p ? data.p : "", data.n) != 0) failed = 1;
                }
                if (failed) say(c->fd, "451 4.3.0 Could not write to the maildir\r\n");
                else {
                    pthread_mutex_lock(&g_lock);
                    g_received++;
                    pthread_mutex_unlock(&g_lock);
                    say(c->fd, "250 2.0.0 OK: delivered\r\n");
                }
            }
            free(data.p);
            have_from = 0;
            nrcpt = 0;
        } else if (!strcmp(verb, "RSET")) {
            have_from = 0;
            nrcpt = 0;
            say(c->fd, "250 2.0.0 OK\r\n");
        } else if (!strcmp(verb, "NOOP")) say(c->fd, "250 2.0.0 OK\r\n");
        else if (!strcmp(verb, "VRFY")) say(c->fd, "252 2.5.0 Cannot verify, but will accept\r\n");
        else if (!strcmp(verb, "HELP")) say(c->fd, "214 2.0.0 Commands: EHLO HELO MAIL RCPT DATA RSET NOOP VRFY QUIT\r\n");
        else if (!strcmp(verb, "QUIT")) { say(c->fd, "221 2.0.0 Bye\r\n"); break; }
        else say(c->fd, "502 5.5.2 Command not implemented\r\n");
    }
    free(rcpt);
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_conn_n; i++)
        if (g_conn_fd[i] == c->fd) { g_conn_fd[i] = g_conn_fd[--g_conn_n]; break; }
    close(c->fd);
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
    free(c);
    return NULL;
}

static void *accept_main(void *arg)
{
    (void)arg;
    while (g_running) {
        struct pollfd pf = { g_listen, POLLIN, 0 };
        if (poll(&pf, 1, 200) <= 0) continue;
        int fd = accept4(g_listen, NULL, NULL, SOCK_CLOEXEC);
        if (fd < 0) continue;
        pthread_mutex_lock(&g_lock);
        int room = g_conn_n < MAX_CONN;
        if (room) g_conn_fd[g_conn_n++] = fd;
        pthread_mutex_unlock(&g_lock);
        conn *c = room ? calloc(1, sizeof *c) : NULL;
        pthread_t t;
        pthread_attr_t at;
        pthread_attr_init(&at);
        pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
        if (c) c->fd = fd;
        if (!c || pthread_create(&t, &at, client_main, c) != 0) {
            say(fd, "421 4.3.2 Too many connections\r\n");
            pthread_mutex_lock(&g_lock);
            for (int i = 0; i < g_conn_n; i++)
                if (g_conn_fd[i] == fd) { g_conn_fd[i] = g_conn_fd[--g_conn_n]; break; }
            pthread_mutex_unlock(&g_lock);
            close(fd);
            free(c);
        }
        pthread_attr_destroy(&at);
    }
    return NULL;
}

EXPORT int email_server_start(int port, const char *config_json)
{
    char v[4096];
    pthread_mutex_lock(&g_ctl);
    if (g_running) { pthread_mutex_unlock(&g_ctl); return -5; }
    if (!json_get(config_json, "maildir", v, sizeof v) || !v[0]) { pthread_mutex_unlock(&g_ctl); return -1; }
    snprintf(g_maildir, sizeof g_maildir, "%s", v);
    snprintf(g_host, sizeof g_host, "%.255s", json_get(config_json, "hostname", v, sizeof v) && v[0] ? v : "localhost");
    g_smtp_port = json_get(config_json, "smtp_port", v, sizeof v) ? atoi(v) : 2525;
    g_imap_port = json_get(config_json, "imap_port", v, sizeof v) ? atoi(v) : 1143;
    if (port > 0) g_smtp_port = port;
    if (g_smtp_port <= 0 || g_smtp_port > 65535 || mkdirs(g_maildir) != 0) { pthread_mutex_unlock(&g_ctl); return -1; }

    int fd = socket(AF_INET6, SOCK_STREAM | SOCK_CLOEXEC, 0), one = 1, zero = 0, rc;
    if (fd >= 0) {
        struct sockaddr_in6 a = { .sin6_family = AF_INET6, .sin6_port = htons((uint16_t)g_smtp_port), .sin6_addr = IN6ADDR_ANY_INIT };
        setsockopt(fd, IPPROTO_IPV6, IPV6_V6ONLY, &zero, sizeof zero);
        setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        rc = bind(fd, (struct sockaddr *)&a, sizeof a);
    }
    if (fd < 0 || (rc != 0 && errno == EAFNOSUPPORT)) {
        if (fd >= 0) close(fd);
        fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
        if (fd < 0) { pthread_mutex_unlock(&g_ctl); return -4; }
        struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons((uint16_t)g_smtp_port), .sin_addr.s_addr = htonl(INADDR_ANY) };
        setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        rc = bind(fd, (struct sockaddr *)&a, sizeof a);
    }
    if (rc != 0 || listen(fd, 16) != 0) {
        int e = errno;
        close(fd);
        pthread_mutex_unlock(&g_ctl);
        return e == EADDRINUSE ? -2 : e == EACCES ? -3 : -4;
    }
    g_listen = fd;
    g_running = 1;
    if (pthread_create(&g_accept, NULL, accept_main, NULL) != 0) {
        g_running = 0;
        close(fd);
        g_listen = -1;
        pthread_mutex_unlock(&g_ctl);
        return -4;
    }
    pthread_mutex_unlock(&g_ctl);
    return 0;
}

EXPORT void email_server_stop(void)
{
    pthread_mutex_lock(&g_ctl);
    if (g_running) {
        g_running = 0;
        pthread_join(g_accept, NULL);
        close(g_listen);
        g_listen = -1;
        pthread_mutex_lock(&g_lock);
        shutdown_and_wait(&g_lock, &g_cond, g_conn_fd, g_conn_n, &g_conn_n, 3);
        pthread_mutex_unlock(&g_lock);
    }
    pthread_mutex_unlock(&g_ctl);
}

EXPORT int email_server_status(void) { return g_running ? 1 : 0; }

EXPORT const char *email_server_get_config(void)
{
    sbuf b = { 0 };
    pthread_mutex_lock(&g_lock);
    sb_puts(&b, "{\"hostname\":");
    sb_json(&b, g_host);
    sb_puts(&b, ",\"maildir\":");
    sb_json(&b, g_maildir);
    sb_printf(&b, ",\"smtp_port\":%d,\"imap_port\":%d,\"running\":%s,\"connections\":%d,\"messages_received\":%lld}",
              g_smtp_port, g_imap_port, g_running ? "true" : "false", g_conn_n, g_received);
    pthread_mutex_unlock(&g_lock);
    return hand_out(&b);
}

/* ---------- SMTP client ---------- */

/* Reads a (multi-line) reply; returns its code or -1. */
static int smtp_reply(conn *c)
{
    char line[1024];
    for (;;) {
        int n = read_line(c, line, sizeof line);
        if (n < 4 && n != 3) return -1;
        if (n == 3 || line[3] == ' ') return atoi(line);
    }
}

static int smtp_cmd(conn *c, const char *fmt, ...)
{
    char cmd[1200];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(cmd, sizeof cmd, fmt, ap);
    va_end(ap);
    if (send(c->fd, cmd, strlen(cmd), MSG_NOSIGNAL) < 0) return -1;
    return smtp_reply(c);
}

static void b64(sbuf *b, const unsigned char *s, size_t n)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    for (size_t i = 0; i < n; i += 3) {
        unsigned v = (unsigned)s[i] << 16 | (i + 1 < n ? (unsigned)s[i + 1] << 8 : 0) | (i + 2 < n ? s[i + 2] : 0);
        char o[4] = { t[v >> 18], t[(v >> 12) & 63], i + 1 < n ? t[(v >> 6) & 63] : '=', i + 2 < n ? t[v & 63] : '=' };
        sb_put(b, o, 4);
    }
}

/* A header value: as is when ASCII, else RFC 2047 UTF-8 "B" words split on character boundaries. */
static void header_value(sbuf *b, const char *s)
{
    int ascii = 1;
    for (const char *p = s; *p; p++) if ((unsigned char)*p >= 0x80) ascii = 0;
    if (ascii) {
        for (const char *p = s; *p; p++) if (*p != '\r' && *p != '\n') sb_put(b, p, 1);
        return;
    }
    size_t n = strlen(s), i = 0;
    while (i < n) {
        size_t j = i + 45 < n ? i + 45 : n;
        while (j < n && j > i && ((unsigned char)s[j] & 0xc0) == 0x80) j--;
        if (i) sb_puts(b, "\r\n ");
        sb_puts(b, "=?UTF-8?B?");
        b64(b, (const unsigned char *)s + i, j - i);
        sb_puts(b, "?=");
        i = j;
    }
}

EXPORT int email_server_send(const char *to, const char *subject, const char *body)
{
    if (!to || !*to) return -1;
    char rcpts[MAX_RCPT][320];
    int nr = 0;
    const char *p = to;
    while (*p && nr < MAX_RCPT) {
        size_t l = strcspn(p, ",;");
        char item[320];
        if (l >= sizeof item) return -1;
        memcpy(item, p, l);
        item[l] = 0;
        p += l + (p[l] ? 1 : 0);
        char *lt = strchr(item, '<'), *gt = lt ? strchr(lt, '>') : NULL;
        char *s = lt && gt ? lt + 1 : item;
        if (lt && gt) *gt = 0;
        while (isspace((unsigned char)*s)) s++;
        char *e = s + strlen(s);
        while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
        if (!*s) continue;
        if (strpbrk(s, " \t\r\n<>")) return -1;
        snprintf(rcpts[nr++], sizeof rcpts[0], "%s", s);
    }
    if (nr == 0) return -1;
    if (!g_running) return -2;

    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0) return -3;
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons((uint16_t)g_smtp_port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    if (connect(fd, (struct sockaddr *)&a, sizeof a) != 0) { close(fd); return -3; }
    conn *c = calloc(1, sizeof *c);
    c->fd = fd;
    char from[300];
    snprintf(from, sizeof from, "postmaster@%s", g_host);
    int rc = smtp_reply(c);
    if (rc == 220) rc = smtp_cmd(c, "EHLO %s\r\n", g_host);
    if (rc == 250) rc = smtp_cmd(c, "MAIL FROM:<%s>\r\n", from);
    for (int i = 0; rc == 250 && i < nr; i++) rc = smtp_cmd(c, "RCPT TO:<%s>\r\n", rcpts[i]);
    if (rc == 250) rc = smtp_cmd(c, "DATA\r\n");
    if (rc == 354) {
        sbuf m = { 0 };
        char date[64], host[64] = "";
        rfc2822_date(date, sizeof date);
        struct timeval tv;
        gettimeofday(&tv, NULL);
        sb_printf(&m, "Date: %s\r\nFrom: %s\r\nTo: ", date, from);
        header_value(&m, to);
        sb_puts(&m, "\r\nSubject: ");
        header_value(&m, subject ? subject : "");
        pthread_mutex_lock(&g_lock);
        unsigned seq = ++g_seq;
        pthread_mutex_unlock(&g_lock);
        gethostname(host, sizeof host - 1);
        sb_printf(&m, "\r\nMessage-ID: <%lld.%06ld.%d.%u@%s>\r\nMIME-Version: 1.0\r\n"
                      "Content-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n",
                  (long long)tv.tv_sec, (long)tv.tv_usec, (int)getpid(), seq, g_host);
        /* Body: CRLF line ends, dot-stuffed, lines folded below the 998-octet limit. */
        const char *s = body ? body : "";
        int col = 0;
        for (; *s; s++) {
            if (*s == '\r' && s[1] == '\n') continue;
            if (*s == '\n' || *s == '\r') { sb_puts(&m, "\r\n"); col = 0; continue; }
            if (col == 0 && *s == '.') sb_puts(&m, ".");
            if (col >= 990 && ((unsigned char)*s & 0xc0) != 0x80) { sb_puts(&m, "\r\n"); col = 0; if (*s == '.') sb_puts(&m, "."); }
            sb_put(&m, s, 1);
            col++;
        }
        if (col) sb_puts(&m, "\r\n");
        sb_puts(&m, ".\r\n");
        rc = send(fd, m.p, m.n, MSG_NOSIGNAL) == (ssize_t)m.n ? smtp_reply(c) : -1;
        free(m.p);
    }
    if (rc > 0) smtp_cmd(c, "QUIT\r\n");
    close(fd);
    free(c);
    if (rc == 250) return 0;
    return rc > 0 ? rc : -4;
}

/* ---------- maildir inspection ---------- */

typedef struct { char name[520]; char folder[4]; time_t mtime; long long size; } entry;

static int cmp_entry(const void *a, const void *b)
{
    const entry *x = a, *y = b;
    if (x->mtime != y->mtime) return x->mtime < y->mtime ? 1 : -1;
    return strcmp(y->name, x->name);
}

static int collect(const char *mailbox, entry **out)
{
    int n = 0, cap = 0;
    *out = NULL;
    DIR *accts = opendir(g_maildir);
    struct dirent *ad;
    while (accts && (ad = readdir(accts))) {
        if (ad->d_name[0] == '.' || (mailbox && *mailbox && strcasecmp(ad->d_name, mailbox))) continue;
        for (int k = 0; k < 2; k++) {
            const char *sub = k ? "cur" : "new";
            char dir[4500];
            snprintf(dir, sizeof dir, "%s/%s/%s", g_maildir, ad->d_name, sub);
            DIR *d = opendir(dir);
            struct dirent *e;
            while (d && (e = readdir(d))) {
                char path[4900];
                struct stat st;
                if (e->d_name[0] == '.') continue;
                snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
                if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) continue;
                if (n == cap) {
                    cap = cap ? cap * 2 : 64;
                    entry *ne = realloc(*out, (size_t)cap * sizeof **out);
                    if (!ne) break;
                    *out = ne;
                }
                snprintf((*out)[n].name, sizeof (*out)[n].name, "%s/%s", ad->d_name, e->d_name);
                snprintf((*out)[n].folder, sizeof (*out)[n].folder, "%s", sub);
                (*out)[n].mtime = st.st_mtime;
                (*out)[n].size = (long long)st.st_size;
                n++;
            }
            if (d) closedir(d);
        }
    }
    if (accts) closedir(accts);
    if (n > 1) qsort(*out, (size_t)n, sizeof **out, cmp_entry);
    return n;
}

EXPORT int email_server_get_inbox_count(const char *mailbox)
{
    entry *e;
    int n = collect(mailbox, &e);
    free(e);
    return n;
}

/* Raw (unfolded, undecoded) value of a header of a message file. */
static void raw_header(const char *path, const char *name, char *out, size_t n)
{
    out[0] = 0;
    FILE *f = fopen(path, "rb");
    if (!f) return;
    char line[2048];
    size_t nl = strlen(name), w = 0;
    int in = 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!line[0]) break;
        if (in && (line[0] == ' ' || line[0] == '\t')) {
            for (char *s = line; *s && w + 1 < n; s++) out[w++] = *s == '\t' ? ' ' : *s;
            continue;
        }
        if (in) break;
        if (!strncasecmp(line, name, nl) && line[nl] == ':') {
            in = 1;
            const char *s = line + nl + 1;
            while (*s == ' ' || *s == '\t') s++;
            for (; *s && w + 1 < n; s++) out[w++] = *s;
        }
    }
    out[w] = 0;
    fclose(f);
}

EXPORT const char *email_server_get_inbox(const char *mailbox, int offset, int limit)
{
    entry *e;
    int n = collect(mailbox, &e);
    sbuf b = { 0 };
    sb_puts(&b, "[");
    if (offset < 0) offset = 0;
    int end = limit > 0 && offset + limit < n ? offset + limit : n;
    for (int i = offset; i < end; i++) {
        char path[4900], acct[520], from[1024], subject[1024], date[40];
        snprintf(acct, sizeof acct, "%s", e[i].name);
        char *slash = strchr(acct, '/');
        if (slash) *slash = 0;
        snprintf(path, sizeof path, "%s/%s/%s/%s", g_maildir, acct, e[i].folder, slash ? slash + 1 : "");
        raw_header(path, "From", from, sizeof from);
        raw_header(path, "Subject", subject, sizeof subject);
        struct tm tm;
        gmtime_r(&e[i].mtime, &tm);
        strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%SZ", &tm);
        if (i > offset) sb_puts(&b, ",");
        sb_printf(&b, "{\"index\":%d,\"account\":", i);
        sb_json(&b, acct);
        sb_puts(&b, ",\"file\":");
        sb_json(&b, slash ? slash + 1 : "");
        sb_puts(&b, ",\"folder\":");
        sb_json(&b, e[i].folder);
        sb_printf(&b, ",\"size\":%lld,\"unread\":%s,\"date\":", e[i].size, strcmp(e[i].folder, "new") ? "false" : "true");
        sb_json(&b, date);
        sb_puts(&b, ",\"from\":");
        sb_json(&b, from);
        sb_puts(&b, ",\"subject\":");
        sb_json(&b, subject);
        sb_puts(&b, "}");
    }
    sb_puts(&b, "]");
    free(e);
    return hand_out(&b);
}
