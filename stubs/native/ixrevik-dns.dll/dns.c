/*
 * Stand-in for the native library ixrevik-dns.dll, which can't be had.
 * It runs a small UDP DNS server with plain POSIX sockets: names in its zone
 * (kept in the zone file given to dns_init, one "name ip [internal-ip]" a line)
 * are answered with A or AAAA records, names under the zone's domain that are
 * not in it get NXDOMAIN, and other names are relayed to an upstream resolver
 * (IXREVIK_DNS_UPSTREAM, else the first nameserver of /etc/resolv.conf) when
 * that resolver is on this machine, and REFUSED otherwise. It keeps counters
 * and a query log, and dns_resolve is a plain UDP DNS client. Outgoing packets
 * go only to addresses of this machine.
 */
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
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#include "../common/sxcommon.h"

#define EXPORT __attribute__((visibility("default")))

/* ---------- addresses ---------- */

static int parse_ip(const char *s, int port, saddr *out)
{
    memset(out, 0, sizeof *out);
    if (!s || !*s) return -1;
    if (!strcmp(s, "localhost")) s = "127.0.0.1";
    char tmp[64];
    snprintf(tmp, sizeof tmp, "%s", s);
    size_t l = strlen(tmp);
    if (tmp[0] == '[' && l > 2 && tmp[l - 1] == ']') { tmp[l - 1] = 0; memmove(tmp, tmp + 1, l - 1); }
    if (inet_pton(AF_INET, tmp, &out->in.sin_addr) == 1) {
        out->in.sin_family = AF_INET;
        out->in.sin_port = htons((uint16_t)port);
        return 0;
    }
    if (inet_pton(AF_INET6, tmp, &out->in6.sin6_addr) == 1) {
        out->in6.sin6_family = AF_INET6;
        out->in6.sin6_port = htons((uint16_t)port);
        return 0;
    }
    return -1;
}

static void addr_str(const saddr *a, char *out, size_t n)
{
    if (a->sa.sa_family == AF_INET6) {
        if (IN6_IS_ADDR_V4MAPPED(&a->in6.sin6_addr)) inet_ntop(AF_INET, a->in6.sin6_addr.s6_addr + 12, out, (socklen_t)n);
        else inet_ntop(AF_INET6, &a->in6.sin6_addr, out, (socklen_t)n);
    } else inet_ntop(AF_INET, &a->in.sin_addr, out, (socklen_t)n);
}

static int same_host(const saddr *a, const saddr *b)
{
    if (a->sa.sa_family != b->sa.sa_family) return 0;
    if (a->sa.sa_family == AF_INET) return a->in.sin_addr.s_addr == b->in.sin_addr.s_addr;
    return !memcmp(&a->in6.sin6_addr, &b->in6.sin6_addr, 16);
}

/* Loopback, private and link-local clients get a zone entry's internal address. */
static int is_internal_client(const saddr *a)
{
    if (a->sa.sa_family == AF_INET6 && !IN6_IS_ADDR_V4MAPPED(&a->in6.sin6_addr)) {
        const uint8_t *b = a->in6.sin6_addr.s6_addr;
        return IN6_IS_ADDR_LOOPBACK(&a->in6.sin6_addr) || (b[0] & 0xfe) == 0xfc || (b[0] == 0xfe && (b[1] & 0xc0) == 0x80);
    }
    uint32_t ip = a->sa.sa_family == AF_INET ? ntohl(a->in.sin_addr.s_addr)
        : ((uint32_t)a->in6.sin6_addr.s6_addr[12] << 24 | (uint32_t)a->in6.sin6_addr.s6_addr[13] << 16 |
           (uint32_t)a->in6.sin6_addr.s6_addr[14] << 8 | a->in6.sin6_addr.s6_addr[15]);
    return (ip >> 24) == 127 || (ip >> 24) == 10 || (ip >> 20) == 0xac1 || (ip >> 16) == 0xc0a8 || (ip >> 16) == 0xa9fe;
}

/* ---------- zone ---------- */

typedef struct { char name[256]; char ip[64]; char internal_ip[64]; } zone_rec;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static zone_rec *g_zone;
static int g_zone_n, g_zone_cap;
static char g_zone_path[4096];
static char g_domain[256] = "local";
static int g_ttl = 300;

