/*
 * Stand-in for the native library ixrevik-exif.dll, which can't be had.
 * It reads and strips photo metadata in plain C: JPEG APP1 EXIF (TIFF IFDs in
 * either byte order, with the GPS and Exif sub-IFDs), XMP, IPTC and comments,
 * and PNG eXIf / tEXt / iTXt / zTXt chunks.
 *
 * exif_strip modes: 0 = remove all metadata, 1 = remove GPS only,
 * 2 = remove GPS and camera/device info.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>

#include "../common/sxcommon.h"

enum { FMT_NONE = 0, FMT_JPEG = 1, FMT_PNG = 2 };

enum {
    ERR_OPEN = -1,        /* input missing or unreadable */
    ERR_UNSUPPORTED = -2, /* not a JPEG or PNG */
    ERR_WRITE = -3,       /* output could not be written */
    ERR_MODE = -4,        /* unknown mode */
    ERR_CORRUPT = -5      /* broken file structure */
};

/* ---------- small helpers ---------- */

typedef struct { unsigned char *p; size_t n; } buf_t;

static int read_file(const char *path, buf_t *b)
{
    b->p = NULL; b->n = 0;
    if (!path) return ERR_OPEN;
    FILE *f = fopen(path, "rb");
    if (!f) return ERR_OPEN;
    size_t cap = 1 << 16, n = 0;
    unsigned char *p = malloc(cap);
    if (!p) { fclose(f); return ERR_OPEN; }
    for (;;) {
        if (n == cap) {
            unsigned char *q = realloc(p, cap * 2);
            if (!q) { free(p); fclose(f); return ERR_OPEN; }
            p = q; cap *= 2;
        }
        size_t r = fread(p + n, 1, cap - n, f);
        if (r == 0) break;
        n += r;
    }
    int bad = ferror(f);
    fclose(f);
    if (bad) { free(p); return ERR_OPEN; }
    b->p = p; b->n = n;
    return 0;
}

static int file_format(const unsigned char *p, size_t n)
{
    static const unsigned char png_sig[8] = { 0x89, 'P', 'N', 'G', 0x0D, 0x0A, 0x1A, 0x0A };
    if (n >= 4 && p[0] == 0xFF && p[1] == 0xD8 && p[2] == 0xFF) return FMT_JPEG;
    if (n >= 8 && memcmp(p, png_sig, 8) == 0) return FMT_PNG;
    return FMT_NONE;
}

/* growable output buffer */

/* ---------- TIFF / EXIF ---------- */

typedef struct {
    unsigned char *t;  /* start of TIFF header */
    size_t n;          /* bytes available from t */
    int be;            /* 1 = Motorola (big endian) */
} tiff_t;

static unsigned rd16(const tiff_t *x, size_t o)
{
    if (o + 2 > x->n) return 0;
    const unsigned char *p = x->t + o;
    return x->be ? (unsigned)(p[0] << 8 | p[1]) : (unsigned)(p[1] << 8 | p[0]);
}

static uint32_t rd32(const tiff_t *x, size_t o)
{
    if (o + 4 > x->n) return 0;
    const unsigned char *p = x->t + o;
    return x->be ? ((uint32_t)p[0] << 24 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 8 | p[3])
                 : ((uint32_t)p[3] << 24 | (uint32_t)p[2] << 16 | (uint32_t)p[1] << 8 | p[0]);
}

static void wr16(tiff_t *x, size_t o, unsigned v)
{
    if (o + 2 > x->n) return;
    unsigned char *p = x->t + o;
    if (x->be) { p[0] = (unsigned char)(v >> 8); p[1] = (unsigned char)v; }
    else { p[1] = (unsigned char)(v >> 8); p[0] = (unsigned char)v; }
}

static int tiff_open(tiff_t *x, unsigned char *p, size_t n)
{
    x->t = p; x->n = n;
    if (n < 8) return -1;
    if (p[0] == 'I' && p[1] == 'I') x->be = 0;
    else if (p[0] == 'M' && p[1] == 'M') x->be = 1;
    else return -1;
    if (rd16(x, 2) != 42) return -1;
    return 0;
}

static size_t type_size(unsigned type)
{
    switch (type) {
    case 1: case 2: case 6: case 7: return 1;
    case 3: case 8: return 2;
    case 4: case 9: case 11: return 4;
    case 5: case 10: case 12: return 8;
    default: return 0;
    }
}

