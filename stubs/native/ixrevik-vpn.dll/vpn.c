/*
 * Stand-in for the native library ixrevik-vpn.dll, which can't be had.
 * It does not build tunnels: it listens for IKEv2 on UDP (the configured
 * port and, when that is 500, the NAT-traversal port 4500 too) with POSIX
 * sockets and a thread, checks each datagram's IKEv2 header, and keeps a
 * table of the distinct peers (address and port) that sent an IKE_SA_INIT
 * request (exchange type 34), with counters, as JSON.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <errno.h>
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
#define MAX_PEERS 1024
#define NAT_T_PORT 4500

/* ---------- state ---------- */

typedef struct {
    char addr[64];
    int port, nat_t;
    char spi[17];
    time_t first, last;
    long long inits, packets;
} peer;

static pthread_mutex_t g_ctl = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static volatile int g_running;
static pthread_t g_thread;
static int g_fd = -1, g_fd_nat = -1, g_port = 500, g_nat_port;
static char g_error[512];
static time_t g_started;
static peer g_peers[MAX_PEERS];
static int g_npeers;
static long long g_packets, g_inits, g_ignored;

#define set_error(...) set_text_locked(&g_lock, g_error, sizeof g_error, __VA_ARGS__)

/* One datagram; the IKE header starts after the 4-byte non-ESP marker on the NAT-T port. */
static void handle(const uint8_t *d, ssize_t len, const struct sockaddr_storage *from, int nat_t)
{
    char addr[64] = "";
    int port = 0;
    if (from->ss_family == AF_INET6) {
        const struct sockaddr_in6 *a = (const struct sockaddr_in6 *)from;
        if (IN6_IS_ADDR_V4MAPPED(&a->sin6_addr)) inet_ntop(AF_INET, a->sin6_addr.s6_addr + 12, addr, sizeof addr);
        else inet_ntop(AF_INET6, &a->sin6_addr, addr, sizeof addr);
        port = ntohs(a->sin6_port);
    } else {
        const struct sockaddr_in *a = (const struct sockaddr_in *)from;
        inet_ntop(AF_INET, &a->sin_addr, addr, sizeof addr);
        port = ntohs(a->sin_port);
    }
    pthread_mutex_lock(&g_lock);
    g_packets++;
    if (nat_t) {
        if (len < 4 || d[0] || d[1] || d[2] || d[3]) { g_ignored++; pthread_mutex_unlock(&g_lock); return; }
        d += 4;
        len -= 4;
    }
    peer *p = NULL;
    for (int i = 0; i < g_npeers; i++)
        if (g_peers[i].port == port && !strcmp(g_peers[i].addr, addr)) { p = &g_peers[i]; break; }
    uint32_t hlen = len >= 28 ? (uint32_t)d[24] << 24 | (uint32_t)d[25] << 16 | (uint32_t)d[26] << 8 | d[27] : 0;
    int ike = len >= 28 && (d[17] >> 4) == 2 && hlen >= 28 && hlen <= (uint32_t)len;
    static const uint8_t zero[8];
    int sa_init = ike && d[18] == 34 && (d[19] & 0x08) && !(d[19] & 0x20) && !memcmp(d + 8, zero, 8) &&
                  !d[20] && !d[21] && !d[22] && !d[23];
    time_t now = time(NULL);
    if (sa_init && !p && g_npeers < MAX_PEERS) {
        p = &g_peers[g_npeers++];
        memset(p, 0, sizeof *p);
        snprintf(p->addr, sizeof p->addr, "%s", addr);
        p->port = port;
        p->first = now;
    }
    if (p && ike) {
        p->packets++;
        p->last = now;
        p->nat_t |= nat_t;
        if (sa_init) {
            p->inits++;
            g_inits++;
            for (int i = 0; i < 8; i++) sprintf(p->spi + 2 * i, "%02x", d[i]);
        }
    } else g_ignored++;
    pthread_mutex_unlock(&g_lock);
}

