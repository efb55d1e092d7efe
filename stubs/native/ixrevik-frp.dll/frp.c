/*
 * Stand-in for the native library ixrevik-frp.dll, which can't be had.
 * Instead of registering a TCP proxy with a remote frp server, it publishes
 * the local TCP service itself with POSIX sockets and threads: it listens on
 * the remote port at the server address when that address belongs to this
 * machine (else on 127.0.0.1) and relays every connection, both ways, to
 * localIp:localPort, which must also be an address of this machine.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <errno.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#include "../common/sxcommon.h"

#define EXPORT __attribute__((visibility("default")))
#define MAX_CONN 256

/* ---------- addresses ---------- */

static int parse_ip(const char *s, int port, saddr *out)
{
    memset(out, 0, sizeof *out);
    if (!s || !*s) return -1;
    if (!strcasecmp(s, "localhost")) s = "127.0.0.1";
    if (inet_pton(AF_INET, s, &out->in.sin_addr) == 1) {
        out->in.sin_family = AF_INET;
        out->in.sin_port = htons((uint16_t)port);
        return 0;
    }
    if (inet_pton(AF_INET6, s, &out->in6.sin6_addr) == 1) {
        out->in6.sin6_family = AF_INET6;
        out->in6.sin6_port = htons((uint16_t)port);
        return 0;
    }
    return -1;
}

static void addr_str(const saddr *a, char *out, size_t n)
{
    char ip[64];
    if (a->sa.sa_family == AF_INET6) {
        inet_ntop(AF_INET6, &a->in6.sin6_addr, ip, sizeof ip);
        snprintf(out, n, "[%s]:%d", ip, ntohs(a->in6.sin6_port));
    } else {
        inet_ntop(AF_INET, &a->in.sin_addr, ip, sizeof ip);
        snprintf(out, n, "%s:%d", ip, ntohs(a->in.sin_port));
    }
}

/* ---------- state ---------- */

static pthread_mutex_t g_ctl = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;
static volatile int g_running;
static int g_listen = -1;
static pthread_t g_accept;
static saddr g_local;
static char g_server[256], g_proxy[128], g_listen_str[80], g_local_str[80], g_error[512];
static int g_server_port, g_remote_port, g_has_config;
static time_t g_started;
static long long g_total, g_failed, g_bytes_in, g_bytes_out;
static int g_fds[MAX_CONN * 2], g_nfds, g_active;

#define set_error(...) set_text_locked(&g_lock, g_error, sizeof g_error, __VA_ARGS__)

static void track(int fd, int add)
{
    pthread_mutex_lock(&g_lock);
    if (add) { if (g_nfds < MAX_CONN * 2) g_fds[g_nfds++] = fd; }
    else for (int i = 0; i < g_nfds; i++) if (g_fds[i] == fd) { g_fds[i] = g_fds[--g_nfds]; break; }
    pthread_mutex_unlock(&g_lock);
}

/* A non-blocking socket connected to a, or -errno. */
static int connect_timeout(const saddr *a, int ms)
{
    int fd = socket(a->sa.sa_family, SOCK_STREAM | SOCK_CLOEXEC | SOCK_NONBLOCK, 0);
    if (fd < 0) return -errno;
    if (connect(fd, &a->sa, sa_len(a)) != 0) {
        struct pollfd pf = { fd, POLLOUT, 0 };
        int err = errno;
        socklen_t el = sizeof err;
        if (err == EINPROGRESS) {
            if (poll(&pf, 1, ms) <= 0) err = ETIMEDOUT;
            else if (getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &el) != 0) err = errno;
        }
        if (err) { close(fd); return -err; }
    }
    return fd;
}

