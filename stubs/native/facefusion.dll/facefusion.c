/*
 * Stand-in for the native library facefusion.dll, which can't be had.
 * It does the face and frame work on the user's image files in plain C with
 * stb_image / stb_image_write: faces are found as skin-tone regions (YCbCr
 * rule plus connected components; the centre of the picture when none is
 * found in a still), swapped by pasting the resized, colour-matched source
 * face into the target face with a feathered elliptical mask, blended at
 * 50%, enhanced with an unsharp mask and a contrast lift, colorized with a
 * warm palette and upscaled bilinearly. The video calls process a folder of
 * frames (extracted and re-encoded by the caller with ffmpeg) on a few threads.
 *
 * Return codes: 0 = success, 1 = video run cancelled, -1 = failure (the
 * reason is in facefusion_last_error()).
 */
#include <dirent.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#include <stb/stb_image.h>
#include <stb/stb_image_write.h>

/* ---------- state ---------- */

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static char g_error[1024];
static char g_detector[64] = "yoloface";
static float g_score = 0.5f;

static void set_error(const char *fmt, ...)
{
    char tmp[sizeof g_error];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    pthread_mutex_lock(&g_lock);
    memcpy(g_error, tmp, sizeof g_error);
    pthread_mutex_unlock(&g_lock);
}

/* ---------- images ---------- */

typedef struct { int w, h; unsigned char *px; } img_t; /* RGB, 3 bytes a pixel */

static int img_load(const char *path, img_t *im)
{
    int n;
    im->px = NULL;
    if (!path || !*path) { set_error("no image path given"); return -1; }
    im->px = stbi_load(path, &im->w, &im->h, &n, 3);
    if (!im->px) {
        set_error("cannot read image '%s': %s", path, stbi_failure_reason() ? stbi_failure_reason() : "unknown");
        return -1;
    }
    return 0;
}

static int img_alloc(img_t *im, int w, int h)
{
    im->w = w; im->h = h;
    im->px = malloc((size_t)w * h * 3);
    if (!im->px) { set_error("out of memory for a %dx%d image", w, h); return -1; }
    return 0;
}

static void img_free(img_t *im) { free(im->px); im->px = NULL; }

static int ends_with(const char *s, const char *ext)
{
    size_t a = strlen(s), b = strlen(ext);
    return a >= b && strcasecmp(s + a - b, ext) == 0;
}

/* Writes by the output's extension: .png, .bmp, .tga, else JPEG. */
static int img_save(const char *path, const img_t *im)
{
    int ok;
    if (!path || !*path) { set_error("no output path given"); return -1; }
    if (ends_with(path, ".png")) ok = stbi_write_png(path, im->w, im->h, 3, im->px, im->w * 3);
    else if (ends_with(path, ".bmp")) ok = stbi_write_bmp(path, im->w, im->h, 3, im->px);
    else if (ends_with(path, ".tga")) ok = stbi_write_tga(path, im->w, im->h, 3, im->px);
    else ok = stbi_write_jpg(path, im->w, im->h, 3, im->px, 95);
    if (!ok) { set_error("cannot write image '%s'", path); return -1; }
    return 0;
}

static unsigned char clamp8(float v)
{
    return v <= 0.f ? 0 : v >= 255.f ? 255 : (unsigned char)(v + 0.5f);
}

/* bilinear sample of channel c at (x, y) in pixel-centre coordinates */
static float sample(const img_t *im, float x, float y, int c)
{
    if (x < 0) x = 0;
    if (y < 0) y = 0;
    if (x > im->w - 1) x = (float)(im->w - 1);
    if (y > im->h - 1) y = (float)(im->h - 1);
    int x0 = (int)x, y0 = (int)y;
    int x1 = x0 + 1 < im->w ? x0 + 1 : x0, y1 = y0 + 1 < im->h ? y0 + 1 : y0;
    float fx = x - x0, fy = y - y0;
    const unsigned char *p = im->px;
    float a = p[((size_t)y0 * im->w + x0) * 3 + c], b = p[((size_t)y0 * im->w + x1) * 3 + c];
    float d = p[((size_t)y1 * im->w + x0) * 3 + c], e = p[((size_t)y1 * im->w + x1) * 3 + c];
    return (a * (1 - fx) + b * fx) * (1 - fy) + (d * (1 - fx) + e * fx) * fy;
}

