/*
 * Stand-in for the native library scorpiox-libtorch-inference.dll (FreeVC voice conversion),
 * which can't be had. It moves the source speech toward the target voice: the median pitch of
 * each recording is measured in C (YIN on ffmpeg-decoded audio) and sox shifts the source's
 * pitch and formants by their ratio, keeping the timing. Output: 16 kHz mono 16-bit WAV.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "../common/pitch.h"
#include "../common/proc.h"

typedef struct {
    char archive[1024];
    char wavlm[1024];
} freevc_model;

void *freevc_load(const char *archive_path, const char *wavlm_path, int use_cuda)
{
    (void)use_cuda;
    if (!archive_path || access(archive_path, R_OK) != 0 || !wavlm_path || access(wavlm_path, R_OK) != 0)
        return NULL;
    const char *argv[] = {"sox", "--version", NULL};
    if (proc_run(argv, NULL, 0, NULL, NULL) != 0) return NULL;
    freevc_model *m = calloc(1, sizeof *m);
    if (!m) return NULL;
    snprintf(m->archive, sizeof m->archive, "%s", archive_path);
    snprintf(m->wavlm, sizeof m->wavlm, "%s", wavlm_path);
    return m;
}

void freevc_unload(void *model)
{
    free(model);
}

int freevc_convert(void *model, const char *source_wav, const char *target_wav, const char *output_wav)
{
    if (!model) return -1;
    if (!source_wav || access(source_wav, R_OK) != 0 || !target_wav || access(target_wav, R_OK) != 0 ||
        !output_wav || !*output_wav)
        return -2;
    const char *tmpd = getenv("TMPDIR");
    char dir[512], src[600];
    snprintf(dir, sizeof dir, "%s/freevc-XXXXXX", tmpd && *tmpd ? tmpd : "/tmp");
    if (!mkdtemp(dir)) return -3;
    snprintf(src, sizeof src, "%s/source.wav", dir);
    const char *dec[] = {"ffmpeg", "-hide_banner", "-nostdin", "-y", "-loglevel", "error", "-i", source_wav,
                         "-vn", "-ac", "1", "-ar", "16000", "-c:a", "pcm_s16le", src, NULL};
    if (proc_run(dec, NULL, 0, NULL, NULL) != 0) { unlink(src); rmdir(dir); return -4; }

    char cents[32];
    pitch_shift_cents(median_pitch_hz(src), median_pitch_hz(target_wav), cents, sizeof cents);
    const char *sx[] = {"sox", "-q", "-G", src, "-r", "16000", "-c", "1", "-b", "16", "-e", "signed-integer",
                        "-t", "wav", output_wav, "pitch", cents, NULL};
    int rc = proc_run(sx, NULL, 0, NULL, NULL);
    unlink(src);
    rmdir(dir);
    struct stat st;
    if (rc != 0 || stat(output_wav, &st) != 0 || st.st_size <= 44) return -5;
    return 0;
}