static void norm_name(const char *in, char *out, size_t n)
{
    size_t i = 0;
    for (; in && *in && i + 1 < n; in++) out[i++] = (char)tolower((unsigned char)*in);
    out[i] = 0;
    while (i > 0 && out[i - 1] == '.') out[--i] = 0;
}

static int valid_name(const char *s)
{
    if (!*s || strlen(s) > 253 || *s == '.') return 0;
    for (; *s; s++)
        if (!isalnum((unsigned char)*s) && *s != '-' && *s != '_' && *s != '.') return 0;
        else if (s[0] == '.' && s[1] == '.') return 0;
    return 1;
}

static int valid_ip(const char *s)
{
    unsigned char b[16];
    return s && (inet_pton(AF_INET, s, b) == 1 || inet_pton(AF_INET6, s, b) == 1);
}

/* Entry for a query name: the name as stored, or the name followed by the zone's domain. */
static int zone_find(const char *qname)
{
    for (int i = 0; i < g_zone_n; i++) {
        const char *z = g_zone[i].name;
        size_t zl = strlen(z);
        if (!strcmp(z, qname)) return i;
        if (g_domain[0] && !strncmp(qname, z, zl) && qname[zl] == '.' && !strcmp(qname + zl + 1, g_domain)) return i;
    }
    return -1;
}

static int zone_save(void)
{
    if (!g_zone_path[0]) return 0;
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s.tmp", g_zone_path);
    FILE *f = fopen(tmp, "w");
    if (!f) return -1;
    for (int i = 0; i < g_zone_n; i++)
        fprintf(f, "%s %s%s%s\n", g_zone[i].name, g_zone[i].ip, g_zone[i].internal_ip[0] ? " " : "", g_zone[i].internal_ip);
    if (fclose(f) != 0 || rename(tmp, g_zone_path) != 0) { unlink(tmp); return -1; }
    return 0;
}

static int zone_put(const char *name, const char *ip, const char *internal_ip)
{
    int i = zone_find(name);
    if (i < 0 || strcmp(g_zone[i].name, name)) {
        if (g_zone_n == g_zone_cap) {
            int cap = g_zone_cap ? g_zone_cap * 2 : 16;
            zone_rec *z = realloc(g_zone, (size_t)cap * sizeof *z);
            if (!z) return -1;
            g_zone = z;
            g_zone_cap = cap;
        }
        i = g_zone_n++;
    }
    snprintf(g_zone[i].name, sizeof g_zone[i].name, "%s", name);
    snprintf(g_zone[i].ip, sizeof g_zone[i].ip, "%s", ip);
    snprintf(g_zone[i].internal_ip, sizeof g_zone[i].internal_ip, "%s", internal_ip ? internal_ip : "");
    return 0;
}

static void zone_load(void)
{
    g_zone_n = 0;
    FILE *f = g_zone_path[0] ? fopen(g_zone_path, "r") : NULL;
    if (!f) return;
    char line[1024];
    while (fgets(line, sizeof line, f)) {
        char a[300], b[80], c[80];
        if (line[0] == '#' || line[0] == ';') continue;
        int k = sscanf(line, "%299s %79s %79s", a, b, c);
        if (k < 2) continue;
        char name[256];
        norm_name(a, name, sizeof name);
        if (!valid_name(name) || !valid_ip(b)) continue;
        zone_put(name, b, k == 3 && valid_ip(c) ? c : NULL);
    }
    fclose(f);
}

EXPORT const char *dns_version(void) { return "1.0.0 (stand-in: UDP DNS server and client)"; }

EXPORT int dns_init(const char *zoneFile, const char *domain, int defaultTtl)
{
    pthread_mutex_lock(&g_lock);
    snprintf(g_zone_path, sizeof g_zone_path, "%s", zoneFile ? zoneFile : "");
    norm_name(domain ? domain : "", g_domain, sizeof g_domain);
    g_ttl = defaultTtl > 0 ? defaultTtl : 300;
    zone_load();
    int rc = 0;
    if (g_zone_path[0] && access(g_zone_path, F_OK) != 0 && zone_save() != 0) rc = -1;
    pthread_mutex_unlock(&g_lock);
    return rc;
}

EXPORT int dns_zone_count(void)
{
    pthread_mutex_lock(&g_lock);
    int n = g_zone_n;
    pthread_mutex_unlock(&g_lock);
    return n;
}