static int img_resize(const img_t *src, img_t *dst, int w, int h)
{
    if (img_alloc(dst, w, h) < 0) return -1;
    float sx = (float)src->w / w, sy = (float)src->h / h;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            for (int c = 0; c < 3; c++)
                dst->px[((size_t)y * w + x) * 3 + c] = clamp8(sample(src, (x + 0.5f) * sx - 0.5f, (y + 0.5f) * sy - 0.5f, c));
    return 0;
}

/* separable box blur of radius r, run twice (close to a Gaussian) */
static int img_blur(const img_t *src, img_t *dst, int r)
{
    img_t tmp;
    if (img_alloc(&tmp, src->w, src->h) < 0) return -1;
    if (img_alloc(dst, src->w, src->h) < 0) { img_free(&tmp); return -1; }
    memcpy(dst->px, src->px, (size_t)src->w * src->h * 3);
    int w = src->w, h = src->h;
    for (int pass = 0; pass < 2; pass++) {
        for (int y = 0; y < h; y++)
            for (int c = 0; c < 3; c++) {
                int sum = 0, cnt = 0;
                for (int x = -r; x <= r; x++) if (x >= 0 && x < w) { sum += dst->px[((size_t)y * w + x) * 3 + c]; cnt++; }
                for (int x = 0; x < w; x++) {
                    tmp.px[((size_t)y * w + x) * 3 + c] = (unsigned char)(sum / cnt);
                    int out = x - r, in = x + r + 1;
                    if (out >= 0) { sum -= dst->px[((size_t)y * w + out) * 3 + c]; cnt--; }
                    if (in < w) { sum += dst->px[((size_t)y * w + in) * 3 + c]; cnt++; }
                }
            }
        for (int x = 0; x < w; x++)
            for (int c = 0; c < 3; c++) {
                int sum = 0, cnt = 0;
                for (int y = -r; y <= r; y++) if (y >= 0 && y < h) { sum += tmp.px[((size_t)y * w + x) * 3 + c]; cnt++; }
                for (int y = 0; y < h; y++) {
                    dst->px[((size_t)y * w + x) * 3 + c] = (unsigned char)(sum / cnt);
                    int out = y - r, in = y + r + 1;
                    if (out >= 0) { sum -= tmp.px[((size_t)out * w + x) * 3 + c]; cnt--; }
                    if (in < h) { sum += tmp.px[((size_t)in * w + x) * 3 + c]; cnt++; }
                }
            }
    }
    img_free(&tmp);
    return 0;
}

/* unsharp mask plus a contrast lift around the mean, mixed in by amount 0..1 */
static int enhance(img_t *im, float amount)
{
    img_t bl;
    int r = (im->w > im->h ? im->w : im->h) / 300 + 1;
    if (img_blur(im, &bl, r) < 0) return -1;
    size_t n = (size_t)im->w * im->h * 3;
    double mean = 0;
    for (size_t i = 0; i < n; i++) mean += im->px[i];
    mean /= n ? (double)n : 1.0;
    for (size_t i = 0; i < n; i++) {
        float v = im->px[i], s = v + 0.8f * (v - bl.px[i]);
        s = (float)mean + 1.08f * (s - (float)mean);
        im->px[i] = clamp8(v + amount * (s - v));
    }
    img_free(&bl);
    return 0;
}

/* ---------- face finding ---------- */

typedef struct { int x, y, w, h; float score; float mean[3]; } face_t;

static int is_skin(const unsigned char *p)
{
    float r = p[0], g = p[1], b = p[2];
    float y = 0.299f * r + 0.587f * g + 0.114f * b;
    float cb = 128 - 0.168736f * r - 0.331264f * g + 0.5f * b;
    float cr = 128 + 0.5f * r - 0.418688f * g - 0.081312f * b;
    return y > 40 && cb >= 77 && cb <= 127 && cr >= 133 && cr <= 173 && r > b;
}

static int cmp_area(const void *a, const void *b)
{
    const face_t *x = a, *y = b;
    long d = (long)y->w * y->h - (long)x->w * x->h;
    return d > 0 ? 1 : d < 0 ? -1 : 0;
}

