/*
 * Stand-in for the native library ixrevik-mail-reader.dll, which can't be had.
 * It reads a maildir tree (<maildir>/<account>/{new,cur}/<file>) with plain
 * libc: each account is a folder, and each message file is parsed as an
 * RFC 5322 / MIME message (RFC 2047 encoded words, base64 and
 * quoted-printable, charsets converted to UTF-8 with iconv) into JSON, newest
 * delivery first. It lists, reads, searches and picks out unread messages;
 * it never changes the maildir.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <iconv.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <locale.h>
#include <wctype.h>

#define SX_JSON_SHORT_ESCAPES
#include "../common/sxcommon.h"

#define EXPORT __attribute__((visibility("default")))
#define MAX_FILE (32 * 1024 * 1024)

/* ---------- decoding ---------- */

/* Converts to UTF-8 from a charset; the text is kept as it is when the charset is unknown. */
static void to_utf8(sbuf *out, const char *s, size_t n, const char *charset)
{
    if (!charset || !*charset || !strcasecmp(charset, "utf-8") || !strcasecmp(charset, "utf8") ||
        !strcasecmp(charset, "us-ascii") || !strcasecmp(charset, "ascii")) {
        sb_put(out, s, n);
        return;
    }
    iconv_t cd = iconv_open("UTF-8//TRANSLIT", charset);
    if (cd == (iconv_t)-1) { sb_put(out, s, n); return; }
    char *in = (char *)s;
    size_t left = n;
    while (left > 0) {
        char buf[4096], *o = buf;
        size_t room = sizeof buf;
        size_t r = iconv(cd, &in, &left, &o, &room);
        sb_put(out, buf, (size_t)(o - buf));
        if (r == (size_t)-1 && o == buf) {
            if (left == 0) break;
            sb_put(out, "?", 1);
            in++;
            left--;
        }
    }
    iconv_close(cd);
}