/* IFD entry count, or -1 when the IFD at off is out of bounds */
static int ifd_count(const tiff_t *x, uint32_t off)
{
    if (off < 8 || (size_t)off + 2 > x->n) return -1;
    unsigned c = rd16(x, off);
    if ((size_t)off + 2 + (size_t)c * 12 + 4 > x->n) {
        /* tolerate a missing next-IFD pointer, but not missing entries */
        if ((size_t)off + 2 + (size_t)c * 12 > x->n) return -1;
    }
    return (int)c;
}

/* offset of the value bytes of entry e (inline or out of line); 0 if invalid */
static size_t entry_value(const tiff_t *x, size_t e, size_t *len)
{
    unsigned type = rd16(x, e + 2);
    uint32_t cnt = rd32(x, e + 4);
    size_t ts = type_size(type);
    if (!ts || cnt > 0x10000000u) return 0;
    size_t total = ts * cnt;
    *len = total;
    if (total <= 4) return e + 8;
    uint32_t off = rd32(x, e + 8);
    if ((size_t)off + total > x->n || off < 8) return 0;
    return off;
}

static size_t ifd_find(const tiff_t *x, uint32_t ifd, unsigned tag)
{
    int c = ifd_count(x, ifd);
    for (int i = 0; i < c; i++) {
        size_t e = ifd + 2 + (size_t)i * 12;
        if (rd16(x, e) == tag) return e;
    }
    return 0;
}

static uint32_t entry_u32(const tiff_t *x, size_t e)
{
    unsigned type = rd16(x, e + 2);
    if (type == 3) return rd16(x, e + 8);
    return rd32(x, e + 8);
}

static double entry_rational(const tiff_t *x, size_t e, unsigned idx)
{
    size_t len;
    size_t v = entry_value(x, e, &len);
    unsigned type = rd16(x, e + 2);
    if (!v || (type != 5 && type != 10) || (size_t)(idx + 1) * 8 > len) return 0.0;
    uint32_t a = rd32(x, v + (size_t)idx * 8), b = rd32(x, v + (size_t)idx * 8 + 4);
    if (b == 0) return 0.0;
    if (type == 10) return (double)(int32_t)a / (double)(int32_t)b;
    return (double)a / (double)b;
}

/* ---------- JSON building ---------- */

static void json_str(jbuf *o, const unsigned char *s, size_t n)
{
    jb_put(o, "\"", 1);
    size_t i = 0;
    while (i < n) {
        unsigned c = s[i];
        if (c == '"' || c == '\\') { char e[2] = { '\\', (char)c }; jb_put(o, e, 2); i++; }
        else if (c < 0x20) { jb_printf(o, "\\u%04x", c); i++; }
        else if (c < 0x80) { jb_put(o, &s[i], 1); i++; }
        else {
            size_t k = (c >= 0xF0 && c < 0xF5) ? 4 : (c >= 0xE0) ? 3 : (c >= 0xC2 && c < 0xE0) ? 2 : 0;
            int ok = k && i + k <= n && c < 0xF5;
            for (size_t j = 1; ok && j < k; j++) if ((s[i + j] & 0xC0) != 0x80) ok = 0;
            if (ok) { jb_put(o, &s[i], k); i += k; }
            else { jb_put(o, "?", 1); i++; }
        }
    }
    jb_put(o, "\"", 1);
}

typedef struct {
    jbuf o;
    int nfields;
    int has_gps;
    int exif_tags;
    int text_chunks;
    char datetime[64];
    const char *keys[40];
} meta_t;

static void meta_key(meta_t *m, const char *k)
{
    if (m->nfields < (int)(sizeof m->keys / sizeof m->keys[0])) m->keys[m->nfields] = k;
    if (m->nfields++) jb_put(&m->o, ",", 1);
    json_str(&m->o, (const unsigned char *)k, strlen(k));
    jb_put(&m->o, ":", 1);
}

static int meta_has(const meta_t *m, const char *k)
{
    int n = m->nfields < (int)(sizeof m->keys / sizeof m->keys[0]) ? m->nfields : (int)(sizeof m->keys / sizeof m->keys[0]);
    for (int i = 0; i < n; i++) if (!strcmp(m->keys[i], k)) return 1;
    return 0;
}

static void meta_text(meta_t *m, const char *key, const unsigned char *s, size_t n)
{
    while (n && (s[n - 1] == 0 || s[n - 1] == ' ')) n--;
    size_t z = 0;
    while (z < n && s[z]) z++;
    n = z;
    while (n && s[0] == ' ') { s++; n--; }
    if (!n || meta_has(m, key)) return;
    meta_key(m, key);
    json_str(&m->o, s, n);
}