/* Finds skin-tone blobs on a grid of at most ~256 cells a side. A blob counts
 * as a face when it is big enough, roughly face-shaped and fills its box well
 * enough (fill ratio scaled by the detector score). Sorted by area, largest
 * first. Returns the count (up to max). */
static int find_faces(const img_t *im, face_t *out, int max)
{
    int step = (im->w > im->h ? im->w : im->h) / 256 + 1;
    int gw = (im->w + step - 1) / step, gh = (im->h + step - 1) / step;
    size_t gn = (size_t)gw * gh;
    unsigned char *mask = calloc(gn, 1);
    int *queue = malloc(gn * sizeof(int));
    if (!mask || !queue) { free(mask); free(queue); return 0; }
    for (int gy = 0; gy < gh; gy++)
        for (int gx = 0; gx < gw; gx++) {
            int x = gx * step + step / 2, y = gy * step + step / 2;
            if (x >= im->w) x = im->w - 1;
            if (y >= im->h) y = im->h - 1;
            mask[(size_t)gy * gw + gx] = (unsigned char)is_skin(im->px + ((size_t)y * im->w + x) * 3);
        }
    int found = 0;
    float min_fill = 0.35f + 0.4f * (g_score < 0 ? 0 : g_score > 1 ? 1 : g_score); /* 0.55 at score 0.5 */
    for (size_t s = 0; s < gn; s++) {
        if (mask[s] != 1) continue;
        int qh = 0, qt = 0, x0 = gw, y0 = gh, x1 = -1, y1 = -1;
        long cnt = 0;
        queue[qt++] = (int)s;
        mask[s] = 2;
        while (qh < qt) {
            int c = queue[qh++], cx = c % gw, cy = c / gw;
            cnt++;
            if (cx < x0) x0 = cx;
            if (cx > x1) x1 = cx;
            if (cy < y0) y0 = cy;
            if (cy > y1) y1 = cy;
            static const int dx[4] = { 1, -1, 0, 0 }, dy[4] = { 0, 0, 1, -1 };
            for (int k = 0; k < 4; k++) {
                int nx = cx + dx[k], ny = cy + dy[k];
                if (nx < 0 || ny < 0 || nx >= gw || ny >= gh) continue;
                size_t ni = (size_t)ny * gw + nx;
                if (mask[ni] == 1) { mask[ni] = 2; queue[qt++] = (int)ni; }
            }
        }
        int bw = x1 - x0 + 1, bh = y1 - y0 + 1;
        float fill = (float)cnt / ((float)bw * bh);
        float aspect = (float)bh / bw;
        if (cnt < (long)(gn / 400) + 4 || aspect < 0.5f || aspect > 2.5f || fill < min_fill) continue;
        if (found < max) {
            face_t *f = &out[found++];
            f->x = x0 * step; f->y = y0 * step;
            f->w = bw * step; f->h = bh * step;
            if (f->x + f->w > im->w) f->w = im->w - f->x;
            if (f->y + f->h > im->h) f->h = im->h - f->y;
            f->score = fill;
        } else {
            /* keep the largest: replace the smallest one held */
            int mi = 0;
            for (int i = 1; i < max; i++) if ((long)out[i].w * out[i].h < (long)out[mi].w * out[mi].h) mi = i;
            if ((long)bw * bh * step * step > (long)out[mi].w * out[mi].h) {
                out[mi].x = x0 * step; out[mi].y = y0 * step; out[mi].w = bw * step; out[mi].h = bh * step;
                if (out[mi].x + out[mi].w > im->w) out[mi].w = im->w - out[mi].x;
                if (out[mi].y + out[mi].h > im->h) out[mi].h = im->h - out[mi].y;
                out[mi].score = fill;
            }
        }
    }
    free(mask);
    free(queue);
    for (int i = 0; i < found; i++) {
        double m[3] = { 0, 0, 0 };
        long n = 0;
        face_t *f = &out[i];
        for (int y = f->y; y < f->y + f->h; y++)
            for (int x = f->x; x < f->x + f->w; x++) {
                const unsigned char *p = im->px + ((size_t)y * im->w + x) * 3;
                if (!is_skin(p)) continue;
                m[0] += p[0]; m[1] += p[1]; m[2] += p[2]; n++;
            }
        for (int c = 0; c < 3; c++) f->mean[c] = n ? (float)(m[c] / n) : 0.f;
    }
    qsort(out, (size_t)found, sizeof(face_t), cmp_area);
    return found;
}