static void *listen_main(void *arg)
{
    (void)arg;
    uint8_t buf[65536];
    while (g_running) {
        struct pollfd pf[2] = { { g_fd, POLLIN, 0 }, { g_fd_nat, POLLIN, 0 } };
        if (poll(pf, g_fd_nat >= 0 ? 2 : 1, 200) <= 0) continue;
        for (int k = 0; k < 2; k++) {
            if (k == 1 && g_fd_nat < 0) break;
            if (!(pf[k].revents & POLLIN)) continue;
            struct sockaddr_storage from;
            socklen_t fl = sizeof from;
            ssize_t n = recvfrom(k ? g_fd_nat : g_fd, buf, sizeof buf, MSG_DONTWAIT, (struct sockaddr *)&from, &fl);
            if (n > 0) handle(buf, n, &from, k);
        }
    }
    return NULL;
}

/* A UDP socket bound to every address (both families when possible), or -errno. */
static int open_udp(int port)
{
    int fd = socket(AF_INET6, SOCK_DGRAM | SOCK_CLOEXEC, 0), zero = 0, e;
    if (fd >= 0) {
        struct sockaddr_in6 a = { .sin6_family = AF_INET6, .sin6_port = htons((uint16_t)port), .sin6_addr = IN6ADDR_ANY_INIT };
        setsockopt(fd, IPPROTO_IPV6, IPV6_V6ONLY, &zero, sizeof zero);
        if (bind(fd, (struct sockaddr *)&a, sizeof a) == 0) return fd;
        e = errno;
        close(fd);
        if (e != EAFNOSUPPORT && e != EADDRNOTAVAIL) return -e;
    }
    fd = socket(AF_INET, SOCK_DGRAM | SOCK_CLOEXEC, 0);
    if (fd < 0) return -errno;
    struct sockaddr_in a4 = { .sin_family = AF_INET, .sin_port = htons((uint16_t)port), .sin_addr.s_addr = htonl(INADDR_ANY) };
    if (bind(fd, (struct sockaddr *)&a4, sizeof a4) == 0) return fd;
    e = errno;
    close(fd);
    return -e;
}

EXPORT const char *vpn_version(void) { return "0.1.0 (stand-in: IKEv2 listener, no tunnels)"; }

EXPORT const char *vpn_last_error(void) { return hand_out_locked(&g_lock, g_error); }

EXPORT int vpn_start(const char *configJson)
{
    char v[1024];
    pthread_mutex_lock(&g_ctl);
    if (g_running) { set_error("server is already running"); pthread_mutex_unlock(&g_ctl); return -3; }
    set_error("%s", "");
    int port = json_get(configJson, "listen_port", v, sizeof v) ? atoi(v) : 500;
    if (port <= 0 || port > 65535) { set_error("listen_port must be 1-65535"); pthread_mutex_unlock(&g_ctl); return -1; }
    if (!json_get(configJson, "psk", v, sizeof v) || !v[0]) { set_error("a pre-shared key is required"); pthread_mutex_unlock(&g_ctl); return -1; }
    int fd = open_udp(port);
    if (fd < 0) {
        set_error("bind UDP port %d: %s", port, strerror(-fd));
        pthread_mutex_unlock(&g_ctl);
        return fd == -EADDRINUSE ? -2 : fd == -EACCES ? -5 : -4;
    }
    int nat = port == 500 ? open_udp(NAT_T_PORT) : -1;
    pthread_mutex_lock(&g_lock);
    g_npeers = 0;
    g_packets = g_inits = g_ignored = 0;
    g_started = time(NULL);
    g_port = port;
    g_nat_port = nat >= 0 ? NAT_T_PORT : 0;
    if (port == 500 && nat < 0) snprintf(g_error, sizeof g_error, "NAT-T port %d not available: %s", NAT_T_PORT, strerror(-nat));
    pthread_mutex_unlock(&g_lock);
    g_fd = fd;
    g_fd_nat = nat >= 0 ? nat : -1;
    g_running = 1;
    if (pthread_create(&g_thread, NULL, listen_main, NULL) != 0) {
        g_running = 0;
        close(fd);
        if (g_fd_nat >= 0) close(g_fd_nat);
        g_fd = g_fd_nat = -1;
        set_error("could not start the listener thread");
        pthread_mutex_unlock(&g_ctl);
        return -4;
    }
    pthread_mutex_unlock(&g_ctl);
    return 0;
}