static void meta_ascii_tag(meta_t *m, const tiff_t *x, uint32_t ifd, unsigned tag, const char *key)
{
    size_t e = ifd_find(x, ifd, tag), len;
    if (!e) return;
    size_t v = entry_value(x, e, &len);
    if (!v || !len) return;
    unsigned type = rd16(x, e + 2);
    if (type != 2 && type != 7 && type != 1) return;
    meta_text(m, key, x->t + v, len);
}

static void meta_gps(meta_t *m, const tiff_t *x, uint32_t gps)
{
    if (ifd_count(x, gps) < 0) return;
    size_t lat = ifd_find(x, gps, 2), latref = ifd_find(x, gps, 1);
    size_t lon = ifd_find(x, gps, 4), lonref = ifd_find(x, gps, 3);
    size_t alt = ifd_find(x, gps, 6), altref = ifd_find(x, gps, 5);
    size_t ds = ifd_find(x, gps, 29);
    if (!lat && !lon && !alt && !ds) return;
    m->has_gps = (lat || lon) ? 1 : m->has_gps;
    meta_key(m, "gps");
    jb_put(&m->o, "{", 1);
    int k = 0;
    if (lat) {
        double v = entry_rational(x, lat, 0) + entry_rational(x, lat, 1) / 60.0 + entry_rational(x, lat, 2) / 3600.0;
        if (latref && (x->t[latref + 8] == 'S' || x->t[latref + 8] == 's')) v = -v;
        jb_printf(&m->o, "%s\"latitude\":%.7f", k++ ? "," : "", v);
    }
    if (lon) {
        double v = entry_rational(x, lon, 0) + entry_rational(x, lon, 1) / 60.0 + entry_rational(x, lon, 2) / 3600.0;
        if (lonref && (x->t[lonref + 8] == 'W' || x->t[lonref + 8] == 'w')) v = -v;
        jb_printf(&m->o, "%s\"longitude\":%.7f", k++ ? "," : "", v);
    }
    if (alt) {
        double v = entry_rational(x, alt, 0);
        if (altref && x->t[altref + 8] == 1) v = -v;
        jb_printf(&m->o, "%s\"altitude\":%.2f", k++ ? "," : "", v);
    }
    if (ds) {
        size_t len, v = entry_value(x, ds, &len);
        if (v && len) {
            size_t z = 0;
            while (z < len && x->t[v + z]) z++;
            jb_printf(&m->o, "%s\"date\":", k++ ? "," : "");
            json_str(&m->o, x->t + v, z);
        }
    }
    jb_put(&m->o, "}", 1);
}

/* Collects the fields of one EXIF (TIFF) block into m. */
static void meta_exif(meta_t *m, unsigned char *p, size_t n)
{
    tiff_t x;
    if (tiff_open(&x, p, n) < 0) return;
    uint32_t ifd0 = rd32(&x, 4);
    int c0 = ifd_count(&x, ifd0);
    if (c0 < 0) return;
    m->exif_tags += c0;

    meta_ascii_tag(m, &x, ifd0, 0x010F, "make");
    meta_ascii_tag(m, &x, ifd0, 0x0110, "model");
    meta_ascii_tag(m, &x, ifd0, 0x0131, "software");
    meta_ascii_tag(m, &x, ifd0, 0x013B, "artist");
    meta_ascii_tag(m, &x, ifd0, 0x8298, "copyright");
    meta_ascii_tag(m, &x, ifd0, 0x010E, "description");
    meta_ascii_tag(m, &x, ifd0, 0x013C, "host_computer");

    size_t e = ifd_find(&x, ifd0, 0x0112);
    if (e && !meta_has(m, "orientation")) { meta_key(m, "orientation"); jb_printf(&m->o, "%u", (unsigned)entry_u32(&x, e)); }

    e = ifd_find(&x, ifd0, 0x8769);
    uint32_t exif = e ? entry_u32(&x, e) : 0;
    int ce = exif ? ifd_count(&x, exif) : -1;
    if (ce > 0) {
        m->exif_tags += ce;
        /* DateTimeOriginal is when the photo was taken; fall back to DateTime */
        meta_ascii_tag(m, &x, exif, 0x9003, "datetime");
        meta_ascii_tag(m, &x, exif, 0xA434, "lens_model");
        meta_ascii_tag(m, &x, exif, 0xA433, "lens_make");
        meta_ascii_tag(m, &x, exif, 0xA431, "serial_number");
        meta_ascii_tag(m, &x, exif, 0xA430, "owner");
        size_t f = ifd_find(&x, exif, 0x829D);
        if (f && !meta_has(m, "fnumber")) { meta_key(m, "fnumber"); jb_printf(&m->o, "%.1f", entry_rational(&x, f, 0)); }
        f = ifd_find(&x, exif, 0x829A);
        if (f && !meta_has(m, "exposure_time")) { meta_key(m, "exposure_time"); jb_printf(&m->o, "%.6g", entry_rational(&x, f, 0)); }
        f = ifd_find(&x, exif, 0x8827);
        if (f && !meta_has(m, "iso")) { meta_key(m, "iso"); jb_printf(&m->o, "%u", (unsigned)entry_u32(&x, f)); }
        f = ifd_find(&x, exif, 0x920A);
        if (f && !meta_has(m, "focal_length")) { meta_key(m, "focal_length"); jb_printf(&m->o, "%.1f", entry_rational(&x, f, 0)); }
    }
    meta_ascii_tag(m, &x, ifd0, 0x0132, "datetime");

    e = ifd_find(&x, ifd0, 0x8825);
    if (e && !meta_has(m, "gps")) meta_gps(m, &x, entry_u32(&x, e));
}