/* The largest face, or the centre of the picture when none is found. */
static void main_face(const img_t *im, face_t *f)
{
    face_t all[16];
    if (find_faces(im, all, 16) > 0) { *f = all[0]; return; }
    f->w = im->w / 2; f->h = im->h * 3 / 5;
    if (f->w < 1) f->w = 1;
    if (f->h < 1) f->h = 1;
    f->x = (im->w - f->w) / 2; f->y = (im->h - f->h) / 2;
    f->score = 0;
    f->mean[0] = f->mean[1] = f->mean[2] = 0.f;
}

/* Pastes the source face region into dst's face region: resized, shifted to
 * the target's mean colour, through an elliptical mask with a soft edge.
 * strength 1 = swap, 0.5 = blend. */
static int paste_face(const img_t *src, const face_t *sf, img_t *dst, const face_t *df, float strength)
{
    if (df->w < 2 || df->h < 2 || sf->w < 1 || sf->h < 1) return 0;
    float shift[3];
    /* match skin tones only when both regions are real skin blobs */
    int match = sf->score > 0 && df->score > 0;
    for (int c = 0; c < 3; c++) shift[c] = match ? 0.6f * (df->mean[c] - sf->mean[c]) : 0.f;
    float cx = df->x + df->w / 2.0f, cy = df->y + df->h / 2.0f;
    float rx = df->w / 2.0f, ry = df->h / 2.0f, feather = 0.25f;
    float kx = (float)sf->w / df->w, ky = (float)sf->h / df->h;
    for (int y = df->y; y < df->y + df->h; y++)
        for (int x = df->x; x < df->x + df->w; x++) {
            float ex = (x + 0.5f - cx) / rx, ey = (y + 0.5f - cy) / ry;
            float d = sqrtf(ex * ex + ey * ey);
            if (d >= 1.f) continue;
            float a = d <= 1.f - feather ? 1.f : (1.f - d) / feather;
            a = a * a * (3 - 2 * a) * strength;
            float sx = sf->x + (x - df->x + 0.5f) * kx - 0.5f, sy = sf->y + (y - df->y + 0.5f) * ky - 0.5f;
            unsigned char *p = dst->px + ((size_t)y * dst->w + x) * 3;
            for (int c = 0; c < 3; c++) {
                float v = sample(src, sx, sy, c) + shift[c];
                p[c] = clamp8(p[c] + a * (v - p[c]));
            }
        }
    return 0;
}

static int two_image(const char *source, const char *target, const char *output, float strength)
{
    img_t s, t;
    if (img_load(source, &s) < 0) return -1;
    if (img_load(target, &t) < 0) { img_free(&s); return -1; }
    face_t sf, tf;
    main_face(&s, &sf);
    main_face(&t, &tf);
    paste_face(&s, &sf, &t, &tf, strength);
    int rc = img_save(output, &t);
    img_free(&s);
    img_free(&t);
    return rc;
}

/* ---------- exports: engine ---------- */

int facefusion_init(const char *model_dir)
{
    /* no model files are used; the folder is only checked when it is given */
    struct stat st;
    if (model_dir && *model_dir && stat(model_dir, &st) == 0 && !S_ISDIR(st.st_mode)) {
        set_error("model path '%s' is not a folder", model_dir);
        return -1;
    }
    set_error("%s", "");
    return 0;
}

int facefusion_set_detector(const char *kind)
{
    if (!kind || !*kind) { set_error("empty detector name"); return -1; }
    pthread_mutex_lock(&g_lock);
    snprintf(g_detector, sizeof g_detector, "%s", kind);
    pthread_mutex_unlock(&g_lock);
    return 0;
}

int facefusion_set_detector_score(float score)
{
    if (!(score >= 0.f && score <= 1.f)) { set_error("detector score %g is outside 0..1", score); return -1; }
    g_score = score;
    return 0;
}

const char *facefusion_last_error(void)
{
    return g_error[0] ? g_error : NULL;
}

int face_swap(const char *source_path, const char *target_path, const char *output_path)
{
    return two_image(source_path, target_path, output_path, 1.0f);
}