static void zone_json(sbuf *b, const zone_rec *z)
{
    sb_puts(b, "{\"name\":");
    sb_json(b, z->name);
    sb_puts(b, ",\"ip\":");
    sb_json(b, z->ip);
    sb_puts(b, ",\"internal_ip\":");
    sb_json(b, z->internal_ip);
    sb_puts(b, "}");
}

EXPORT const char *dns_zone_list(void)
{
    sbuf b = { 0 };
    sb_puts(&b, "[");
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_zone_n; i++) {
        if (i) sb_puts(&b, ",");
        zone_json(&b, &g_zone[i]);
    }
    pthread_mutex_unlock(&g_lock);
    sb_puts(&b, "]");
    return hand_out(&b);
}

EXPORT int dns_zone_add(const char *name, const char *ip, const char *internalIp)
{
    char n[256];
    norm_name(name, n, sizeof n);
    if (!valid_name(n)) return -1;
    if (!valid_ip(ip)) return -2;
    if (internalIp && *internalIp && !valid_ip(internalIp)) return -3;
    pthread_mutex_lock(&g_lock);
    int rc = zone_put(n, ip, internalIp);
    if (rc == 0 && zone_save() != 0) rc = -4;
    pthread_mutex_unlock(&g_lock);
    return rc;
}