/* ---------- EXIF scrubbing (in place, same size) ---------- */

static const unsigned CAMERA_TAGS_IFD0[] = { 0x010F, 0x0110, 0x0131, 0x013C };
static const unsigned CAMERA_TAGS_EXIF[] = { 0x927C, 0xA430, 0xA431, 0xA432, 0xA433, 0xA434, 0xA435 };

static void zero_ifd(tiff_t *x, uint32_t ifd);

/* Removes the entries of ifd whose tag is in tags[]: their value bytes are
 * zeroed, the remaining entries are moved up, and the freed tail is zeroed. */
static void ifd_remove(tiff_t *x, uint32_t ifd, const unsigned *tags, size_t ntags)
{
    int c = ifd_count(x, ifd);
    if (c <= 0) return;
    size_t base = ifd + 2;
    int has_next = base + (size_t)c * 12 + 4 <= x->n;
    uint32_t next = has_next ? rd32(x, base + (size_t)c * 12) : 0;
    int w = 0;
    for (int i = 0; i < c; i++) {
        size_t e = base + (size_t)i * 12;
        unsigned tag = rd16(x, e);
        int drop = 0;
        for (size_t k = 0; k < ntags; k++) if (tags[k] == tag) drop = 1;
        if (drop) {
            if (tag == 0x8825) zero_ifd(x, entry_u32(x, e));
            size_t len, v = entry_value(x, e, &len);
            if (v && v != e + 8) memset(x->t + v, 0, len);
            continue;
        }
        if (w != i) memmove(x->t + base + (size_t)w * 12, x->t + e, 12);
        w++;
    }
    if (w == c) return;
    wr16(x, ifd, (unsigned)w);
    size_t end = base + (size_t)c * 12 + (has_next ? 4 : 0);
    size_t pos = base + (size_t)w * 12;
    memset(x->t + pos, 0, end - pos);
    if (has_next) {
        unsigned char *p = x->t + pos;
        if (x->be) { p[0] = (unsigned char)(next >> 24); p[1] = (unsigned char)(next >> 16); p[2] = (unsigned char)(next >> 8); p[3] = (unsigned char)next; }
        else { p[3] = (unsigned char)(next >> 24); p[2] = (unsigned char)(next >> 16); p[1] = (unsigned char)(next >> 8); p[0] = (unsigned char)next; }
    }
}

/* Wipes a whole (GPS) IFD: its out-of-line values and the IFD itself. */
static void zero_ifd(tiff_t *x, uint32_t ifd)
{
    int c = ifd_count(x, ifd);
    if (c < 0) return;
    for (int i = 0; i < c; i++) {
        size_t e = ifd + 2 + (size_t)i * 12, len;
        size_t v = entry_value(x, e, &len);
        if (v && v != e + 8) memset(x->t + v, 0, len);
    }
    size_t end = ifd + 2 + (size_t)c * 12 + 4;
    if (end > x->n) end = x->n;
    memset(x->t + ifd, 0, end - ifd);
}