static int hexv(int c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

static void decode_b64(sbuf *out, const char *s, size_t n)
{
    unsigned v = 0;
    int bits = 0;
    for (size_t i = 0; i < n; i++) {
        int c = (unsigned char)s[i], d;
        if (c >= 'A' && c <= 'Z') d = c - 'A';
        else if (c >= 'a' && c <= 'z') d = c - 'a' + 26;
        else if (c >= '0' && c <= '9') d = c - '0' + 52;
        else if (c == '+' || c == '-') d = 62;
        else if (c == '/' || c == '_') d = 63;
        else if (c == '=') break;
        else continue;
        v = (v << 6) | (unsigned)d;
        bits += 6;
        if (bits >= 8) {
            bits -= 8;
            char ch = (char)((v >> bits) & 0xff);
            sb_put(out, &ch, 1);
        }
    }
}

/* Quoted-printable; in_header also turns '_' into a space (RFC 2047 "Q"). */
static void decode_qp(sbuf *out, const char *s, size_t n, int in_header)
{
    for (size_t i = 0; i < n; i++) {
        char c = s[i];
        if (c == '=' && i + 1 < n && (s[i + 1] == '\n' || s[i + 1] == '\r')) {
            i++;
            if (s[i] == '\r' && i + 1 < n && s[i + 1] == '\n') i++;
            continue;
        }
        if (c == '=' && i + 2 < n && hexv(s[i + 1]) >= 0 && hexv(s[i + 2]) >= 0) {
            char ch = (char)(hexv(s[i + 1]) * 16 + hexv(s[i + 2]));
            sb_put(out, &ch, 1);
            i += 2;
            continue;
        }
        if (in_header && c == '_') c = ' ';
        sb_put(out, &c, 1);
    }
}

/* Header text with RFC 2047 encoded words decoded, as a malloc'd UTF-8 string. */
static char *decode_words(const char *s)
{
    sbuf out = { 0 };
    sb_puts(&out, "");
    const char *p = s;
    int last_word = 0;
    while (*p) {
        if (p[0] == '=' && p[1] == '?') {
            const char *cs = p + 2, *q1 = strchr(cs, '?');
            const char *enc = q1 ? q1 + 1 : NULL;
            const char *q2 = enc && enc[0] && enc[1] == '?' ? enc + 1 : NULL;
            const char *end = q2 ? strstr(q2 + 1, "?=") : NULL;
            if (end) {
                char charset[64];
                size_t cl = (size_t)(q1 - cs);
                if (cl >= sizeof charset) cl = sizeof charset - 1;
                memcpy(charset, cs, cl);
                charset[cl] = 0;
                char *star = strchr(charset, '*');
                if (star) *star = 0;
                sbuf raw = { 0 };
                if (*enc == 'B' || *enc == 'b') decode_b64(&raw, q2 + 1, (size_t)(end - q2 - 1));
                else decode_qp(&raw, q2 + 1, (size_t)(end - q2 - 1), 1);
                if (raw.p) to_utf8(&out, raw.p, raw.n, charset);
                free(raw.p);
                p = end + 2;
                last_word = 1;
                continue;
            }
        }
        if (last_word && (*p == ' ' || *p == '\t')) {
            const char *q = p;
            while (*q == ' ' || *q == '\t') q++;
            if (q[0] == '=' && q[1] == '?') { p = q; continue; }
        }
        last_word = 0;
        sb_put(&out, p, 1);
        p++;
    }
    return sb_take(&out);
}

/* ---------- headers ---------- */

/* Unfolded raw value of a header in a header block [h, h+n), or NULL; malloc'd. */
static char *header_get(const char *h, size_t n, const char *name)
{
    size_t nl = strlen(name);
    const char *end = h + n, *line = h;
    while (line < end) {
        const char *eol = memchr(line, '\n', (size_t)(end - line));
        if (!eol) eol = end;
        if ((size_t)(eol - line) > nl && !strncasecmp(line, name, nl) && line[nl] == ':') {
            sbuf v = { 0 };
            const char *s = line + nl + 1;
            for (;;) {
                while (s < eol && (*s == ' ' || *s == '\t')) s++;
                const char *e = eol;
                while (e > s && (e[-1] == '\r' || e[-1] == ' ' || e[-1] == '\t')) e--;
                if (v.n && e > s) sb_put(&v, " ", 1);
                sb_put(&v, s, (size_t)(e - s));
                if (eol >= end || eol + 1 >= end || (eol[1] != ' ' && eol[1] != '\t')) break;
                s = eol + 1;
                eol = memchr(s, '\n', (size_t)(end - s));
                if (!eol) eol = end;
            }
            return sb_take(&v);
        }
        line = eol + 1;
    }
    return NULL;
}

/* Parameter of a structured header value (e.g. charset, boundary, filename), or "". */
static void header_param(const char *v, const char *name, char *out, size_t n)
{
    out[0] = 0;
    if (!v) return;
    size_t nl = strlen(name);
    for (const char *p = strchr(v, ';'); p; p = strchr(p + 1, ';')) {
        const char *k = p + 1;
        while (*k == ' ' || *k == '\t') k++;
        if (strncasecmp(k, name, nl)) continue;
        const char *a = k + nl;
        int ext = 0;
        if (*a == '*') { ext = 1; a++; }
        while (*a == ' ') a++;
        if (*a != '=') continue;
        a++;
        while (*a == ' ') a++;
        size_t w = 0;
        if (*a == '"') {
            for (a++; *a && *a != '"' && w + 1 < n; a++) {
                if (*a == '\\' && a[1]) a++;
                out[w++] = *a;
            }
        } else {
            for (; *a && *a != ';' && *a != ' ' && w + 1 < n; a++) out[w++] = *a;
        }
        out[w] = 0;
        if (ext) {
            /* RFC 2231: charset'lang'percent-encoded */
            char *q = strchr(out, '\''), *q2 = q ? strchr(q + 1, '\'') : NULL;
            char charset[64] = "";
            const char *src = out;
            if (q && q2) {
                size_t cl = (size_t)(q - out) < sizeof charset ? (size_t)(q - out) : sizeof charset - 1;
                memcpy(charset, out, cl);
                charset[cl] = 0;
                src = q2 + 1;
            }
            sbuf raw = { 0 }, conv = { 0 };
            for (const char *s = src; *s; s++) {
                if (*s == '%' && hexv(s[1]) >= 0 && hexv(s[2]) >= 0) {
                    char ch = (char)(hexv(s[1]) * 16 + hexv(s[2]));
                    sb_put(&raw, &ch, 1);
                    s += 2;
                } else sb_put(&raw, s, 1);
            }
            if (raw.p) to_utf8(&conv, raw.p, raw.n, charset);
            snprintf(out, n, "%s", conv.p ? conv.p : "");
            free(raw.p);
            free(conv.p);
        }
        return;
    }
}

/* RFC 5322 date to a UTC time; -1 when it can't be read. */
static time_t parse_date(const char *s)
{
    static const char *mon[] = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };
    if (!s) return -1;
    const char *c = strchr(s, ',');
    if (c) s = c + 1;
    while (*s == ' ') s++;
    int day, year, hh, mm, ss = 0;
    char mname[8], zone[16] = "";
    int used = 0;
    if (sscanf(s, "%d %3s %d %d:%d%n", &day, mname, &year, &hh, &mm, &used) != 5) return -1;
    s += used;
    if (*s == ':') { if (sscanf(s, ":%d%n", &ss, &used) != 1) return -1; s += used; }
    sscanf(s, " %15s", zone);
    int m = -1;
    for (int i = 0; i < 12; i++) if (!strncasecmp(mname, mon[i], 3)) m = i;
    if (m < 0) return -1;
    if (year < 50) year += 2000;
    else if (year < 1000) year += 1900;
    struct tm tm = { 0 };
    tm.tm_year = year - 1900;
    tm.tm_mon = m;
    tm.tm_mday = day;
    tm.tm_hour = hh;
    tm.tm_min = mm;
    tm.tm_sec = ss;
    time_t t = timegm(&tm);
    long off = 0;
    if ((zone[0] == '+' || zone[0] == '-') && isdigit((unsigned char)zone[1])) {
        long z = atol(zone + 1);
        off = (z / 100) * 3600 + (z % 100) * 60;
        if (zone[0] == '-') off = -off;
    } else {
        static const struct { const char *n; int h; } zs[] = { { "EST", -5 }, { "EDT", -4 }, { "CST", -6 }, { "CDT", -5 },
                                                               { "MST", -7 }, { "MDT", -6 }, { "PST", -8 }, { "PDT", -7 } };
        for (size_t i = 0; i < sizeof zs / sizeof zs[0]; i++) if (!strcasecmp(zone, zs[i].n)) off = zs[i].h * 3600L;
    }
    return t - off;
}