static void *relay_main(void *arg)
{
    int a = (int)(intptr_t)arg, b = -1;
    b = connect_timeout(&g_local, 5000);
    if (b < 0) {
        pthread_mutex_lock(&g_lock);
        g_failed++;
        pthread_mutex_unlock(&g_lock);
        set_error("connect to local service %s: %s", g_local_str, strerror(-b));
    } else {
        track(b, 1);
        char buf[65536];
        int open_a = 1, open_b = 1;
        while ((open_a || open_b) && g_running) {
            struct pollfd pf[2] = { { a, open_a ? POLLIN : 0, 0 }, { b, open_b ? POLLIN : 0, 0 } };
            int r = poll(pf, 2, 500);
            if (r < 0 && errno != EINTR) break;
            for (int k = 0; k < 2 && r > 0; k++) {
                if (!(pf[k].revents & (POLLIN | POLLHUP | POLLERR))) continue;
                int from = k ? b : a, to = k ? a : b;
                ssize_t n = recv(from, buf, sizeof buf, MSG_DONTWAIT);
                if (n < 0 && (errno == EAGAIN || errno == EINTR)) continue;
                if (n <= 0) {
                    shutdown(to, SHUT_WR);
                    if (k) open_b = 0; else open_a = 0;
                    if (n < 0) open_a = open_b = 0;
                    continue;
                }
                ssize_t off = 0;
                while (off < n) {
                    ssize_t w = send(to, buf + off, (size_t)(n - off), MSG_NOSIGNAL);
                    if (w < 0 && errno == EAGAIN) { struct pollfd wp = { to, POLLOUT, 0 }; poll(&wp, 1, 1000); continue; }
                    if (w <= 0) { open_a = open_b = 0; break; }
                    off += w;
                }
                pthread_mutex_lock(&g_lock);
                if (k) g_bytes_out += off; else g_bytes_in += off;
                pthread_mutex_unlock(&g_lock);
            }
        }
        track(b, 0);
        close(b);
    }
    track(a, 0);
    close(a);
    pthread_mutex_lock(&g_lock);
    g_active--;
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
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
        int room = g_active < MAX_CONN;
        if (room) { g_active++; g_total++; }
        pthread_mutex_unlock(&g_lock);
        if (!room) { close(fd); continue; }
        track(fd, 1);
        pthread_t t;
        pthread_attr_t at;
        pthread_attr_init(&at);
        pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
        if (pthread_create(&t, &at, relay_main, (void *)(intptr_t)fd) != 0) {
            track(fd, 0);
            close(fd);
            pthread_mutex_lock(&g_lock);
            g_active--;
            pthread_mutex_unlock(&g_lock);
        }
        pthread_attr_destroy(&at);
    }
    return NULL;
}

EXPORT const char *frp_version(void) { return "0.1.0 (stand-in: local TCP relay)"; }

EXPORT const char *frp_last_error(void) { return hand_out_locked(&g_lock, g_error); }