static void scrub_exif(unsigned char *p, size_t n, int mode)
{
    tiff_t x;
    if (tiff_open(&x, p, n) < 0) return;
    uint32_t ifd0 = rd32(&x, 4);
    if (ifd_count(&x, ifd0) < 0) return;
    uint32_t ifd1 = 0;
    {
        int c = ifd_count(&x, ifd0);
        ifd1 = rd32(&x, ifd0 + 2 + (size_t)c * 12);
    }
    size_t e = ifd_find(&x, ifd0, 0x8769);
    uint32_t exif = e ? entry_u32(&x, e) : 0;

    static const unsigned gps_tag[] = { 0x8825 };
    ifd_remove(&x, ifd0, gps_tag, 1);
    if (ifd1 && ifd_count(&x, ifd1) >= 0) ifd_remove(&x, ifd1, gps_tag, 1);
    if (mode == 2) {
        if (exif && ifd_count(&x, exif) >= 0)
            ifd_remove(&x, exif, CAMERA_TAGS_EXIF, sizeof CAMERA_TAGS_EXIF / sizeof CAMERA_TAGS_EXIF[0]);
        ifd_remove(&x, ifd0, CAMERA_TAGS_IFD0, sizeof CAMERA_TAGS_IFD0 / sizeof CAMERA_TAGS_IFD0[0]);
        if (ifd1 && ifd_count(&x, ifd1) >= 0)
            ifd_remove(&x, ifd1, CAMERA_TAGS_IFD0, sizeof CAMERA_TAGS_IFD0 / sizeof CAMERA_TAGS_IFD0[0]);
    }
}

static int mem_has(const unsigned char *p, size_t n, const char *s)
{
    size_t k = strlen(s);
    for (size_t i = 0; i + k <= n; i++) if (memcmp(p + i, s, k) == 0) return 1;
    return 0;
}

/* XMP packets that repeat what a mode removes are dropped whole. */
static int xmp_must_go(const unsigned char *p, size_t n, int mode)
{
    if (mode == 0) return 1;
    if (mem_has(p, n, "GPSLatitude") || mem_has(p, n, "GPSLongitude") || mem_has(p, n, "GPSAltitude")) return 1;
    if (mode == 2 && (mem_has(p, n, "tiff:Make") || mem_has(p, n, "tiff:Model") || mem_has(p, n, "SerialNumber")
                      || mem_has(p, n, "LensModel") || mem_has(p, n, "xmp:CreatorTool")))
        return 1;
    return 0;
}

/* ---------- JPEG ---------- */

static const char EXIF_ID[6] = { 'E', 'x', 'i', 'f', 0, 0 };
static const char XMP_ID[] = "http://ns.adobe.com/xap/1.0/";
static const char XMP_EXT_ID[] = "http://ns.adobe.com/xmp/extension/";

typedef void (*seg_fn)(void *ctx, unsigned marker, unsigned char *seg, size_t seglen, unsigned char *data, size_t dlen);

/* Walks the JPEG segments up to EOI. Returns offset just past EOI (or end of
 * data), or 0 when the structure is broken. fn sees every marker segment;
 * entropy-coded data between segments is reported with marker 0. */
static size_t jpeg_walk(unsigned char *p, size_t n, seg_fn fn, void *ctx)
{
    if (n < 4 || p[0] != 0xFF || p[1] != 0xD8) return 0;
    fn(ctx, 0xD8, p, 2, NULL, 0);
    size_t i = 2;
    while (i < n) {
        if (p[i] != 0xFF) return 0;
        while (i < n && p[i] == 0xFF && i + 1 < n && p[i + 1] == 0xFF) i++; /* fill bytes */
        if (i + 1 >= n) return 0;
        unsigned mk = p[i + 1];
        if (mk == 0xD9) { fn(ctx, mk, p + i, 2, NULL, 0); return i + 2; }
        if (mk == 0x01 || (mk >= 0xD0 && mk <= 0xD7)) { fn(ctx, mk, p + i, 2, NULL, 0); i += 2; continue; }
        if (i + 4 > n) return 0;
        size_t len = (size_t)p[i + 2] << 8 | p[i + 3];
        if (len < 2 || i + 2 + len > n) return 0;
        fn(ctx, mk, p + i, len + 2, p + i + 4, len - 2);
        i += 2 + len;
        if (mk == 0xDA) {
            size_t s = i;
            while (i + 1 < n) {
                if (p[i] == 0xFF && p[i + 1] != 0x00 && p[i + 1] != 0xFF && !(p[i + 1] >= 0xD0 && p[i + 1] <= 0xD7)) break;
                i++;
            }
            if (i + 1 >= n) i = n;
            fn(ctx, 0, p + s, i - s, NULL, 0);
            if (i >= n) return n;
        }
    }
    return n;
}

typedef struct { meta_t *m; } jread_ctx;