int face_blend(const char *source_path, const char *target_path, const char *output_path)
{
    return two_image(source_path, target_path, output_path, 0.5f);
}

int face_enhance(const char *input_path, const char *output_path)
{
    img_t im;
    if (img_load(input_path, &im) < 0) return -1;
    int rc = enhance(&im, 1.0f);
    if (rc == 0) rc = img_save(output_path, &im);
    img_free(&im);
    return rc;
}

static float level01(float blend_level)
{
    /* the page passes a percentage (0..100) */
    float v = blend_level / 100.f;
    return !(v > 0.f) ? 0.f : v > 1.f ? 1.f : v;
}

int frame_colorize(const char *input_path, const char *output_path, float blend_level)
{
    static const float stops[4][3] = { { 28, 14, 8 }, { 150, 82, 40 }, { 236, 176, 112 }, { 255, 246, 226 } };
    img_t im;
    if (img_load(input_path, &im) < 0) return -1;
    float a = level01(blend_level);
    size_t n = (size_t)im.w * im.h;
    for (size_t i = 0; i < n; i++) {
        unsigned char *p = im.px + i * 3;
        float y = (0.299f * p[0] + 0.587f * p[1] + 0.114f * p[2]) / 255.f * 3.f;
        int k = y >= 3.f ? 2 : (int)y;
        float f = y - k;
        for (int c = 0; c < 3; c++) {
            float tint = stops[k][c] + f * (stops[k + 1][c] - stops[k][c]);
            p[c] = clamp8(p[c] + a * (tint - p[c]));
        }
    }
    int rc = img_save(output_path, &im);
    img_free(&im);
    return rc;
}

int frame_upscale(const char *input_path, const char *output_path, int scale_factor, float blend_level)
{
    if (scale_factor < 1 || scale_factor > 8) { set_error("scale factor %d is outside 1..8", scale_factor); return -1; }
    img_t im, big;
    if (img_load(input_path, &im) < 0) return -1;
    if ((double)im.w * scale_factor * im.h * scale_factor > 400e6) {
        set_error("%dx%d at %dx is too large", im.w, im.h, scale_factor);
        img_free(&im);
        return -1;
    }
    int rc = img_resize(&im, &big, im.w * scale_factor, im.h * scale_factor);
    img_free(&im);
    if (rc < 0) return -1;
    rc = enhance(&big, 0.6f * level01(blend_level));
    if (rc == 0) rc = img_save(output_path, &big);
    img_free(&big);
    return rc;
}

/* ---------- exports: video frames ---------- */

static img_t v_src;
static face_t v_src_face;
static int v_have_src;
static int v_have_ref;
static float v_ref_mean[3];
static volatile int v_done, v_total, v_cancel;

typedef struct {
    char **names;
    int count;
    int next;
    int failed;
    int do_enhance;
    const char *in_dir, *out_dir;
    pthread_mutex_t lock;
} vjob_t;

static int frame_swap(vjob_t *j, const char *name)
{
    char in[4096], out[4096];
    snprintf(in, sizeof in, "%s/%s", j->in_dir, name);
    snprintf(out, sizeof out, "%s/%s", j->out_dir, name);
    img_t fr;
    if (img_load(in, &fr) < 0) return -1;
    face_t faces[16];
    int n = find_faces(&fr, faces, 16);
    if (n > 0) {
        int pick = 0;
        if (v_have_ref) {
            float best = 1e30f;
            for (int i = 0; i < n; i++) {
                float d = 0;
                for (int c = 0; c < 3; c++) d += (faces[i].mean[c] - v_ref_mean[c]) * (faces[i].mean[c] - v_ref_mean[c]);
                if (d < best) { best = d; pick = i; }
            }
        }
        paste_face(&v_src, &v_src_face, &fr, &faces[pick], 1.0f);
        if (j->do_enhance && enhance(&fr, 1.0f) < 0) { img_free(&fr); return -1; }
    }
    int rc = img_save(out, &fr);
    img_free(&fr);
    return rc;
}