EXPORT int vpn_stop(void)
{
    pthread_mutex_lock(&g_ctl);
    if (g_running) {
        g_running = 0;
        pthread_join(g_thread, NULL);
        close(g_fd);
        if (g_fd_nat >= 0) close(g_fd_nat);
        g_fd = g_fd_nat = -1;
    }
    pthread_mutex_unlock(&g_ctl);
    return 0;
}

EXPORT int vpn_status(void) { return g_running ? 1 : 0; }

EXPORT int vpn_peer_count(void)
{
    pthread_mutex_lock(&g_lock);
    int n = g_running ? g_npeers : 0;
    pthread_mutex_unlock(&g_lock);
    return n;
}

EXPORT const char *vpn_status_json(void)
{
    sbuf b = { 0 };
    char started[40] = "";
    pthread_mutex_lock(&g_lock);
    int running = g_running;
    if (running) iso_time(g_started, started, sizeof started);
    sb_printf(&b, "{\"running\":%s,\"listen_port\":%d,\"nat_t_port\":%d,\"peers\":%d,\"ike_sa_init\":%lld,"
                  "\"packets\":%lld,\"ignored\":%lld,\"uptime_seconds\":%lld,\"started\":",
              running ? "true" : "false", running ? g_port : 0, running ? g_nat_port : 0, running ? g_npeers : 0,
              g_inits, g_packets, g_ignored, running ? (long long)(time(NULL) - g_started) : 0LL);
    sb_json(&b, started);
    sb_puts(&b, ",\"last_error\":");
    sb_json(&b, g_error);
    sb_puts(&b, "}");
    pthread_mutex_unlock(&g_lock);
    return hand_out(&b);
}

EXPORT const char *vpn_peers_json(void)
{
    sbuf b = { 0 };
    sb_puts(&b, "[");
    pthread_mutex_lock(&g_lock);
    for (int i = 0; g_running && i < g_npeers; i++) {
        const peer *p = &g_peers[i];
        char first[40], last[40];
        iso_time(p->first, first, sizeof first);
        iso_time(p->last, last, sizeof last);
        if (i) sb_puts(&b, ",");
        sb_puts(&b, "{\"address\":");
        sb_json(&b, p->addr);
        sb_printf(&b, ",\"port\":%d,\"nat_t\":%s,\"spi\":", p->port, p->nat_t ? "true" : "false");
        sb_json(&b, p->spi);
        sb_puts(&b, ",\"first_seen\":");
        sb_json(&b, first);
        sb_puts(&b, ",\"last_seen\":");
        sb_json(&b, last);
        sb_printf(&b, ",\"ike_sa_init\":%lld,\"packets\":%lld}", p->inits, p->packets);
    }
    pthread_mutex_unlock(&g_lock);
    sb_puts(&b, "]");
    return hand_out(&b);
}

EXPORT const char *vpn_client_hint(const char *serverAddr)
{
    sbuf b = { 0 };
    const char *addr = serverAddr && *serverAddr ? serverAddr : "YOUR.PUBLIC.IP";
    pthread_mutex_lock(&g_lock);
    int port = g_running ? g_port : 500;
    pthread_mutex_unlock(&g_lock);
    sb_puts(&b, "{\"type\":\"IKEv2\",\"server\":");
    sb_json(&b, addr);
    sb_printf(&b, ",\"port\":%d,\"remote_id\":", port);
    sb_json(&b, addr);
    sb_puts(&b, ",\"local_id\":\"\",\"auth\":\"psk\",\"psk\":\"(the pre-shared key set on the server)\"}");
    return hand_out(&b);
}