static void jpeg_read_seg(void *vc, unsigned mk, unsigned char *seg, size_t seglen, unsigned char *d, size_t dl)
{
    (void)seg; (void)seglen;
    meta_t *m = ((jread_ctx *)vc)->m;
    if (mk == 0xE1 && dl >= 6 && memcmp(d, EXIF_ID, 6) == 0) {
        meta_exif(m, d + 6, dl - 6);
    } else if (mk == 0xE1 && dl >= sizeof XMP_ID && memcmp(d, XMP_ID, sizeof XMP_ID) == 0) {
        if (!meta_has(m, "xmp")) { meta_key(m, "xmp"); jb_put(&m->o, "true", 4); }
    } else if (mk == 0xED) {
        if (!meta_has(m, "iptc")) { meta_key(m, "iptc"); jb_put(&m->o, "true", 4); }
    } else if (mk == 0xFE) {
        meta_text(m, "comment", d, dl);
    }
}

/* ---------- PNG ---------- */

static uint32_t be32(const unsigned char *p)
{
    return (uint32_t)p[0] << 24 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 8 | p[3];
}

static uint32_t crc32_png(const unsigned char *p, size_t n)
{
    uint32_t c = 0xFFFFFFFFu;
    for (size_t i = 0; i < n; i++) {
        c ^= p[i];
        for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1u)));
    }
    return c ^ 0xFFFFFFFFu;
}

typedef int (*chunk_fn)(void *ctx, unsigned char *chunk, uint32_t len, const char *type);

/* Calls fn for every chunk; returns 0 when the chunk list is sound. */
static int png_walk(unsigned char *p, size_t n, chunk_fn fn, void *ctx)
{
    size_t i = 8;
    while (i + 12 <= n) {
        uint32_t len = be32(p + i);
        if (len > n - i - 12) return ERR_CORRUPT;
        char type[5];
        memcpy(type, p + i + 4, 4);
        type[4] = 0;
        if (fn(ctx, p + i, len, type) < 0) return ERR_CORRUPT;
        i += 12 + (size_t)len;
        if (strcmp(type, "IEND") == 0) return 0;
    }
    return ERR_CORRUPT;
}

static int is_text_chunk(const char *t)
{
    return !strcmp(t, "tEXt") || !strcmp(t, "iTXt") || !strcmp(t, "zTXt");
}

static int png_read_chunk(void *vc, unsigned char *c, uint32_t len, const char *type)
{
    meta_t *m = vc;
    unsigned char *d = c + 8;
    if (!strcmp(type, "eXIf")) {
        if (len >= 6 && memcmp(d, EXIF_ID, 6) == 0) meta_exif(m, d + 6, len - 6);
        else meta_exif(m, d, len);
    } else if (is_text_chunk(type)) {
        size_t k = 0;
        while (k < len && d[k]) k++;
        char key[80];
        size_t kl = k < sizeof key - 1 ? k : sizeof key - 1;
        memcpy(key, d, kl);
        key[kl] = 0;
        if (!strcmp(type, "tEXt") && k < len) {
            const unsigned char *v = d + k + 1;
            size_t vl = len - k - 1;
            if (!strcmp(key, "Software")) meta_text(m, "software", v, vl);
            else if (!strcmp(key, "Make")) meta_text(m, "make", v, vl);
            else if (!strcmp(key, "Model")) meta_text(m, "model", v, vl);
            else if (!strcmp(key, "Author")) meta_text(m, "artist", v, vl);
            else if (!strcmp(key, "Copyright")) meta_text(m, "copyright", v, vl);
            else if (!strcmp(key, "Description") || !strcmp(key, "Title")) meta_text(m, "description", v, vl);
            else if (!strcmp(key, "Comment")) meta_text(m, "comment", v, vl);
            else if (!strcmp(key, "Creation Time")) snprintf(m->datetime, sizeof m->datetime, "%.*s", (int)(vl < 63 ? vl : 63), (const char *)v);
        }
        if (!strcmp(key, "XML:com.adobe.xmp") && !meta_has(m, "xmp")) { meta_key(m, "xmp"); jb_put(&m->o, "true", 4); }
        m->text_chunks++;
    }
    return 0;
}

/* ---------- exports ---------- */

static __thread char *tls_json;

static const char *keep_json(char *s)
{
    free(tls_json);
    tls_json = s;
    return s;
}

static const char *error_json(const char *msg)
{
    jbuf o = { 0 };
    jb_put(&o, "{\"error\":", 9);
    json_str(&o, (const unsigned char *)msg, strlen(msg));
    jb_put(&o, "}", 1);
    return o.oom ? "{\"error\":\"out of memory\"}" : keep_json((char *)o.p);
}

