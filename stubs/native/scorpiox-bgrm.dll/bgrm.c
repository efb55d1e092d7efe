/*
 * Stand-in for the native library scorpiox-bgrm.dll, which can't be had.
 * It removes a picture's background in plain C with stb_image /
 * stb_image_write: the background colour is taken as the median of the
 * border pixels, a flood fill from the edges marks every connected pixel
 * close to that colour, and those pixels become transparent (with a soft
 * one-pixel rim) in the RGBA PNG it writes.
 *
 * Return codes: 0 = success, -1 = failure (reason in bgrm_get_error()).
 */
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include <stb/stb_image.h>
#include <stb/stb_image_write.h>

static char g_error[1024];

static void set_error(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(g_error, sizeof g_error, fmt, ap);
    va_end(ap);
}

int bgrm_init(const char *model_path)
{
    (void)model_path; /* the colour flood fill needs no model file */
    g_error[0] = 0;
    return 0;
}

void bgrm_shutdown(void)
{
    g_error[0] = 0;
}

const char *bgrm_get_error(void)
{
    return g_error[0] ? g_error : NULL;
}

static int cmp_u8(const void *a, const void *b)
{
    return (int)*(const unsigned char *)a - (int)*(const unsigned char *)b;
}

static float dist(const unsigned char *p, const float *bg)
{
    float dr = p[0] - bg[0], dg = p[1] - bg[1], db = p[2] - bg[2];
    return sqrtf(dr * dr + dg * dg + db * db);
}

int bgrm_process(const char *input_path, const char *output_path)
{
    if (!input_path || !*input_path || !output_path || !*output_path) {
        set_error("input and output paths are required");
        return -1;
    }
    int w, h, n;
    unsigned char *px = stbi_load(input_path, &w, &h, &n, 4);
    if (!px) {
        set_error("cannot read image '%s': %s", input_path, stbi_failure_reason() ? stbi_failure_reason() : "unknown");
        return -1;
    }
    size_t np = (size_t)w * h;
    size_t nb = (w > 1 && h > 1) ? (size_t)2 * w + 2 * h - 4 : np;
    unsigned char *ch = malloc(nb);
    unsigned char *state = calloc(np, 1); /* 1 = background */
    size_t *queue = malloc(np * sizeof(size_t));
    float *bd = malloc(nb * sizeof(float));
    if (!ch || !state || !queue || !bd) {
        free(ch); free(state); free(queue); free(bd); stbi_image_free(px);
        set_error("out of memory for a %dx%d image", w, h);
        return -1;
    }

    /* border pixel indices, each once */
    size_t *border = queue; /* reused: the queue is filled from the border first */
    size_t k = 0;
    for (int x = 0; x < w; x++) { border[k++] = (size_t)x; if (h > 1) border[k++] = (size_t)(h - 1) * w + x; }
    for (int y = 1; y < h - 1; y++) { border[k++] = (size_t)y * w; if (w > 1) border[k++] = (size_t)y * w + w - 1; }
    nb = k;

    float bg[3];
    for (int c = 0; c < 3; c++) {
        for (size_t i = 0; i < nb; i++) ch[i] = px[border[i] * 4 + c];
        qsort(ch, nb, 1, cmp_u8);
        bg[c] = ch[nb / 2];
    }
    /* tolerance follows how much the border itself varies */
    for (size_t i = 0; i < nb; i++) bd[i] = dist(px + border[i] * 4, bg);
    float spread;
    {
        for (size_t i = 0; i < nb; i++) ch[i] = (unsigned char)(bd[i] > 255 ? 255 : bd[i]);
        qsort(ch, nb, 1, cmp_u8);
        spread = ch[(nb * 3) / 4];
    }
    float tol = 36.f + 1.5f * spread;
    if (tol > 90.f) tol = 90.f;

    size_t qh = 0, qt = 0;
    for (size_t i = 0; i < nb; i++) {
        size_t p = border[i];
        if (bd[i] <= tol && !state[p]) state[p] = 1;
    }
    for (size_t p = 0; p < np; p++) if (state[p] == 1) queue[qt++] = p;
    while (qh < qt) {
        size_t p = queue[qh++];
        int x = (int)(p % w), y = (int)(p / w);
        size_t nbh[4];
        int m = 0;
        if (x > 0) nbh[m++] = p - 1;
        if (x < w - 1) nbh[m++] = p + 1;
        if (y > 0) nbh[m++] = p - (size_t)w;
        if (y < h - 1) nbh[m++] = p + (size_t)w;
        for (int j = 0; j < m; j++) {
            size_t q = nbh[j];
            if (state[q]) continue;
            if (dist(px + q * 4, bg) <= tol) { state[q] = 1; queue[qt++] = q; }
        }
    }

    for (size_t p = 0; p < np; p++) {
        if (state[p] == 1) { px[p * 4 + 3] = 0; continue; }
        /* foreground next to the background: soften by colour closeness */
        int x = (int)(p % w), y = (int)(p / w);
        int edge = (x > 0 && state[p - 1] == 1) || (x < w - 1 && state[p + 1] == 1) ||
                   (y > 0 && state[p - (size_t)w] == 1) || (y < h - 1 && state[p + (size_t)w] == 1);
        if (edge) {
            float d = dist(px + p * 4, bg);
            float a = (d - tol) / tol;
            a = a < 0.35f ? 0.35f : a > 1.f ? 1.f : a;
            px[p * 4 + 3] = (unsigned char)(px[p * 4 + 3] * a + 0.5f);
        }
    }

    int ok = stbi_write_png(output_path, w, h, 4, px, w * 4);
    free(ch); free(state); free(queue); free(bd); stbi_image_free(px);
    if (!ok) { set_error("cannot write '%s'", output_path); return -1; }
    return 0;
}