EXPORT int frp_start(const char *configJson)
{
    char v[512], local_ip[128] = "127.0.0.1";
    pthread_mutex_lock(&g_ctl);
    if (g_running) { set_error("tunnel is already running"); pthread_mutex_unlock(&g_ctl); return -3; }
    set_error("%s", "");
    int local_port = json_get(configJson, "localPort", v, sizeof v) ? atoi(v) : 0;
    int remote_port = json_get(configJson, "remotePort", v, sizeof v) ? atoi(v) : 0;
    if (json_get(configJson, "localIp", v, sizeof v) && v[0]) snprintf(local_ip, sizeof local_ip, "%.127s", v);
    if (json_get(configJson, "type", v, sizeof v) && v[0] && strcasecmp(v, "tcp")) {
        set_error("proxy type \"%.64s\" is not supported, only tcp", v);
        pthread_mutex_unlock(&g_ctl);
        return -1;
    }
    if (local_port <= 0 || local_port > 65535 || remote_port <= 0 || remote_port > 65535) {
        set_error("localPort and remotePort must be 1-65535");
        pthread_mutex_unlock(&g_ctl);
        return -1;
    }
    saddr local;
    if (parse_ip(local_ip, local_port, &local) != 0 || !is_local(&local)) {
        set_error("local service address %.127s is not an address of this machine", local_ip);
        pthread_mutex_unlock(&g_ctl);
        return -1;
    }
    g_has_config = 1;
    g_server[0] = 0;
    if (json_get(configJson, "serverAddr", v, sizeof v)) snprintf(g_server, sizeof g_server, "%.255s", v);
    g_server_port = json_get(configJson, "serverPort", v, sizeof v) ? atoi(v) : 7000;
    snprintf(g_proxy, sizeof g_proxy, "%.127s", json_get(configJson, "proxyName", v, sizeof v) ? v : "");
    g_remote_port = remote_port;
    g_local = local;
    addr_str(&local, g_local_str, sizeof g_local_str);

    /* The public side: the server address when it is one of ours, else loopback. */
    saddr pub;
    if (parse_ip(g_server, remote_port, &pub) != 0 || !is_local(&pub)) parse_ip("127.0.0.1", remote_port, &pub);
    int fd = socket(pub.sa.sa_family, SOCK_STREAM | SOCK_CLOEXEC, 0), one = 1;
    if (fd < 0) { set_error("socket: %s", strerror(errno)); pthread_mutex_unlock(&g_ctl); return -4; }
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    addr_str(&pub, g_listen_str, sizeof g_listen_str);
    if (bind(fd, &pub.sa, sa_len(&pub)) != 0 || listen(fd, 64) != 0) {
        int e = errno;
        close(fd);
        set_error("listen on %s: %s", g_listen_str, strerror(e));
        pthread_mutex_unlock(&g_ctl);
        return e == EADDRINUSE ? -2 : e == EACCES ? -5 : -4;
    }
    pthread_mutex_lock(&g_lock);
    g_total = g_failed = g_bytes_in = g_bytes_out = 0;
    g_started = time(NULL);
    pthread_mutex_unlock(&g_lock);
    g_listen = fd;
    g_running = 1;
    if (pthread_create(&g_accept, NULL, accept_main, NULL) != 0) {
        g_running = 0;
        close(fd);
        g_listen = -1;
        set_error("could not start the relay thread");
        pthread_mutex_unlock(&g_ctl);
        return -4;
    }
    pthread_mutex_unlock(&g_ctl);
    return 0;
}

EXPORT int frp_stop(void)
{
    pthread_mutex_lock(&g_ctl);
    if (g_running) {
        g_running = 0;
        pthread_join(g_accept, NULL);
        close(g_listen);
        g_listen = -1;
        pthread_mutex_lock(&g_lock);
        shutdown_and_wait(&g_lock, &g_cond, g_fds, g_nfds, &g_active, 3);
        pthread_mutex_unlock(&g_lock);
    }
    pthread_mutex_unlock(&g_ctl);
    return 0;
}

EXPORT int frp_status(void) { return g_running ? 1 : 0; }

EXPORT const char *frp_get_config(void)
{
    sbuf b = { 0 };
    pthread_mutex_lock(&g_lock);
    sb_printf(&b, "{\"running\":%s", g_running ? "true" : "false");
    if (g_has_config) {
        char url[320];
        snprintf(url, sizeof url, "%s:%d", g_server, g_remote_port);
        sb_puts(&b, ",\"serverAddr\":");
        sb_json(&b, g_server);
        sb_printf(&b, ",\"serverPort\":%d,\"token\":\"***\",\"proxyName\":", g_server_port);
        sb_json(&b, g_proxy);
        sb_printf(&b, ",\"type\":\"tcp\",\"remotePort\":%d,\"local\":", g_remote_port);
        sb_json(&b, g_local_str);
        sb_puts(&b, ",\"listen\":");
        sb_json(&b, g_listen_str);
        sb_puts(&b, ",\"publicUrl\":");
        sb_json(&b, url);
        sb_printf(&b, ",\"connectionsTotal\":%lld,\"connectionsActive\":%d,\"connectionsFailed\":%lld,"
                      "\"bytesIn\":%lld,\"bytesOut\":%lld,\"uptimeSeconds\":%lld",
                  g_total, g_active, g_failed, g_bytes_in, g_bytes_out,
                  g_running ? (long long)(time(NULL) - g_started) : 0LL);
    }
    sb_puts(&b, "}");
    pthread_mutex_unlock(&g_lock);
    return hand_out(&b);
}