const char *exif_version(void)
{
    return "ixrevik-exif 1.0 (stand-in: JPEG EXIF/XMP/IPTC, PNG eXIf/text)";
}

int exif_supported(const char *path)
{
    if (!path) return 0;
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    unsigned char h[8];
    size_t n = fread(h, 1, sizeof h, f);
    fclose(f);
    return file_format(h, n) != FMT_NONE ? 1 : 0;
}

/* Reads the metadata of path into m; returns 0 or an error code. */
static int collect(const char *path, meta_t *m)
{
    buf_t b;
    memset(m, 0, sizeof *m);
    if (read_file(path, &b) < 0) return ERR_OPEN;
    int fmt = file_format(b.p, b.n), rc = 0;
    jb_put(&m->o, "{", 1);
    if (fmt == FMT_JPEG) {
        jread_ctx c = { m };
        if (!jpeg_walk(b.p, b.n, jpeg_read_seg, &c)) rc = ERR_CORRUPT;
    } else if (fmt == FMT_PNG) {
        rc = png_walk(b.p, b.n, png_read_chunk, m);
    } else {
        rc = ERR_UNSUPPORTED;
    }
    if (m->datetime[0]) meta_text(m, "datetime", (const unsigned char *)m->datetime, strlen(m->datetime));
    if (m->exif_tags) { meta_key(m, "exif_tags"); jb_printf(&m->o, "%d", m->exif_tags); }
    if (m->text_chunks) { meta_key(m, "text_chunks"); jb_printf(&m->o, "%d", m->text_chunks); }
    jb_put(&m->o, "}", 1);
    free(b.p);
    if (m->o.oom) rc = ERR_OPEN;
    return rc;
}

const char *exif_read(const char *path)
{
    meta_t m;
    int rc = collect(path, &m);
    if (rc == ERR_OPEN) { free(m.o.p); return error_json("cannot open file"); }
    if (rc == ERR_UNSUPPORTED) { free(m.o.p); return error_json("unsupported format"); }
    if (rc == ERR_CORRUPT && m.nfields == 0) { free(m.o.p); return error_json("corrupt file"); }
    return keep_json((char *)m.o.p);
}

int exif_has_gps(const char *path)
{
    meta_t m;
    int rc = collect(path, &m);
    free(m.o.p);
    if (rc == ERR_OPEN || rc == ERR_UNSUPPORTED) return rc;
    return m.has_gps ? 1 : 0;
}

/* --- strip --- */

typedef struct { jbuf o; int mode; } jstrip_ctx;

static void jpeg_strip_seg(void *vc, unsigned mk, unsigned char *seg, size_t seglen, unsigned char *d, size_t dl)
{
    jstrip_ctx *c = vc;
    int keep = 1;
    if (mk == 0xE1) {
        int is_exif = dl >= 6 && memcmp(d, EXIF_ID, 6) == 0;
        int is_xmp = (dl >= sizeof XMP_ID && memcmp(d, XMP_ID, sizeof XMP_ID) == 0)
                  || (dl >= sizeof XMP_EXT_ID && memcmp(d, XMP_EXT_ID, sizeof XMP_EXT_ID) == 0);
        if (c->mode == 0) keep = 0;
        else if (is_exif) scrub_exif(d + 6, dl - 6, c->mode);
        else if (is_xmp) keep = !xmp_must_go(d, dl, c->mode);
    } else if (c->mode == 0) {
        /* keep APP0 (JFIF/JFXX), ICC profiles and the Adobe colour-transform
         * segment, which decoding needs; every other APPn and COM goes */
        if (mk == 0xFE || mk == 0xED) keep = 0;
        else if (mk == 0xE2) keep = dl >= 12 && memcmp(d, "ICC_PROFILE", 12) == 0;
        else if (mk >= 0xE1 && mk <= 0xEF && mk != 0xEE) keep = 0;
    } else if (mk == 0xED && c->mode >= 1) {
        /* IPTC can hold a location; only drop it when it names GPS data */
        keep = !mem_has(d, dl, "GPS");
    }
    if (keep) jb_put(&c->o, seg, seglen);
}