static void *video_worker(void *arg)
{
    vjob_t *j = arg;
    for (;;) {
        pthread_mutex_lock(&j->lock);
        int i = (j->failed || v_cancel) ? j->count : j->next++;
        pthread_mutex_unlock(&j->lock);
        if (i >= j->count) break;
        if (frame_swap(j, j->names[i]) < 0) {
            pthread_mutex_lock(&j->lock);
            j->failed = 1;
            pthread_mutex_unlock(&j->lock);
            break;
        }
        __sync_fetch_and_add(&v_done, 1);
    }
    return NULL;
}

static int is_frame_name(const char *n)
{
    return n[0] != '.' && (ends_with(n, ".png") || ends_with(n, ".jpg") || ends_with(n, ".jpeg") || ends_with(n, ".bmp"));
}

static int cmp_name(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

int face_swap_video_init(const char *source_path)
{
    if (v_have_src) { img_free(&v_src); v_have_src = 0; }
    v_done = v_total = v_cancel = 0;
    if (img_load(source_path, &v_src) < 0) return -1;
    main_face(&v_src, &v_src_face);
    v_have_src = 1;
    return 0;
}

int face_swap_video_set_reference(const char *path, int nth)
{
    img_t im;
    if (img_load(path, &im) < 0) return -1;
    face_t faces[16];
    int n = find_faces(&im, faces, 16);
    img_free(&im);
    if (nth < 0 || nth >= n) {
        set_error("reference image has %d face(s); face %d was asked for", n, nth);
        return -1;
    }
    memcpy(v_ref_mean, faces[nth].mean, sizeof v_ref_mean);
    v_have_ref = 1;
    return 0;
}

int face_swap_video_clear_reference(void)
{
    v_have_ref = 0;
    return 0;
}

int face_swap_video_dir(const char *input_dir, const char *output_dir, int do_enhance)
{
    if (!v_have_src) { set_error("face_swap_video_init was not called"); return -1; }
    DIR *d = input_dir ? opendir(input_dir) : NULL;
    if (!d) { set_error("cannot open frame folder '%s'", input_dir ? input_dir : "(null)"); return -1; }
    struct stat st;
    if (!output_dir || stat(output_dir, &st) != 0 || !S_ISDIR(st.st_mode)) {
        closedir(d);
        set_error("output folder '%s' does not exist", output_dir ? output_dir : "(null)");
        return -1;
    }
    vjob_t j;
    memset(&j, 0, sizeof j);
    int cap = 0;
    struct dirent *e;
    while ((e = readdir(d))) {
        if (!is_frame_name(e->d_name)) continue;
        if (j.count == cap) {
            cap = cap ? cap * 2 : 256;
            char **nn = realloc(j.names, (size_t)cap * sizeof(char *));
            if (!nn) break;
            j.names = nn;
        }
        j.names[j.count] = strdup(e->d_name);
        if (j.names[j.count]) j.count++;
    }
    closedir(d);
    if (j.count == 0) { free(j.names); set_error("no frames in '%s'", input_dir); return -1; }
    qsort(j.names, (size_t)j.count, sizeof(char *), cmp_name);
    j.in_dir = input_dir;
    j.out_dir = output_dir;
    j.do_enhance = do_enhance;
    pthread_mutex_init(&j.lock, NULL);
    v_done = 0;
    v_total = j.count;

    long nc = sysconf(_SC_NPROCESSORS_ONLN);
    int nt = nc < 1 ? 1 : nc > 8 ? 8 : (int)nc;
    pthread_t th[8];
    int started = 0;
    for (int i = 0; i < nt; i++) if (pthread_create(&th[started], NULL, video_worker, &j) == 0) started++;
    if (started == 0) video_worker(&j);
    for (int i = 0; i < started; i++) pthread_join(th[i], NULL);
    pthread_mutex_destroy(&j.lock);
    for (int i = 0; i < j.count; i++) free(j.names[i]);
    free(j.names);
    if (j.failed) return -1;
    if (v_cancel && v_done < v_total) { set_error("cancelled after %d of %d frames", v_done, v_total); return 1; }
    return 0;
}

int face_swap_video_progress(void) { return v_done; }

int face_swap_video_total(void) { return v_total; }

int face_swap_video_cancel(void)
{
    v_cancel = 1;
    return 0;
}

int face_swap_video_cleanup(void)
{
    if (v_have_src) { img_free(&v_src); v_have_src = 0; }
    v_cancel = 0;
    return 0;
}