/* ---------- messages ---------- */

typedef struct {
    char *subject, *from, *to, *cc, *msgid;
    time_t date;
    sbuf text, html;
    int attachments;
    sbuf att_json;
} message;

static void free_message(message *m)
{
    free(m->subject); free(m->from); free(m->to); free(m->cc); free(m->msgid);
    free(m->text.p); free(m->html.p); free(m->att_json.p);
}

static size_t header_end(const char *d, size_t n, size_t *body)
{
    for (size_t i = 0; i < n; i++) {
        if (d[i] != '\n') continue;
        if (i + 1 < n && d[i + 1] == '\n') { *body = i + 2; return i + 1; }
        if (i + 2 < n && d[i + 1] == '\r' && d[i + 2] == '\n') { *body = i + 3; return i + 1; }
    }
    if (n > 0 && d[0] == '\n') { *body = 1; return 0; }
    *body = n;
    return n;
}

static void walk_part(message *m, const char *d, size_t n, int depth, int want_body)
{
    size_t bo;
    size_t hl = header_end(d, n, &bo);
    char *ct = header_get(d, hl, "Content-Type");
    char *cte = header_get(d, hl, "Content-Transfer-Encoding");
    char *cd = header_get(d, hl, "Content-Disposition");
    char type[128] = "text/plain", charset[64], boundary[256], fname[512];
    if (ct) {
        size_t l = strcspn(ct, "; \t");
        if (l >= sizeof type) l = sizeof type - 1;
        memcpy(type, ct, l);
        type[l] = 0;
        for (char *t = type; *t; t++) *t = (char)tolower((unsigned char)*t);
    }
    header_param(ct, "charset", charset, sizeof charset);
    header_param(ct, "boundary", boundary, sizeof boundary);
    header_param(cd, "filename", fname, sizeof fname);
    if (!fname[0]) header_param(ct, "name", fname, sizeof fname);
    int attachment = (cd && !strncasecmp(cd, "attachment", 10)) || fname[0];

    if (!strncmp(type, "multipart/", 10) && boundary[0] && depth < 10) {
        size_t bl = strlen(boundary);
        const char *p = d + bo, *end = d + n, *part = NULL;
        while (p < end) {
            const char *eol = memchr(p, '\n', (size_t)(end - p));
            if (!eol) eol = end;
            if (eol - p >= (long)(bl + 2) && p[0] == '-' && p[1] == '-' && !strncmp(p + 2, boundary, bl)) {
                if (part) {
                    const char *pe = p;
                    if (pe > part && pe[-1] == '\n') pe--;
                    if (pe > part && pe[-1] == '\r') pe--;
                    walk_part(m, part, (size_t)(pe - part), depth + 1, want_body);
                }
                if (p + bl + 4 <= end && p[bl + 2] == '-' && p[bl + 3] == '-') { part = NULL; break; }
                part = eol + 1;
            }
            p = eol + 1;
        }
    } else if (!attachment && (!strcmp(type, "text/plain") || !strcmp(type, "text/html"))) {
        sbuf *dst = type[5] == 'p' ? &m->text : &m->html;
        if (want_body && dst->n == 0) {
            sbuf raw = { 0 }, conv = { 0 };
            const char *s = d + bo;
            size_t sl = n - bo;
            if (cte && !strncasecmp(cte, "base64", 6)) decode_b64(&raw, s, sl);
            else if (cte && !strncasecmp(cte, "quoted-printable", 16)) decode_qp(&raw, s, sl, 0);
            else sb_put(&raw, s, sl);
            to_utf8(&conv, raw.p ? raw.p : "", raw.n, charset);
            for (size_t i = 0; i < conv.n; i++)
                if (conv.p[i] != '\r' || i + 1 >= conv.n || conv.p[i + 1] != '\n') sb_put(dst, conv.p + i, 1);
            if (!dst->p) sb_puts(dst, "");
            free(raw.p);
            free(conv.p);
        }
    } else if (depth > 0 || attachment) {
        m->attachments++;
        if (want_body) {
            size_t size = n - bo;
            if (cte && !strncasecmp(cte, "base64", 6)) {
                size_t chars = 0;
                for (size_t i = bo; i < n; i++) if (isalnum((unsigned char)d[i]) || d[i] == '+' || d[i] == '/') chars++;
                size = chars * 3 / 4;
            }
            sb_puts(&m->att_json, m->att_json.n ? "," : "");
            sb_puts(&m->att_json, "{\"filename\":");
            sb_json(&m->att_json, fname);
            sb_puts(&m->att_json, ",\"content_type\":");
            sb_json(&m->att_json, type);
            sb_printf(&m->att_json, ",\"size\":%zu}", size);
        }
    }
    free(ct);
    free(cte);
    free(cd);
}