static int strip_jpeg(buf_t *b, int mode, jbuf *o)
{
    jstrip_ctx c;
    memset(&c, 0, sizeof c);
    c.mode = mode;
    size_t end = jpeg_walk(b->p, b->n, jpeg_strip_seg, &c);
    if (!end) { free(c.o.p); return ERR_CORRUPT; }
    if (mode != 0 && end < b->n) {
        /* trailing data (e.g. MPF secondary images): scrub their EXIF in place,
         * keeping every length unchanged so MPF offsets stay right */
        unsigned char *t = b->p + end;
        size_t tn = b->n - end;
        for (size_t i = 0; i + 10 <= tn; i++) {
            if (t[i] == 0xFF && t[i + 1] == 0xE1 && memcmp(t + i + 4, EXIF_ID, 6) == 0) {
                size_t len = (size_t)t[i + 2] << 8 | t[i + 3];
                if (len >= 8 && i + 2 + len <= tn) scrub_exif(t + i + 10, len - 8, mode);
            }
        }
        jb_put(&c.o, t, tn);
    }
    if (c.o.oom) { free(c.o.p); return ERR_WRITE; }
    *o = c.o;
    return 0;
}

typedef struct { jbuf o; int mode; } pstrip_ctx;

static int png_strip_chunk(void *vc, unsigned char *ch, uint32_t len, const char *type)
{
    pstrip_ctx *c = vc;
    unsigned char *d = ch + 8;
    int keep = 1;
    if (!strcmp(type, "eXIf")) {
        if (c->mode == 0) keep = 0;
        else {
            if (len >= 6 && memcmp(d, EXIF_ID, 6) == 0) scrub_exif(d + 6, len - 6, c->mode);
            else scrub_exif(d, len, c->mode);
            uint32_t crc = crc32_png(ch + 4, (size_t)len + 4);
            unsigned char *q = d + len;
            q[0] = (unsigned char)(crc >> 24); q[1] = (unsigned char)(crc >> 16);
            q[2] = (unsigned char)(crc >> 8); q[3] = (unsigned char)crc;
        }
    } else if (is_text_chunk(type)) {
        if (c->mode == 0) keep = 0;
        else {
            size_t k = 0;
            while (k < len && d[k]) k++;
            int raw_profile = k >= 16 && memcmp(d, "Raw profile type", 16) == 0 &&
                (mem_has(d, k, "exif") || mem_has(d, k, "APP1") || mem_has(d, k, "xmp") || mem_has(d, k, "iptc"));
            int xmp = k == 17 && memcmp(d, "XML:com.adobe.xmp", 17) == 0;
            if (raw_profile) keep = 0;  /* hex-encoded EXIF copies can't be edited reliably */
            else if (xmp) keep = !strcmp(type, "zTXt") ? 0 : !xmp_must_go(d, len, c->mode);
            else if (c->mode == 2 && ((k == 8 && !memcmp(d, "Software", 8)) || (k == 6 && !memcmp(d, "Source", 6))
                                      || (k == 4 && !memcmp(d, "Make", 4)) || (k == 5 && !memcmp(d, "Model", 5))))
                keep = 0;
        }
    } else if (c->mode == 0 && !strcmp(type, "tIME")) {
        keep = 0;
    }
    if (keep) jb_put(&c->o, ch, (size_t)len + 12);
    return 0;
}

static int strip_png(buf_t *b, int mode, jbuf *o)
{
    pstrip_ctx c;
    memset(&c, 0, sizeof c);
    c.mode = mode;
    jb_put(&c.o, b->p, 8);
    int rc = png_walk(b->p, b->n, png_strip_chunk, &c);
    if (rc < 0) { free(c.o.p); return rc; }
    if (c.o.oom) { free(c.o.p); return ERR_WRITE; }
    *o = c.o;
    return 0;
}

int exif_strip(const char *in_path, const char *out_path, int mode)
{
    if (mode < 0 || mode > 2) return ERR_MODE;
    if (!out_path || !*out_path) return ERR_WRITE;
    buf_t b;
    if (read_file(in_path, &b) < 0) return ERR_OPEN;
    jbuf o = { 0 };
    int rc;
    switch (file_format(b.p, b.n)) {
    case FMT_JPEG: rc = strip_jpeg(&b, mode, &o); break;
    case FMT_PNG: rc = strip_png(&b, mode, &o); break;
    default: rc = ERR_UNSUPPORTED; break;
    }
    free(b.p);
    if (rc < 0) return rc;
    FILE *f = fopen(out_path, "wb");
    if (!f) { free(o.p); return ERR_WRITE; }
    size_t w = fwrite(o.p, 1, o.n, f);
    int bad = (w != o.n) | (fclose(f) != 0);
    free(o.p);
    if (bad) { remove(out_path); return ERR_WRITE; }
    return 0;
}
