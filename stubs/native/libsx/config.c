/* Layered KEY=VALUE configuration: environment, project, active profile, user, global, default. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <pwd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include "sx.h"

static char g_exe_dir[4096];

HIDDEN void cfg_set_exe_dir(const char *dir)
{
    snprintf(g_exe_dir, sizeof g_exe_dir, "%s", dir ? dir : "");
}

HIDDEN const char *home_dir(void)
{
    const char *h = getenv("HOME");
    if (h && *h) return h;
    struct passwd *pw = getpwuid(getuid());
    return pw && pw->pw_dir ? pw->pw_dir : "/tmp";
}

static void trim(char *s)
{
    char *p = s;
    while (isspace((unsigned char)*p)) p++;
    memmove(s, p, strlen(p) + 1);
    size_t n = strlen(s);
    while (n && isspace((unsigned char)s[n - 1])) s[--n] = 0;
}

/* Value of key in a KEY=VALUE file (malloc'd), or NULL. */
HIDDEN char *file_get(const char *path, const char *key)
{
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    char line[8192], *res = NULL;
    while (fgets(line, sizeof line, f)) {
        trim(line);
        if (!*line || *line == '#') continue;
        char *eq = strchr(line, '=');
        if (!eq || eq == line) continue;
        *eq = 0;
        char *k = line, *v = eq + 1;
        trim(k);
        trim(v);
        if (!strcasecmp(k, key)) {
            free(res);
            res = strdup(v);
        }
    }
    fclose(f);
    return res;
}

/* Sets (or, with value NULL/empty, removes) key in a KEY=VALUE file, keeping other lines. */
HIDDEN int file_set(const char *path, const char *key, const char *value)
{
    char dir[4096];
    snprintf(dir, sizeof dir, "%s", path);
    for (char *p = dir + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(dir, 0755); *p = '/'; }
    sbuf out = {0};
    int found = 0;
    FILE *f = fopen(path, "r");
    if (f) {
        char line[8192];
        while (fgets(line, sizeof line, f)) {
            char copy[8192];
            snprintf(copy, sizeof copy, "%s", line);
            trim(copy);
            char *eq = strchr(copy, '=');
            if (*copy && *copy != '#' && eq && eq != copy) {
                *eq = 0;
                trim(copy);
                if (!strcasecmp(copy, key)) {
                    if (!found && value && *value) {
                        sb_add(&out, key, strlen(key));
                        sb_add(&out, "=", 1);
                        sb_add(&out, value, strlen(value));
                        sb_add(&out, "\n", 1);
                    }
                    found = 1;
                    continue;
                }
            }
            size_t n = strlen(line);
            sb_add(&out, line, n);
            if (n && line[n - 1] != '\n') sb_add(&out, "\n", 1);
        }
        fclose(f);
    }
    if (!found && value && *value) {
        sb_add(&out, key, strlen(key));
        sb_add(&out, "=", 1);
        sb_add(&out, value, strlen(value));
        sb_add(&out, "\n", 1);
    }
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s.tmp%d", path, (int)getpid());
    FILE *w = fopen(tmp, "w");
    if (!w) { sb_free(&out); return -1; }
    if (out.len) fwrite(out.data, 1, out.len, w);
    int bad = fclose(w) != 0;
    sb_free(&out);
    if (bad || rename(tmp, path) != 0) { unlink(tmp); return -1; }
    return 0;
}

HIDDEN void tier_path(int level, char *buf, size_t n)
{
    char cwd[4096];
    switch (level) {
    case 0:
        snprintf(buf, n, "%s/scorpiox-env.txt", g_exe_dir[0] ? g_exe_dir : ".");
        break;
    case 1:
        snprintf(buf, n, "/etc/scorpiox/scorpiox-env.txt");
        break;
    case 3:
        if (!getcwd(cwd, sizeof cwd)) snprintf(cwd, sizeof cwd, ".");
        snprintf(buf, n, "%s/.scorpiox/scorpiox-env.txt", cwd);
        break;
    default:
        snprintf(buf, n, "%s/.claude/scorpiox-env.txt", home_dir());
        break;
    }
}

HIDDEN void profile_path(const char *name, char *buf, size_t n)
{
    snprintf(buf, n, "%s/.claude/scorpiox-env/%s.txt", home_dir(), name);
}

static const char *builtin_default(const char *key)
{
    if (!strcasecmp(key, "PERMISSIONS_BASH")) return "1";
    if (!strcasecmp(key, "PROVIDER")) return "openai";
    return NULL;
}

/* The active profile name (malloc'd) or NULL. */
HIDDEN char *cfg_active_profile(void)
{
    char p[4300];
    tier_path(2, p, sizeof p);
    char *v = file_get(p, "ACTIVE_PROFILE");
    if (v && !*v) { free(v); v = NULL; }
    return v;
}

HIDDEN int cfg_set_active_profile(const char *name)
{
    char p[4300];
    tier_path(2, p, sizeof p);
    return file_set(p, "ACTIVE_PROFILE", name);
}

HIDDEN char *cfg_get(const char *key)
{
    if (!key || !*key) return NULL;
    const char *e = getenv(key);
    if (e && *e) return strdup(e);
    char p[4300], *v;
    tier_path(3, p, sizeof p);
    if ((v = file_get(p, key))) return v;
    char *prof = cfg_active_profile();
    if (prof) {
        profile_path(prof, p, sizeof p);
        free(prof);
        if ((v = file_get(p, key))) return v;
    }
    for (int level = 2; level >= 0; level--) {
        tier_path(level, p, sizeof p);
        if ((v = file_get(p, key))) return v;
    }
    const char *d = builtin_default(key);
    return d ? strdup(d) : NULL;
}

HIDDEN int cfg_save(const char *key, const char *value, int level)
{
    if (!key || !*key || strchr(key, '=') || strchr(key, '\n') || (value && strchr(value, '\n'))) return -1;
    if (level < 0 || level > 3) return -1;
    char p[4300];
    tier_path(level, p, sizeof p);
    return file_set(p, key, value);
}