static char *hdr(const char *d, size_t hl, const char *name)
{
    char *raw = header_get(d, hl, name);
    if (!raw) return strdup("");
    char *v = decode_words(raw);
    free(raw);
    return v;
}

static int parse_file(const char *path, message *m, int want_body, time_t mtime)
{
    memset(m, 0, sizeof *m);
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    sbuf d = { 0 };
    char buf[65536];
    size_t r;
    while ((r = fread(buf, 1, sizeof buf, f)) > 0 && d.n < MAX_FILE) sb_put(&d, buf, r);
    fclose(f);
    if (!d.p) sb_puts(&d, "");
    size_t bo, hl = header_end(d.p, d.n, &bo);
    m->subject = hdr(d.p, hl, "Subject");
    m->from = hdr(d.p, hl, "From");
    m->to = hdr(d.p, hl, "To");
    m->cc = hdr(d.p, hl, "Cc");
    m->msgid = hdr(d.p, hl, "Message-ID");
    char *date = header_get(d.p, hl, "Date");
    m->date = parse_date(date);
    if (m->date == (time_t)-1) m->date = mtime;
    free(date);
    walk_part(m, d.p, d.n, 0, want_body);
    free(d.p);
    return 0;
}

/* ---------- maildir ---------- */

typedef struct { char file[512]; char sub[4]; time_t mtime; long long size; int unread; char account[256]; } entry;