EXPORT int dns_zone_remove(const char *name)
{
    char n[256];
    norm_name(name, n, sizeof n);
    pthread_mutex_lock(&g_lock);
    int rc = -1;
    for (int i = 0; i < g_zone_n; i++)
        if (!strcmp(g_zone[i].name, n)) {
            memmove(&g_zone[i], &g_zone[i + 1], (size_t)(g_zone_n - i - 1) * sizeof *g_zone);
            g_zone_n--;
            rc = zone_save() == 0 ? 0 : -4;
            break;
        }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

EXPORT const char *dns_zone_find(const char *name)
{
    char n[256];
    norm_name(name, n, sizeof n);
    sbuf b = { 0 };
    pthread_mutex_lock(&g_lock);
    int i = zone_find(n);
    if (i >= 0) zone_json(&b, &g_zone[i]);
    pthread_mutex_unlock(&g_lock);
    if (i < 0) return NULL;
    return hand_out(&b);
}

/* ---------- wire format ---------- */

static const char *type_name(int t, char *buf)
{
    switch (t) {
    case 1: return "A";
    case 2: return "NS";
    case 5: return "CNAME";
    case 6: return "SOA";
    case 12: return "PTR";
    case 15: return "MX";
    case 16: return "TXT";
    case 28: return "AAAA";
    case 33: return "SRV";
    case 41: return "OPT";
    case 64: return "SVCB";
    case 65: return "HTTPS";
    case 255: return "ANY";
    }
    sprintf(buf, "TYPE%d", t);
    return buf;
}

/* Reads a possibly compressed name at *off; returns 0 and advances *off past it. */
static int read_name(const uint8_t *m, int len, int *off, char *out, int outn)
{
    int o = *off, jumped = 0, hops = 0, w = 0;
    for (;;) {
        if (o >= len) return -1;
        uint8_t l = m[o];
        if ((l & 0xc0) == 0xc0) {
            if (o + 1 >= len || ++hops > 32) return -1;
            if (!jumped) *off = o + 2;
            jumped = 1;
            o = ((l & 0x3f) << 8) | m[o + 1];
            continue;
        }
        if (l & 0xc0) return -1;
        o++;
        if (l == 0) break;
        if (o + l > len || w + l + 2 > outn) return -1;
        if (w) out[w++] = '.';
        for (int i = 0; i < l; i++) out[w++] = (char)tolower(m[o + i]);
        o += l;
    }
    out[w] = 0;
    if (!jumped) *off = o;
    return 0;
}

static int put_name(uint8_t *m, int pos, int cap, const char *name)
{
    const char *s = name;
    while (*s) {
        const char *dot = strchr(s, '.');
        int l = dot ? (int)(dot - s) : (int)strlen(s);
        if (l == 0 || l > 63 || pos + l + 2 > cap) return -1;
        m[pos++] = (uint8_t)l;
        memcpy(m + pos, s, (size_t)l);
        pos += l;
        s += l;
        if (*s == '.') s++;
    }
    if (pos + 1 > cap) return -1;
    m[pos++] = 0;
    return pos;
}

/* ---------- server ---------- */

#define LOG_MAX 1000
#define PENDING_MAX 256

typedef struct { time_t t; char client[64]; char name[256]; char type[16]; char result[16]; } log_rec;
typedef struct { int used; uint16_t id, orig_id; saddr client; char name[256]; char type[16]; struct timeval t; } pending_rec;

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t s_ctl = PTHREAD_MUTEX_INITIALIZER;
static pthread_t s_thread;
static volatile int s_running;
static int s_fd = -1, s_up_fd = -1;
static saddr s_listen, s_upstream;
static int s_has_upstream;
static time_t s_started;
static long long st_total, st_local, st_fwd, st_nx, st_refused, st_fail;
static log_rec s_log[LOG_MAX];
static int s_log_head, s_log_n;
static pending_rec s_pending[PENDING_MAX];

static void log_query(const saddr *client, const char *name, const char *type, const char *result)
{
    pthread_mutex_lock(&s_lock);
    log_rec *r = &s_log[(s_log_head + s_log_n) % LOG_MAX];
    if (s_log_n < LOG_MAX) s_log_n++;
    else s_log_head = (s_log_head + 1) % LOG_MAX;
    r->t = time(NULL);
    addr_str(client, r->client, sizeof r->client);
    snprintf(r->name, sizeof r->name, "%s", name);
    snprintf(r->type, sizeof r->type, "%s", type);
    snprintf(r->result, sizeof r->result, "%s", result);
    pthread_mutex_unlock(&s_lock);
}

static void count(long long *c)
{
    pthread_mutex_lock(&s_lock);
    (*c)++;
    pthread_mutex_unlock(&s_lock);
}

static void reply(const uint8_t *q, int qend, uint8_t rcode, int aa, const saddr *to)
{
    uint8_t r[512];
    if (qend > (int)sizeof r) qend = 12;
    memcpy(r, q, (size_t)qend);
    r[2] = (uint8_t)(0x80 | (q[2] & 0x79) | (aa ? 0x04 : 0));
    r[3] = (uint8_t)(0x80 | rcode);
    memset(r + 6, 0, 6);
    if (qend == 12) r[4] = r[5] = 0;
    sendto(s_fd, r, (size_t)qend, 0, &to->sa, sa_len(to));
}

static void forward(const uint8_t *q, int len, const saddr *client, const char *name, const char *type)
{
    pthread_mutex_lock(&s_lock);
    int slot = -1;
    for (int i = 0; i < PENDING_MAX; i++)
        if (!s_pending[i].used) { slot = i; break; }
    pending_rec *p = slot >= 0 ? &s_pending[slot] : NULL;
    if (p) {
        p->used = 1;
        p->orig_id = (uint16_t)(q[0] << 8 | q[1]);
        p->id = (uint16_t)((rand() & 0xff00) | slot);
        p->client = *client;
        snprintf(p->name, sizeof p->name, "%s", name);
        snprintf(p->type, sizeof p->type, "%s", type);
        gettimeofday(&p->t, NULL);
    }
    pthread_mutex_unlock(&s_lock);
    if (!p) { count(&st_fail); log_query(client, name, type, "servfail"); return; }
    uint8_t out[4096];
    memcpy(out, q, (size_t)len);
    out[0] = (uint8_t)(p->id >> 8);
    out[1] = (uint8_t)p->id;
    if (sendto(s_up_fd, out, (size_t)len, 0, &s_upstream.sa, sa_len(&s_upstream)) < 0) {
        p->used = 0;
        count(&st_fail);
        log_query(client, name, type, "servfail");
    }
}

static void upstream_answer(void)
{
    uint8_t m[4096];
    saddr from;
    socklen_t fl = sizeof from;
    ssize_t n = recvfrom(s_up_fd, m, sizeof m, 0, &from.sa, &fl);
    if (n < 12 || !same_host(&from, &s_upstream)) return;
    uint16_t id = (uint16_t)(m[0] << 8 | m[1]);
    pending_rec *p = &s_pending[id & 0xff];
    if (!p->used || p->id != id) return;
    m[0] = (uint8_t)(p->orig_id >> 8);
    m[1] = (uint8_t)p->orig_id;
    sendto(s_fd, m, (size_t)n, 0, &p->client.sa, sa_len(&p->client));
    int rcode = m[3] & 0x0f;
    count(&st_fwd);
    if (rcode == 3) count(&st_nx);
    log_query(&p->client, p->name, p->type, rcode == 3 ? "nxdomain" : rcode == 0 ? "forwarded" : "servfail");
    p->used = 0;
}

static void expire_pending(void)
{
    struct timeval now;
    gettimeofday(&now, NULL);
    for (int i = 0; i < PENDING_MAX; i++) {
        pending_rec *p = &s_pending[i];
        if (!p->used) continue;
        long ms = (now.tv_sec - p->t.tv_sec) * 1000 + (now.tv_usec - p->t.tv_usec) / 1000;
        if (ms < 3000) continue;
        uint8_t r[12] = { (uint8_t)(p->orig_id >> 8), (uint8_t)p->orig_id, 0x81, 0x82 };
        sendto(s_fd, r, sizeof r, 0, &p->client.sa, sa_len(&p->client));
        count(&st_fail);
        log_query(&p->client, p->name, p->type, "servfail");
        p->used = 0;
    }
}

static void handle_query(const uint8_t *q, int len, const saddr *client)
{
    if (len < 12 || (q[2] & 0x80)) return;
    count(&st_total);
    int opcode = (q[2] >> 3) & 0x0f, qd = q[4] << 8 | q[5];
    char name[256], tb[16];
    int off = 12;
    if (opcode != 0 || qd != 1 || read_name(q, len, &off, name, sizeof name) != 0 || off + 4 > len) {
        reply(q, 12, opcode != 0 ? 4 : 1, 0, client);
        log_query(client, "", "", opcode != 0 ? "notimp" : "formerr");
        count(&st_fail);
        return;
    }
    int qtype = q[off] << 8 | q[off + 1], qclass = q[off + 2] << 8 | q[off + 3];
    int qend = off + 4;
    const char *type = type_name(qtype, tb);

    pthread_mutex_lock(&g_lock);
    int zi = zone_find(name);
    zone_rec z;
    if (zi >= 0) z = g_zone[zi];
    int under_domain = 0;
    if (g_domain[0]) {
        size_t nl = strlen(name), dl = strlen(g_domain);
        under_domain = !strcmp(name, g_domain) || (nl > dl && name[nl - dl - 1] == '.' && !strcmp(name + nl - dl, g_domain));
    }
    int ttl = g_ttl;
    pthread_mutex_unlock(&g_lock);

    if (zi >= 0 && (qclass == 1 || qclass == 255)) {
        const char *ip = z.internal_ip[0] && is_internal_client(client) ? z.internal_ip : z.ip;
        uint8_t a[16];
        int is4 = inet_pton(AF_INET, ip, a) == 1;
        if (!is4) inet_pton(AF_INET6, ip, a);
        uint8_t r[512];
        memcpy(r, q, (size_t)qend);
        r[2] = (uint8_t)(0x84 | (q[2] & 0x01));
        r[3] = 0x80;
        memset(r + 6, 0, 6);
        int pos = qend, an = 0;
        if ((is4 && (qtype == 1 || qtype == 255)) || (!is4 && (qtype == 28 || qtype == 255))) {
            int rl = is4 ? 4 : 16;
            uint8_t rr[12] = { 0xc0, 0x0c, 0, (uint8_t)(is4 ? 1 : 28), 0, 1,
                               (uint8_t)(ttl >> 24), (uint8_t)(ttl >> 16), (uint8_t)(ttl >> 8), (uint8_t)ttl, 0, (uint8_t)rl };
            memcpy(r + pos, rr, 12);
            memcpy(r + pos + 12, a, (size_t)rl);
            pos += 12 + rl;
            an = 1;
        }
        r[7] = (uint8_t)an;
        sendto(s_fd, r, (size_t)pos, 0, &client->sa, sa_len(client));
        count(&st_local);
        log_query(client, name, type, "local");
    } else if (under_domain) {
        reply(q, qend, 3, 1, client);
        count(&st_nx);
        log_query(client, name, type, "nxdomain");
    } else if (s_has_upstream) {
        forward(q, len, client, name, type);
    } else {
        reply(q, qend, 5, 0, client);
        count(&st_refused);
        log_query(client, name, type, "refused");
    }
}

static void *server_main(void *arg)
{
    (void)arg;
    uint8_t m[4096];
    while (s_running) {
        struct pollfd pf[2] = { { s_fd, POLLIN, 0 }, { s_up_fd, POLLIN, 0 } };
        int n = poll(pf, s_up_fd >= 0 ? 2 : 1, 200);
        if (n > 0 && (pf[0].revents & POLLIN)) {
            saddr from;
            socklen_t fl = sizeof from;
            ssize_t len = recvfrom(s_fd, m, sizeof m, 0, &from.sa, &fl);
            if (len > 0) handle_query(m, (int)len, &from);
        }
        if (n > 0 && s_up_fd >= 0 && (pf[1].revents & POLLIN)) upstream_answer();
        if (s_up_fd >= 0) expire_pending();
    }
    return NULL;
}

/* IXREVIK_DNS_UPSTREAM ("ip", "ip:port" or "[ip6]:port"), else the first nameserver in resolv.conf. */
static int find_upstream(saddr *out)
{
    char buf[128] = "";
    const char *env = getenv("IXREVIK_DNS_UPSTREAM");
    if (env && *env) snprintf(buf, sizeof buf, "%s", env);
    else {
        FILE *f = fopen("/etc/resolv.conf", "r");
        char line[256];
        while (f && fgets(line, sizeof line, f))
            if (sscanf(line, "nameserver %127s", buf) == 1) break;
        if (f) fclose(f);
    }
    if (!buf[0]) return -1;
    int port = 53;
    char *colon = strrchr(buf, ':');
    if (buf[0] == '[') {
        char *end = strchr(buf, ']');
        if (end && end[1] == ':') { port = atoi(end + 2); end[1] = 0; }
    } else if (colon && strchr(buf, ':') == colon) {
        port = atoi(colon + 1);
        *colon = 0;
    }
    if (port <= 0 || port > 65535 || parse_ip(buf, port, out) != 0) return -1;
    return 0;
}

EXPORT int dns_server_start(const char *listenAddr, int port)
{
    if (port <= 0 || port > 65535) return -1;
    saddr a;
    if (parse_ip(listenAddr && *listenAddr ? listenAddr : "0.0.0.0", port, &a) != 0) return -1;
    pthread_mutex_lock(&s_ctl);
    if (s_running) { pthread_mutex_unlock(&s_ctl); return -3; }
    int fd = socket(a.sa.sa_family, SOCK_DGRAM | SOCK_CLOEXEC, 0);
    if (fd < 0) { pthread_mutex_unlock(&s_ctl); return -5; }
    if (a.sa.sa_family == AF_INET6) { int off = 0; setsockopt(fd, IPPROTO_IPV6, IPV6_V6ONLY, &off, sizeof off); }
    if (bind(fd, &a.sa, sa_len(&a)) != 0) {
        int e = errno;
        close(fd);
        pthread_mutex_unlock(&s_ctl);
        return e == EADDRINUSE ? -2 : e == EACCES ? -4 : -5;
    }
    s_fd = fd;
    s_listen = a;
    s_has_upstream = 0;
    s_up_fd = -1;
    saddr up;
    if (find_upstream(&up) == 0 && is_local(&up)) {
        uint16_t upp = up.sa.sa_family == AF_INET ? up.in.sin_port : up.in6.sin6_port;
        int any = (a.sa.sa_family == AF_INET && a.in.sin_addr.s_addr == INADDR_ANY) ||
                  (a.sa.sa_family == AF_INET6 && IN6_IS_ADDR_UNSPECIFIED(&a.in6.sin6_addr));
        int self = upp == htons((uint16_t)port) && (any || same_host(&up, &a));
        if (!self) {
            s_up_fd = socket(up.sa.sa_family, SOCK_DGRAM | SOCK_CLOEXEC, 0);
            if (s_up_fd >= 0) { s_upstream = up; s_has_upstream = 1; }
        }
    }
    memset(s_pending, 0, sizeof s_pending);
    pthread_mutex_lock(&s_lock);
    st_total = st_local = st_fwd = st_nx = st_refused = st_fail = 0;
    s_log_head = s_log_n = 0;
    s_started = time(NULL);
    pthread_mutex_unlock(&s_lock);
    srand((unsigned)time(NULL) ^ (unsigned)getpid());
    s_running = 1;
    if (pthread_create(&s_thread, NULL, server_main, NULL) != 0) {
        s_running = 0;
        close(s_fd);
        if (s_up_fd >= 0) close(s_up_fd);
        s_fd = s_up_fd = -1;
        pthread_mutex_unlock(&s_ctl);
        return -5;
    }
    pthread_mutex_unlock(&s_ctl);
    return 0;
}

static void dns_server_stop_locked(void)
{
    if (!s_running) return;
    s_running = 0;
    pthread_join(s_thread, NULL);
    close(s_fd);
    if (s_up_fd >= 0) close(s_up_fd);
    s_fd = s_up_fd = -1;
}

EXPORT void dns_server_stop(void)
{
    pthread_mutex_lock(&s_ctl);
    dns_server_stop_locked();
    pthread_mutex_unlock(&s_ctl);
}

EXPORT int dns_server_status(void) { return s_running ? 1 : 0; }

EXPORT void dns_shutdown(void)
{
    dns_server_stop();
    pthread_mutex_lock(&g_lock);
    free(g_zone);
    g_zone = NULL;
    g_zone_n = g_zone_cap = 0;
    g_zone_path[0] = 0;
    pthread_mutex_unlock(&g_lock);
}

EXPORT const char *dns_server_stats(void)
{
    sbuf b = { 0 };
    char la[64], ua[64] = "";
    int zones = dns_zone_count();
    pthread_mutex_lock(&s_lock);
    int running = s_running;
    addr_str(&s_listen, la, sizeof la);
    if (s_has_upstream) addr_str(&s_upstream, ua, sizeof ua);
    sb_printf(&b, "{\"running\":%s,\"queries_total\":%lld,\"queries_local\":%lld,\"queries_forwarded\":%lld,"
                  "\"nxdomain\":%lld,\"refused\":%lld,\"errors\":%lld,\"uptime_seconds\":%lld,\"zones\":%d,\"listen\":",
              running ? "true" : "false", st_total, st_local, st_fwd, st_nx, st_refused, st_fail,
              running ? (long long)(time(NULL) - s_started) : 0LL, zones);
    sb_json(&b, running ? la : "");
    sb_printf(&b, ",\"port\":%d,\"upstream\":", running ? ntohs(s_listen.sa.sa_family == AF_INET6 ? s_listen.in6.sin6_port : s_listen.in.sin_port) : 0);
    sb_json(&b, ua);
    pthread_mutex_unlock(&s_lock);
    sb_puts(&b, "}");
    return hand_out(&b);
}

EXPORT const char *dns_server_query_log(int limit)
{
    sbuf b = { 0 };
    sb_puts(&b, "[");
    pthread_mutex_lock(&s_lock);
    int n = limit > 0 && limit < s_log_n ? limit : s_log_n;
    for (int i = s_log_n - n; i < s_log_n; i++) {
        const log_rec *r = &s_log[(s_log_head + i) % LOG_MAX];
        char t[32];
        iso_time(r->t, t, sizeof t);
        if (i > s_log_n - n) sb_puts(&b, ",");
        sb_puts(&b, "{\"time\":");
        sb_json(&b, t);
        sb_puts(&b, ",\"client\":");
        sb_json(&b, r->client);
        sb_puts(&b, ",\"name\":");
        sb_json(&b, r->name);
        sb_puts(&b, ",\"type\":");
        sb_json(&b, r->type);
        sb_puts(&b, ",\"result\":");
        sb_json(&b, r->result);
        sb_puts(&b, "}");
    }
    pthread_mutex_unlock(&s_lock);
    sb_puts(&b, "]");
    return hand_out(&b);
}

/* ---------- client ---------- */

static const char *rcode_name(int rc)
{
    static const char *names[] = { "NOERROR", "FORMERR", "SERVFAIL", "NXDOMAIN", "NOTIMP", "REFUSED" };
    return rc >= 0 && rc <= 5 ? names[rc] : "ERROR";
}

/* One query; returns the response length, or -1 on no answer. */
static int query_once(const saddr *srv, const char *name, int qtype, uint8_t *resp, int cap)
{
    uint8_t q[512];
    uint16_t id = (uint16_t)(rand() ^ (int)time(NULL));
    memset(q, 0, 12);
    q[0] = (uint8_t)(id >> 8);
    q[1] = (uint8_t)id;
    q[2] = 0x01;
    q[5] = 1;
    int pos = put_name(q, 12, (int)sizeof q - 4, name);
    if (pos < 0) return -1;
    q[pos++] = 0;
    q[pos++] = (uint8_t)qtype;
    q[pos++] = 0;
    q[pos++] = 1;
    int fd = socket(srv->sa.sa_family, SOCK_DGRAM | SOCK_CLOEXEC, 0);
    if (fd < 0) return -1;
    int got = -1;
    if (connect(fd, &srv->sa, sa_len(srv)) == 0 && send(fd, q, (size_t)pos, 0) == pos) {
        struct timeval start, now;
        gettimeofday(&start, NULL);
        for (;;) {
            gettimeofday(&now, NULL);
            long left = 2000 - ((now.tv_sec - start.tv_sec) * 1000 + (now.tv_usec - start.tv_usec) / 1000);
            struct pollfd pf = { fd, POLLIN, 0 };
            if (left <= 0 || poll(&pf, 1, (int)left) <= 0) break;
            ssize_t n = recv(fd, resp, (size_t)cap, 0);
            if (n >= 12 && resp[0] == q[0] && resp[1] == q[1] && (resp[2] & 0x80)) { got = (int)n; break; }
            if (n < 0 && errno == ECONNREFUSED) break;
        }
    }
    close(fd);
    return got;
}

static int add_answers(sbuf *b, const uint8_t *m, int len, int first)
{
    int qd = m[4] << 8 | m[5], an = m[6] << 8 | m[7], off = 12;
    char nm[256], tb[16];
    for (int i = 0; i < qd; i++) {
        if (read_name(m, len, &off, nm, sizeof nm) != 0) return first;
        off += 4;
    }
    for (int i = 0; i < an && off + 10 <= len; i++) {
        if (read_name(m, len, &off, nm, sizeof nm) != 0 || off + 10 > len) break;
        int type = m[off] << 8 | m[off + 1];
        unsigned ttl = (unsigned)m[off + 4] << 24 | (unsigned)m[off + 5] << 16 | (unsigned)m[off + 6] << 8 | m[off + 7];
        int rdl = m[off + 8] << 8 | m[off + 9];
        off += 10;
        if (off + rdl > len) break;
        char val[300] = "";
        int vo = off;
        if (type == 1 && rdl == 4) inet_ntop(AF_INET, m + off, val, sizeof val);
        else if (type == 28 && rdl == 16) inet_ntop(AF_INET6, m + off, val, sizeof val);
        else if (type == 5 || type == 2 || type == 12) read_name(m, len, &vo, val, sizeof val);
        else if (type == 15 && rdl > 2) { vo += 2; read_name(m, len, &vo, val, sizeof val); }
        else if (type == 16 && rdl > 0) { int l = m[off] < rdl - 1 ? m[off] : rdl - 1; memcpy(val, m + off + 1, (size_t)l); val[l] = 0; }
        off += rdl;
        if (!first) sb_puts(b, ",");
        first = 0;
        sb_puts(b, "{\"name\":");
        sb_json(b, nm);
        sb_puts(b, ",\"type\":");
        sb_json(b, type_name(type, tb));
        sb_printf(b, ",\"ttl\":%u,\"value\":", ttl);
        sb_json(b, val);
        sb_puts(b, "}");
    }
    return first;
}

EXPORT const char *dns_resolve(const char *fqdn, const char *server, int port)
{
    char name[256];
    norm_name(fqdn, name, sizeof name);
    saddr srv;
    if (!name[0] || port <= 0 || port > 65535) return NULL;
    if (parse_ip(server && *server ? server : "127.0.0.1", port, &srv) != 0) return NULL;
    sbuf b = { 0 };
    if (!is_local(&srv)) {
        sb_puts(&b, "{\"status\":\"REFUSED\",\"error\":\"only DNS servers on this machine are queried\",\"answers\":[]}");
        return hand_out(&b);
    }
    uint8_t r4[4096], r6[4096];
    int n4 = query_once(&srv, name, 1, r4, sizeof r4);
    if (n4 < 0) return NULL;
    int rc = r4[3] & 0x0f;
    int n6 = rc == 0 ? query_once(&srv, name, 28, r6, sizeof r6) : -1;
    sb_puts(&b, "{\"status\":");
    sb_json(&b, rcode_name(rc));
    sb_puts(&b, ",\"name\":");
    sb_json(&b, name);
    sb_puts(&b, ",\"server\":");
    sb_json(&b, server && *server ? server : "127.0.0.1");
    sb_printf(&b, ",\"port\":%d,\"answers\":[", port);
    int first = add_answers(&b, r4, n4, 1);
    if (n6 >= 12 && (r6[3] & 0x0f) == 0) add_answers(&b, r6, n6, first);
    sb_puts(&b, "]}");
    return hand_out(&b);
}