static int safe_name(const char *s)
{
    return s && *s && strcmp(s, ".") && strcmp(s, "..") && !strchr(s, '/') && !strchr(s, '\\');
}

static int cmp_entry(const void *a, const void *b)
{
    const entry *x = a, *y = b;
    if (x->mtime != y->mtime) return x->mtime < y->mtime ? 1 : -1;
    return strcmp(y->file, x->file);
}

static void add_account(const char *maildir, const char *acct, entry **v, int *n, int *cap)
{
    for (int k = 0; k < 2; k++) {
        const char *sub = k ? "cur" : "new";
        char dir[4600];
        snprintf(dir, sizeof dir, "%s/%s/%s", maildir, acct, sub);
        DIR *dd = opendir(dir);
        struct dirent *e;
        while (dd && (e = readdir(dd))) {
            char path[5200];
            struct stat st;
            if (e->d_name[0] == '.') continue;
            snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
            if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) continue;
            if (*n == *cap) {
                *cap = *cap ? *cap * 2 : 64;
                entry *ne = realloc(*v, (size_t)*cap * sizeof **v);
                if (!ne) break;
                *v = ne;
            }
            entry *x = &(*v)[(*n)++];
            snprintf(x->file, sizeof x->file, "%s", e->d_name);
            snprintf(x->sub, sizeof x->sub, "%s", sub);
            snprintf(x->account, sizeof x->account, "%s", acct);
            x->mtime = st.st_mtime;
            x->size = (long long)st.st_size;
            const char *flags = strstr(e->d_name, ":2,");
            x->unread = k == 0 || !flags || !strchr(flags + 3, 'S');
        }
        if (dd) closedir(dd);
    }
}

/* Messages of one account (or of every account when account is NULL or empty), newest first. */
static int list_entries(const char *maildir, const char *account, entry **out)
{
    int n = 0, cap = 0;
    *out = NULL;
    if (!maildir || !*maildir) return 0;
    if (account && *account) {
        if (safe_name(account)) add_account(maildir, account, out, &n, &cap);
    } else {
        DIR *d = opendir(maildir);
        struct dirent *e;
        while (d && (e = readdir(d)))
            if (e->d_name[0] != '.') add_account(maildir, e->d_name, out, &n, &cap);
        if (d) closedir(d);
    }
    if (n > 1) qsort(*out, (size_t)n, sizeof **out, cmp_entry);
    return n;
}

/* Appends a message object, preceded by a comma unless *first; returns -1 if the file can't be read. */
static int message_json(sbuf *b, int *first, const char *maildir, const entry *e, int id, int with_body, const message *pre)
{
    char path[5200], date[40];
    message m;
    snprintf(path, sizeof path, "%s/%s/%s/%s", maildir, e->account, e->sub, e->file);
    if (pre) m = *pre;
    else if (parse_file(path, &m, with_body, e->mtime) != 0) return -1;
    iso_time(m.date, date, sizeof date);
    if (!*first) sb_puts(b, ",");
    *first = 0;
    sb_printf(b, "{\"id\":%d,\"account\":", id);
    sb_json(b, e->account);
    sb_puts(b, ",\"file\":");
    sb_json(b, e->file);
    sb_puts(b, ",\"folder\":");
    sb_json(b, e->sub);
    sb_puts(b, ",\"subject\":");
    sb_json(b, m.subject);
    sb_puts(b, ",\"from\":");
    sb_json(b, m.from);
    sb_puts(b, ",\"to\":");
    sb_json(b, m.to);
    sb_puts(b, ",\"cc\":");
    sb_json(b, m.cc);
    sb_puts(b, ",\"message_id\":");
    sb_json(b, m.msgid);
    sb_puts(b, ",\"date\":");
    sb_json(b, date);
    sb_printf(b, ",\"size\":%lld,\"unread\":%s,\"has_attachments\":%s", e->size, e->unread ? "true" : "false",
              m.attachments ? "true" : "false");
    if (with_body) {
        sb_puts(b, ",\"body\":");
        sb_json(b, m.text.n ? m.text.p : m.html.p ? m.html.p : "");
        sb_puts(b, ",\"body_text\":");
        sb_json(b, m.text.p ? m.text.p : "");
        sb_puts(b, ",\"body_html\":");
        sb_json(b, m.html.p ? m.html.p : "");
        sb_puts(b, ",\"attachments\":[");
        if (m.att_json.p) sb_puts(b, m.att_json.p);
        sb_puts(b, "]");
    }
    sb_puts(b, "}");
    if (!pre) free_message(&m);
    return 0;
}

EXPORT const char *mail_reader_accounts(const char *maildir)
{
    sbuf b = { 0 };
    sb_puts(&b, "[");
    struct dirent **names = NULL;
    int k = maildir ? scandir(maildir, &names, NULL, alphasort) : -1;
    int first = 1;
    for (int i = 0; i < k; i++) {
        const char *a = names[i]->d_name;
        char p1[4600], p2[4600];
        struct stat st;
        snprintf(p1, sizeof p1, "%s/%s/new", maildir, a);
        snprintf(p2, sizeof p2, "%s/%s/cur", maildir, a);
        if (a[0] != '.' && ((stat(p1, &st) == 0 && S_ISDIR(st.st_mode)) || (stat(p2, &st) == 0 && S_ISDIR(st.st_mode)))) {
            entry *e;
            int n = list_entries(maildir, a, &e), unread = 0;
            for (int j = 0; j < n; j++) unread += e[j].unread;
            free(e);
            if (!first) sb_puts(&b, ",");
            first = 0;
            sb_puts(&b, "{\"account\":");
            sb_json(&b, a);
            sb_printf(&b, ",\"total\":%d,\"unread\":%d}", n, unread);
        }
        free(names[i]);
    }
    free(names);
    sb_puts(&b, "]");
    return hand_out(&b);
}

EXPORT const char *mail_reader_list(const char *maildir, const char *account, int count)
{
    entry *e;
    int n = list_entries(maildir, account, &e);
    sbuf b = { 0 };
    sb_puts(&b, "[");
    int first = 1;
    for (int i = 0; i < n && (count <= 0 || i < count); i++) message_json(&b, &first, maildir, &e[i], i + 1, 0, NULL);
    sb_puts(&b, "]");
    free(e);
    return hand_out(&b);
}

static const char *one(const char *maildir, const char *account, int pick, const char *filename)
{
    entry *e;
    int n = list_entries(maildir, account, &e);
    sbuf b = { 0 };
    int found = -1;
    for (int i = 0; i < n && found < 0; i++)
        if (filename ? !strcmp(e[i].file, filename) : i + 1 == pick) found = i;
    if (filename && found < 0 && n > 0) {
        /* the file may have moved from new to cur and gained flags */
        size_t l = strcspn(filename, ":");
        for (int i = 0; i < n && found < 0; i++)
            if (!strncmp(e[i].file, filename, l) && (e[i].file[l] == ':' || !e[i].file[l])) found = i;
    }
    int first = 1;
    if (found < 0 || message_json(&b, &first, maildir, &e[found], found + 1, 1, NULL) != 0)
        sb_puts(&b, "{\"error\":\"message not found\"}");
    free(e);
    return hand_out(&b);
}

EXPORT const char *mail_reader_read(const char *maildir, const char *account, int index)
{
    return one(maildir, account, index, NULL);
}

EXPORT const char *mail_reader_read_file(const char *maildir, const char *account, const char *filename)
{
    if (!safe_name(filename)) {
        sbuf b = { 0 };
        sb_puts(&b, "{\"error\":\"bad file name\"}");
        return hand_out(&b);
    }
    return one(maildir, account, 0, filename);
}

/* Lower-cased copy of UTF-8 text (malloc'd), for case-insensitive search. */
static char *fold(const char *s)
{
    static locale_t loc;
    if (!loc) loc = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
    size_t n = strlen(s);
    char *out = malloc(n * 2 + 1), *w = out;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        unsigned cp = *p;
        int len = cp < 0x80 ? 1 : (cp & 0xe0) == 0xc0 ? 2 : (cp & 0xf0) == 0xe0 ? 3 : (cp & 0xf8) == 0xf0 ? 4 : 1;
        if (len > 1) {
            cp &= 0xff >> (len + 1);
            for (int i = 1; i < len; i++) {
                if ((p[i] & 0xc0) != 0x80) { len = 1; cp = *p; break; }
                cp = cp << 6 | (p[i] & 0x3f);
            }
        }
        p += len;
        if (loc) cp = (unsigned)towlower_l((wint_t)cp, loc);
        else if (cp < 0x80) cp = (unsigned)tolower((int)cp);
        if (cp < 0x80) *w++ = (char)cp;
        else if (cp < 0x800) { *w++ = (char)(0xc0 | cp >> 6); *w++ = (char)(0x80 | (cp & 0x3f)); }
        else if (cp < 0x10000) { *w++ = (char)(0xe0 | cp >> 12); *w++ = (char)(0x80 | ((cp >> 6) & 0x3f)); *w++ = (char)(0x80 | (cp & 0x3f)); }
        else { *w++ = (char)(0xf0 | cp >> 18); *w++ = (char)(0x80 | ((cp >> 12) & 0x3f)); *w++ = (char)(0x80 | ((cp >> 6) & 0x3f)); *w++ = (char)(0x80 | (cp & 0x3f)); }
    }
    *w = 0;
    return out;
}

static int contains(const char *hay, const char *folded_needle)
{
    if (!hay) return 0;
    char *h = fold(hay);
    int hit = strstr(h, folded_needle) != NULL;
    free(h);
    return hit;
}

EXPORT const char *mail_reader_search(const char *maildir, const char *account, const char *query, int inBody, int count)
{
    entry *e;
    int n = list_entries(maildir, account, &e), hits = 0, first = 1;
    sbuf b = { 0 };
    char *q = fold(query ? query : "");
    sb_puts(&b, "[");
    for (int i = 0; i < n && (count <= 0 || hits < count); i++) {
        char path[5200];
        message m;
        snprintf(path, sizeof path, "%s/%s/%s/%s", maildir, e[i].account, e[i].sub, e[i].file);
        if (parse_file(path, &m, inBody, e[i].mtime) != 0) continue;
        int hit = !*q || contains(m.subject, q) || contains(m.from, q) || contains(m.to, q) || contains(m.cc, q) ||
                  (inBody && (contains(m.text.p, q) || contains(m.html.p, q)));
        if (hit && message_json(&b, &first, maildir, &e[i], i + 1, 0, &m) == 0) hits++;
        free_message(&m);
    }
    sb_puts(&b, "]");
    free(q);
    free(e);
    return hand_out(&b);
}

EXPORT const char *mail_reader_unread(const char *maildir, const char *account, int count)
{
    entry *e;
    int n = list_entries(maildir, account, &e), hits = 0, first = 1;
    sbuf b = { 0 };
    sb_puts(&b, "[");
    for (int i = 0; i < n && (count <= 0 || hits < count); i++)
        if (e[i].unread && message_json(&b, &first, maildir, &e[i], i + 1, 0, NULL) == 0) hits++;
    sb_puts(&b, "]");
    free(e);
    return hand_out(&b);
}

EXPORT void mail_reader_cleanup(void)
{
    free(tls_out);
    tls_out = NULL;
}
