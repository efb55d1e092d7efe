/*
 * Stand-in for the native library libsx (the Scorpiox agent engine), which can't be had.
 * It is a small chat agent: each message goes, with the conversation history of the session,
 * to an OpenAI-style endpoint (POST {OPENAI_BASE_URL}/chat/completions, stream false) through
 * libcurl, configured from the environment and the scorpiox-env files (active profile, user,
 * project, default). Replies, token usage and tool calls (a Bash tool gated by the permission
 * callback when PERMISSIONS_BASH=1, and an AskUser tool) are reported as {type, content} JSON
 * events to the host callback, or queued for sx_recv. Sessions are kept on disk for /resume.
 */
#define _GNU_SOURCE
#include <cjson/cJSON.h>
#include <ctype.h>
#include <curl/curl.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdatomic.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/resource.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include "sx.h"

#define MAX_STEPS 12
#define TOOL_TIMEOUT_S 300
#define TOOL_OUT_MAX 32000

typedef void (*sx_event_cb)(const char *json);
typedef char *(*sx_request_cb)(const char *json);

typedef struct job {
    char *text, *image;
    struct job *next;
} job;

typedef struct ev {
    char *json;
    struct ev *next;
} ev;

typedef struct {
    char name[128], desc[200], path[4096];
} ucmd;

extern char **environ;

static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t g_emit_mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cv = PTHREAD_COND_INITIALIZER;
static pthread_once_t g_curl_once = PTHREAD_ONCE_INIT;
static int g_init, g_stop, g_working, g_has_worker, g_gen;
static pthread_t g_worker;
static job *g_jobs;
static ev *g_evh, *g_evt;
static sx_event_cb g_cb;
static sx_request_cb g_perm_cb, g_ask_cb;
static atomic_int g_interrupt;
static pid_t g_tool_pid;
static cJSON *g_hist;
static char g_session[64];
static char *g_model_set, *g_init_model, *g_init_provider;
static long long g_in, g_out, g_total, g_ctx;
static int g_forks, g_tools_off;
static double g_last_cpu = -1, g_last_wall;
static ucmd *g_cmds;
static int g_ncmds;
static __thread int t_gen = -1;

/* True on a worker whose engine was shut down (or restarted) while it was busy. */
static int stale(void)
{
    pthread_mutex_lock(&g_mu);
    int s = t_gen >= 0 && t_gen != g_gen;
    pthread_mutex_unlock(&g_mu);
    return s;
}

static const char *const BUILTIN[][2] = {
    {"/help", "Show the available commands"},
    {"/clear", "Start a new conversation"},
    {"/model", "Show or set the model: /model <name>"},
    {"/profile", "Show, switch or turn off the profile: /profile <name>|off"},
    {"/status", "Show the engine status"},
    {"/cd", "Change the working directory: /cd <dir>"},
    {"/sessions", "List saved sessions"},
    {"/resume", "Resume a saved session: /resume <name>"},
    {"/config", "Show or set a setting: /config KEY[=VALUE]"},
    {"/usage", "Show the token usage of this session"},
};
#define NBUILTIN ((int)(sizeof BUILTIN / sizeof BUILTIN[0]))

/* ---------- small helpers ---------- */

static char *xstrdup(const char *s) { return s ? strdup(s) : NULL; }

static int is_set(const char *s) { return s && *s; }

static double wall_now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (double)ts.tv_sec + ts.tv_nsec / 1e9;
}

static char *cfg_nonempty(const char *key)
{
    char *v = cfg_get(key);
    if (v && !*v) { free(v); v = NULL; }
    return v;
}

static int cfg_true(const char *key, int dflt)
{
    char *v = cfg_nonempty(key);
    if (!v) return dflt;
    int r = !(!strcmp(v, "0") || !strcasecmp(v, "false") || !strcasecmp(v, "off") || !strcasecmp(v, "no"));
    free(v);
    return r;
}

static char *effective_model(void)
{
    pthread_mutex_lock(&g_mu);
    char *m = xstrdup(g_model_set);
    pthread_mutex_unlock(&g_mu);
    if (is_set(m)) return m;
    free(m);
    m = cfg_nonempty("MODEL");
    if (m) return m;
    pthread_mutex_lock(&g_mu);
    m = xstrdup(is_set(g_init_model) ? g_init_model : "default");
    pthread_mutex_unlock(&g_mu);
    return m;
}

static char *effective_provider(void)
{
    pthread_mutex_lock(&g_mu);
    char *p = is_set(g_init_provider) ? strdup(g_init_provider) : NULL;
    pthread_mutex_unlock(&g_mu);
    if (p) return p;
    p = cfg_nonempty("PROVIDER");
    return p ? p : strdup("openai");
}

static int tools_enabled(void)
{
    pthread_mutex_lock(&g_mu);
    int off = g_tools_off;
    pthread_mutex_unlock(&g_mu);
    return !off && cfg_true("TOOLS", 1);
}

/* ---------- events ---------- */

static void emit(const char *type, const char *content)
{
    cJSON *o = cJSON_CreateObject();
    cJSON_AddStringToObject(o, "type", type);
    cJSON_AddStringToObject(o, "content", content ? content : "");
    char *js = cJSON_PrintUnformatted(o);
    cJSON_Delete(o);
    if (!js) return;
    pthread_mutex_lock(&g_emit_mu);
    pthread_mutex_lock(&g_mu);
    sx_event_cb cb = g_cb;
    if (!cb) {
        ev *e = malloc(sizeof *e);
        if (e) {
            e->json = js;
            e->next = NULL;
            if (g_evt) g_evt->next = e;
            else g_evh = e;
            g_evt = e;
            js = NULL;
        }
    }
    pthread_mutex_unlock(&g_mu);
    if (cb) cb(js);
    free(js);
    pthread_mutex_unlock(&g_emit_mu);
}

static void emitf(const char *type, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
static void emitf(const char *type, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    char *s = NULL;
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    va_end(ap);
    emit(type, s ? s : "");
    free(s);
}

static void git_branch(char *out, size_t n)
{
    out[0] = 0;
    char dir[4096];
    if (!getcwd(dir, sizeof dir)) return;
    for (;;) {
        char head[4200];
        snprintf(head, sizeof head, "%s/.git/HEAD", dir);
        FILE *f = fopen(head, "r");
        if (f) {
            char line[512] = "";
            if (fgets(line, sizeof line, f)) {
                line[strcspn(line, "\r\n")] = 0;
                if (!strncmp(line, "ref: refs/heads/", 16)) snprintf(out, n, "%.200s", line + 16);
                else snprintf(out, n, "%.12s", line);
            }
            fclose(f);
            return;
        }
        char *slash = strrchr(dir, '/');
        if (!slash || slash == dir) return;
        *slash = 0;
    }
}

static char *status_json(void)
{
    char *model = effective_model(), *prov = effective_provider(), *prof = cfg_active_profile();
    char *base = cfg_nonempty("OPENAI_BASE_URL");
    cJSON *o = cJSON_CreateObject();
    cJSON_AddStringToObject(o, "model", model);
    cJSON_AddStringToObject(o, "provider", prov);
    cJSON_AddStringToObject(o, "profile", prof ? prof : "");
    cJSON_AddStringToObject(o, "base_url", base ? base : "");
    free(model);
    free(prov);
    free(prof);
    free(base);

    long pages = 0, rss = 0;
    FILE *f = fopen("/proc/self/statm", "r");
    if (f) {
        if (fscanf(f, "%ld %ld", &pages, &rss) != 2) rss = 0;
        fclose(f);
    }
    cJSON_AddNumberToObject(o, "mem_mb", (double)rss * (double)sysconf(_SC_PAGESIZE) / 1048576.0);
    struct rusage ru;
    getrusage(RUSAGE_SELF, &ru);
    double cpu = ru.ru_utime.tv_sec + ru.ru_utime.tv_usec / 1e6 + ru.ru_stime.tv_sec + ru.ru_stime.tv_usec / 1e6;
    double now = wall_now(), pct = 0;
    pthread_mutex_lock(&g_mu);
    if (g_last_cpu >= 0 && now > g_last_wall) pct = 100.0 * (cpu - g_last_cpu) / (now - g_last_wall);
    g_last_cpu = cpu;
    g_last_wall = now;
    pthread_mutex_unlock(&g_mu);
    cJSON_AddNumberToObject(o, "cpu_pct", pct < 0 ? 0 : pct);
    int fds = 0;
    DIR *d = opendir("/proc/self/fd");
    if (d) {
        struct dirent *e;
        while ((e = readdir(d))) if (e->d_name[0] != '.') fds++;
        closedir(d);
        fds--; /* the directory's own descriptor */
    }
    char cwd[4096], branch[256];
    if (!getcwd(cwd, sizeof cwd)) cwd[0] = 0;
    git_branch(branch, sizeof branch);
    int tools = tools_enabled();
    pthread_mutex_lock(&g_mu);
    cJSON_AddStringToObject(o, "session", g_session);
    cJSON_AddNumberToObject(o, "forks", g_forks);
    cJSON_AddNumberToObject(o, "fds", fds);
    cJSON_AddBoolToObject(o, "busy", g_working || g_jobs);
    cJSON_AddNumberToObject(o, "in", (double)g_in);
    cJSON_AddNumberToObject(o, "out", (double)g_out);
    cJSON_AddNumberToObject(o, "total", (double)g_total);
    cJSON_AddNumberToObject(o, "ctx", (double)g_ctx);
    cJSON_AddNumberToObject(o, "messages", g_hist ? cJSON_GetArraySize(g_hist) : 0);
    pthread_mutex_unlock(&g_mu);
    cJSON_AddStringToObject(o, "cwd", cwd);
    cJSON_AddStringToObject(o, "branch", branch);
    cJSON_AddBoolToObject(o, "tools", tools);
    cJSON_AddBoolToObject(o, "thinking", 0);
    cJSON_AddNumberToObject(o, "cache_r", 0);
    cJSON_AddNumberToObject(o, "cache_w", 0);
    cJSON_AddNumberToObject(o, "rl_5h", 0);
    cJSON_AddNumberToObject(o, "rl_7d", 0);
    cJSON_AddNumberToObject(o, "cb_active", 0);
    cJSON_AddNumberToObject(o, "cb_next_sec", -1);
    cJSON_AddNumberToObject(o, "cache_sec", -1);
    char *js = cJSON_PrintUnformatted(o);
    cJSON_Delete(o);
    return js;
}

static void emit_status(void)
{
    char *s = status_json();
    emit("status", s);
    free(s);
}

/* ---------- sessions ---------- */

static void sessions_dir(char *buf, size_t n)
{
    snprintf(buf, n, "%s/.claude/scorpiox-sessions", home_dir());
}

static void new_session_name(void)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(g_session, sizeof g_session, "session_%Y%m%d_%H%M%S", &tm);
}

static void save_session(void)
{
    char dir[4200], path[4400];
    sessions_dir(dir, sizeof dir);
    pthread_mutex_lock(&g_mu);
    if (!g_hist || cJSON_GetArraySize(g_hist) == 0) { pthread_mutex_unlock(&g_mu); return; }
    cJSON *o = cJSON_CreateObject();
    cJSON_AddStringToObject(o, "name", g_session);
    cJSON_AddNumberToObject(o, "updated", (double)time(NULL));
    cJSON_AddItemToObject(o, "messages", cJSON_Duplicate(g_hist, 1));
    snprintf(path, sizeof path, "%s/%s.json", dir, g_session);
    pthread_mutex_unlock(&g_mu);
    char *js = cJSON_PrintUnformatted(o);
    cJSON_Delete(o);
    char parent[4200];
    snprintf(parent, sizeof parent, "%s/.claude", home_dir());
    mkdir(parent, 0755);
    mkdir(dir, 0700);
    FILE *f = js ? fopen(path, "w") : NULL;
    if (f) {
        fputs(js, f);
        fclose(f);
    }
    free(js);
}

static cJSON *read_json_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    sbuf b = {0};
    char buf[65536];
    size_t r;
    while ((r = fread(buf, 1, sizeof buf, f)) > 0) sb_add(&b, buf, r);
    fclose(f);
    cJSON *j = b.data ? cJSON_Parse(b.data) : NULL;
    sb_free(&b);
    return j;
}

static int valid_name(const char *s)
{
    if (!is_set(s) || strlen(s) > 120) return 0;
    for (const char *p = s; *p; p++)
        if (!(isalnum((unsigned char)*p) || *p == '_' || *p == '-' || *p == '.')) return 0;
    return s[0] != '.';
}

/* ---------- HTTP ---------- */

static size_t on_body(char *p, size_t sz, size_t n, void *ud)
{
    sb_add((sbuf *)ud, p, sz * n);
    return sz * n;
}

static int on_progress(void *ud, curl_off_t a, curl_off_t b, curl_off_t c, curl_off_t d)
{
    (void)ud; (void)a; (void)b; (void)c; (void)d;
    return atomic_load(&g_interrupt) ? 1 : 0;
}

static void curl_init_once(void) { curl_global_init(CURL_GLOBAL_DEFAULT); }

/* POSTs body; returns the HTTP status (0 on transport failure with err filled). */
static long http_post(const char *url, const char *key, const char *body, sbuf *resp, char *err, size_t errsz)
{
    CURL *c = curl_easy_init();
    if (!c) { snprintf(err, errsz, "cannot create HTTP client"); return 0; }
    struct curl_slist *h = curl_slist_append(NULL, "Content-Type: application/json");
    if (is_set(key)) {
        char *auth = NULL;
        if (asprintf(&auth, "Authorization: Bearer %s", key) > 0) h = curl_slist_append(h, auth);
        free(auth);
    }
    char cerr[CURL_ERROR_SIZE] = "";
    char *tmo = cfg_nonempty("REQUEST_TIMEOUT");
    long timeout = tmo ? atol(tmo) : 600;
    free(tmo);
    curl_easy_setopt(c, CURLOPT_URL, url);
    curl_easy_setopt(c, CURLOPT_HTTPHEADER, h);
    curl_easy_setopt(c, CURLOPT_POSTFIELDS, body);
    curl_easy_setopt(c, CURLOPT_POSTFIELDSIZE, (long)strlen(body));
    curl_easy_setopt(c, CURLOPT_WRITEFUNCTION, on_body);
    curl_easy_setopt(c, CURLOPT_WRITEDATA, resp);
    curl_easy_setopt(c, CURLOPT_NOPROGRESS, 0L);
    curl_easy_setopt(c, CURLOPT_XFERINFOFUNCTION, on_progress);
    curl_easy_setopt(c, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(c, CURLOPT_CONNECTTIMEOUT, 15L);
    curl_easy_setopt(c, CURLOPT_TIMEOUT, timeout > 0 ? timeout : 600L);
    curl_easy_setopt(c, CURLOPT_ERRORBUFFER, cerr);
    curl_easy_setopt(c, CURLOPT_USERAGENT, "libsx/1.0");
    CURLcode rc = curl_easy_perform(c);
    long code = 0;
    if (rc == CURLE_OK) curl_easy_getinfo(c, CURLINFO_RESPONSE_CODE, &code);
    else if (rc == CURLE_ABORTED_BY_CALLBACK) snprintf(err, errsz, "Interrupted");
    else snprintf(err, errsz, "%s", *cerr ? cerr : curl_easy_strerror(rc));
    curl_slist_free_all(h);
    curl_easy_cleanup(c);
    return code;
}

/* ---------- tools ---------- */

static cJSON *tool_defs(void)
{
    char cwd[4096];
    if (!getcwd(cwd, sizeof cwd)) snprintf(cwd, sizeof cwd, ".");
    char desc[4300];
    snprintf(desc, sizeof desc,
             "Run a shell command with /bin/sh on the user's computer, in the working directory %s. "
             "Returns the combined stdout/stderr and the exit code.", cwd);
    cJSON *arr = cJSON_CreateArray();
    cJSON *t = cJSON_CreateObject(), *f, *p, *props, *req, *x;
    cJSON_AddStringToObject(t, "type", "function");
    f = cJSON_AddObjectToObject(t, "function");
    cJSON_AddStringToObject(f, "name", "Bash");
    cJSON_AddStringToObject(f, "description", desc);
    p = cJSON_AddObjectToObject(f, "parameters");
    cJSON_AddStringToObject(p, "type", "object");
    props = cJSON_AddObjectToObject(p, "properties");
    x = cJSON_AddObjectToObject(props, "command");
    cJSON_AddStringToObject(x, "type", "string");
    cJSON_AddStringToObject(x, "description", "The command line to run");
    req = cJSON_AddArrayToObject(p, "required");
    cJSON_AddItemToArray(req, cJSON_CreateString("command"));
    cJSON_AddItemToArray(arr, t);

    t = cJSON_CreateObject();
    cJSON_AddStringToObject(t, "type", "function");
    f = cJSON_AddObjectToObject(t, "function");
    cJSON_AddStringToObject(f, "name", "AskUser");
    cJSON_AddStringToObject(f, "description", "Ask the user a question and wait for the answer.");
    p = cJSON_AddObjectToObject(f, "parameters");
    cJSON_AddStringToObject(p, "type", "object");
    props = cJSON_AddObjectToObject(p, "properties");
    x = cJSON_AddObjectToObject(props, "question");
    cJSON_AddStringToObject(x, "type", "string");
    x = cJSON_AddObjectToObject(props, "options");
    cJSON_AddStringToObject(x, "type", "array");
    cJSON_AddStringToObject(cJSON_AddObjectToObject(x, "items"), "type", "string");
    req = cJSON_AddArrayToObject(p, "required");
    cJSON_AddItemToArray(req, cJSON_CreateString("question"));
    cJSON_AddItemToArray(arr, t);
    return arr;
}

/* Whether the host's answer denies; a JSON denial's "reason" goes to *reason (a copy) when asked for. */
static int deny_answer(const char *r, char **reason)
{
    if (!r) return 1;
    while (isspace((unsigned char)*r)) r++;
    if (*r == '{') {
        cJSON *j = cJSON_Parse(r);
        int deny = 0;
        if (j) {
            cJSON *a = cJSON_GetObjectItem(j, "allow");
            if (!a) a = cJSON_GetObjectItem(j, "approved");
            cJSON *d = cJSON_GetObjectItem(j, "decision");
            if (!d) d = cJSON_GetObjectItem(j, "result");
            if (!d) d = cJSON_GetObjectItem(j, "action");
            if (cJSON_IsBool(a)) deny = cJSON_IsFalse(a);
            else if (cJSON_IsString(d)) deny = deny_answer(d->valuestring, NULL);
            cJSON *why = cJSON_GetObjectItem(j, "reason");
            if (deny && reason && cJSON_IsString(why) && *why->valuestring) *reason = strdup(why->valuestring);
            cJSON_Delete(j);
        }
        return deny;
    }
    static const char *no[] = {"deny", "denied", "no", "n", "reject", "false", "0", "cancel", "block"};
    for (size_t i = 0; i < sizeof no / sizeof no[0]; i++) {
        size_t l = strlen(no[i]);
        if (!strncasecmp(r, no[i], l) && !isalnum((unsigned char)r[l])) return 1;
    }
    return !*r;
}

/* Asks the host; on a denial with a reason, *reason gets a copy of it for the model. */
static int ask_permission(const char *tool, const char *command, char **reason)
{
    if (!cfg_true("PERMISSIONS_BASH", 1)) return 1;
    pthread_mutex_lock(&g_mu);
    sx_request_cb cb = g_perm_cb;
    pthread_mutex_unlock(&g_mu);
    if (!cb) return 0;
    char cwd[4096];
    if (!getcwd(cwd, sizeof cwd)) cwd[0] = 0;
    cJSON *o = cJSON_CreateObject();
    cJSON_AddStringToObject(o, "tool", tool);
    cJSON_AddStringToObject(o, "command", command);
    cJSON_AddStringToObject(o, "cwd", cwd);
    char *js = cJSON_PrintUnformatted(o);
    cJSON_Delete(o);
    char *r = cb(js);
    free(js);
    int ok = !deny_answer(r, reason);
    free(r);
    return ok;
}

static char *run_bash(const char *command, int *exit_code)
{
    int pout[2];
    *exit_code = -1;
    if (pipe2(pout, O_CLOEXEC) != 0) return strdup("cannot create pipe");
    posix_spawn_file_actions_t fa;
    posix_spawnattr_t at;
    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_addopen(&fa, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_adddup2(&fa, pout[1], 1);
    posix_spawn_file_actions_adddup2(&fa, pout[1], 2);
    posix_spawnattr_init(&at);
    posix_spawnattr_setflags(&at, POSIX_SPAWN_SETPGROUP);
    posix_spawnattr_setpgroup(&at, 0);
    const char *argv[] = {"/bin/sh", "-c", command, NULL};
    pid_t pid;
    int rc = posix_spawn(&pid, "/bin/sh", &fa, &at, (char *const *)argv, environ);
    posix_spawn_file_actions_destroy(&fa);
    posix_spawnattr_destroy(&at);
    close(pout[1]);
    if (rc != 0) { close(pout[0]); return strdup("cannot start /bin/sh"); }
    pthread_mutex_lock(&g_mu);
    g_tool_pid = pid;
    g_forks++;
    pthread_mutex_unlock(&g_mu);
    sbuf out = {0};
    double deadline = wall_now() + TOOL_TIMEOUT_S;
    int killed = 0;
    char buf[8192];
    for (;;) {
        struct pollfd p = {pout[0], POLLIN, 0};
        int n = poll(&p, 1, 200);
        if (n > 0) {
            ssize_t r = read(pout[0], buf, sizeof buf);
            if (r <= 0) break;
            if (out.len < TOOL_OUT_MAX) sb_add(&out, buf, (size_t)r);
        }
        if (!killed && (atomic_load(&g_interrupt) || wall_now() > deadline)) {
            kill(-pid, SIGKILL);
            killed = 1;
        }
    }
    close(pout[0]);
    int st = 0;
    while (waitpid(pid, &st, 0) < 0 && errno == EINTR) {}
    pthread_mutex_lock(&g_mu);
    g_tool_pid = 0;
    pthread_mutex_unlock(&g_mu);
    *exit_code = WIFEXITED(st) ? WEXITSTATUS(st) : 128 + (WIFSIGNALED(st) ? WTERMSIG(st) : 0);
    if (out.len >= TOOL_OUT_MAX) sb_add(&out, "\n[output truncated]", 19);
    if (killed && !atomic_load(&g_interrupt)) sb_add(&out, "\n[timed out]", 12);
    char *s = out.data ? out.data : strdup("");
    return s;
}

/* Runs one tool call; returns the text handed back to the model (malloc'd). */
static char *run_tool(const char *name, const char *args_json)
{
    cJSON *args = cJSON_Parse(args_json ? args_json : "{}");
    char *result = NULL;
    if (!strcmp(name, "Bash")) {
        cJSON *c = cJSON_GetObjectItem(args, "command");
        const char *cmd = cJSON_IsString(c) ? c->valuestring : NULL;
        char *why = NULL;
        if (!is_set(cmd)) result = strdup("error: missing command");
        else if (!ask_permission("Bash", cmd, &why) || stale() || atomic_load(&g_interrupt)) {
            if (stale() || atomic_load(&g_interrupt)) { free(why); cJSON_Delete(args); return strdup("Interrupted"); }
            emitf("info", "Permission denied: %s", cmd);
            if (asprintf(&result, "The user denied permission to run this command.%s%s", why ? " Reason: " : "", why ? why : "") < 0) result = NULL;
            free(why);
        } else {
            emit("bash_start", cmd);
            int code;
            char *out = run_bash(cmd, &code);
            emit("bash_output", out);
            emitf("bash_done", "%d", code);
            if (asprintf(&result, "%s\n[exit code %d]", out, code) < 0) result = NULL;
            emitf("tool_result", "%s%s[exit code %d]", out, *out && out[strlen(out) - 1] != '\n' ? "\n" : "", code);
            free(out);
        }
    } else if (!strcmp(name, "AskUser")) {
        cJSON *q = cJSON_GetObjectItem(args, "question");
        pthread_mutex_lock(&g_mu);
        sx_request_cb cb = g_ask_cb;
        pthread_mutex_unlock(&g_mu);
        if (!cJSON_IsString(q)) result = strdup("error: missing question");
        else if (!cb) result = strdup("No user is available to answer.");
        else {
            /* The host's ask-user dialog reads {"questions":[{"text","options"}]}. */
            cJSON *ro = cJSON_CreateObject(), *qo = cJSON_CreateObject();
            cJSON_AddStringToObject(qo, "text", q->valuestring);
            cJSON *opts = cJSON_GetObjectItem(args, "options");
            if (cJSON_IsArray(opts)) cJSON_AddItemToObject(qo, "options", cJSON_Duplicate(opts, 1));
            cJSON_AddItemToArray(cJSON_AddArrayToObject(ro, "questions"), qo);
            char *req = cJSON_PrintUnformatted(ro);
            cJSON_Delete(ro);
            char *ans = cb(req);
            free(req);
            result = strdup(is_set(ans) ? ans : "The user did not answer.");
            free(ans);
            emit("tool_result", result);
        }
    } else {
        if (asprintf(&result, "error: unknown tool %s", name) < 0) result = NULL;
    }
    cJSON_Delete(args);
    return result ? result : strdup("");
}

/* ---------- a conversation turn ---------- */

static cJSON *user_message(const char *text, const char *image, char *err, size_t errsz)
{
    cJSON *m = cJSON_CreateObject();
    cJSON_AddStringToObject(m, "role", "user");
    if (!is_set(image)) {
        cJSON_AddStringToObject(m, "content", text ? text : "");
        return m;
    }
    FILE *f = fopen(image, "rb");
    if (!f) { snprintf(err, errsz, "cannot open image %s: %s", image, strerror(errno)); cJSON_Delete(m); return NULL; }
    sbuf raw = {0};
    char buf[65536];
    size_t r;
    while ((r = fread(buf, 1, sizeof buf, f)) > 0) sb_add(&raw, buf, r);
    fclose(f);
    const char *ext = strrchr(image, '.');
    const char *mime = "image/png";
    if (ext && (!strcasecmp(ext, ".jpg") || !strcasecmp(ext, ".jpeg"))) mime = "image/jpeg";
    else if (ext && !strcasecmp(ext, ".gif")) mime = "image/gif";
    else if (ext && !strcasecmp(ext, ".webp")) mime = "image/webp";
    else if (ext && !strcasecmp(ext, ".bmp")) mime = "image/bmp";
    static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    size_t hl = strlen(mime) + 13, olen = hl + (raw.len + 2) / 3 * 4;
    char *url = malloc(olen + 1);
    if (!url) { sb_free(&raw); cJSON_Delete(m); return NULL; }
    size_t j = (size_t)sprintf(url, "data:%s;base64,", mime);
    const unsigned char *s = (const unsigned char *)raw.data;
    for (size_t i = 0; i < raw.len; i += 3) {
        unsigned v = (unsigned)s[i] << 16 | (i + 1 < raw.len ? (unsigned)s[i + 1] << 8 : 0) | (i + 2 < raw.len ? s[i + 2] : 0);
        url[j++] = b64[v >> 18 & 63];
        url[j++] = b64[v >> 12 & 63];
        url[j++] = i + 1 < raw.len ? b64[v >> 6 & 63] : '=';
        url[j++] = i + 2 < raw.len ? b64[v & 63] : '=';
    }
    url[j] = 0;
    sb_free(&raw);
    cJSON *parts = cJSON_AddArrayToObject(m, "content");
    cJSON *t = cJSON_CreateObject();
    cJSON_AddStringToObject(t, "type", "text");
    cJSON_AddStringToObject(t, "text", text ? text : "");
    cJSON_AddItemToArray(parts, t);
    cJSON *im = cJSON_CreateObject();
    cJSON_AddStringToObject(im, "type", "image_url");
    cJSON_AddStringToObject(cJSON_AddObjectToObject(im, "image_url"), "url", url);
    cJSON_AddItemToArray(parts, im);
    free(url);
    return m;
}

static char *endpoint_url(const char *base)
{
    size_t n = strlen(base);
    while (n && base[n - 1] == '/') n--;
    char *u = NULL;
    if (n >= 17 && !strncmp(base + n - 17, "/chat/completions", 17)) {
        if (asprintf(&u, "%.*s", (int)n, base) < 0) u = NULL;
    } else if (asprintf(&u, "%.*s/chat/completions", (int)n, base) < 0) u = NULL;
    return u;
}

static char *error_text(long code, const char *body)
{
    char *msg = NULL;
    cJSON *j = body ? cJSON_Parse(body) : NULL;
    cJSON *e = j ? cJSON_GetObjectItem(j, "error") : NULL;
    const char *m = NULL;
    if (cJSON_IsString(e)) m = e->valuestring;
    else if (e && cJSON_IsString(cJSON_GetObjectItem(e, "message"))) m = cJSON_GetObjectItem(e, "message")->valuestring;
    if (m) { if (asprintf(&msg, "HTTP %ld: %s", code, m) < 0) msg = NULL; }
    else if (asprintf(&msg, "HTTP %ld: %.300s", code, body ? body : "") < 0) msg = NULL;
    cJSON_Delete(j);
    return msg;
}

static void do_turn(job *jb)
{
    char err[1024] = "";
    atomic_store(&g_interrupt, 0);
    char *prov = effective_provider();
    char *base = cfg_nonempty("OPENAI_BASE_URL");
    char *key = cfg_nonempty("OPENAI_API_KEY");
    char *sys = cfg_nonempty("SYSTEM_PROMPT");
    char *url = NULL;
    int snapshot;
    cJSON *um = user_message(jb->text, jb->image, err, sizeof err);
    pthread_mutex_lock(&g_mu);
    snapshot = cJSON_GetArraySize(g_hist);
    if (um) cJSON_AddItemToArray(g_hist, um);
    pthread_mutex_unlock(&g_mu);
    if (!um) goto fail;
    if (!base) {
        snprintf(err, sizeof err,
                 "No endpoint configured for provider '%s': set OPENAI_BASE_URL (and OPENAI_API_KEY, MODEL) "
                 "in the active profile or the environment.", prov);
        goto fail;
    }
    url = endpoint_url(base);
    int steps = 0;
    for (;;) {
        if (atomic_load(&g_interrupt)) { snprintf(err, sizeof err, "Interrupted"); goto fail; }
        if (++steps > MAX_STEPS) {
            emitf("info", "Stopped after %d tool steps.", MAX_STEPS);
            break;
        }
        char *model = effective_model();
        int with_tools = tools_enabled();
        long code = 0;
        sbuf resp = {0};
        for (int attempt = 0; attempt < 2; attempt++) {
            cJSON *req = cJSON_CreateObject();
            cJSON_AddStringToObject(req, "model", model);
            cJSON *msgs = cJSON_AddArrayToObject(req, "messages");
            if (sys) {
                cJSON *s = cJSON_CreateObject();
                cJSON_AddStringToObject(s, "role", "system");
                cJSON_AddStringToObject(s, "content", sys);
                cJSON_AddItemToArray(msgs, s);
            }
            pthread_mutex_lock(&g_mu);
            cJSON *m;
            cJSON_ArrayForEach(m, g_hist) cJSON_AddItemToArray(msgs, cJSON_Duplicate(m, 1));
            pthread_mutex_unlock(&g_mu);
            cJSON_AddBoolToObject(req, "stream", 0);
            if (with_tools) cJSON_AddItemToObject(req, "tools", tool_defs());
            char *mt = cfg_nonempty("MAX_TOKENS");
            if (mt && atoi(mt) > 0) cJSON_AddNumberToObject(req, "max_tokens", atoi(mt));
            free(mt);
            char *body = cJSON_PrintUnformatted(req);
            cJSON_Delete(req);
            sb_free(&resp);
            err[0] = 0;
            code = body ? http_post(url, key, body, &resp, err, sizeof err) : 0;
            free(body);
            if (attempt == 0 && code >= 400 && code < 500 && with_tools && !atomic_load(&g_interrupt)) {
                with_tools = 0;
                continue;
            }
            if (attempt == 1 && code == 200) {
                pthread_mutex_lock(&g_mu);
                g_tools_off = 1;
                pthread_mutex_unlock(&g_mu);
                emit("info", "The endpoint does not accept tool definitions; continuing without tools.");
            }
            break;
        }
        free(model);
        if (stale()) { sb_free(&resp); goto out; }
        if (code == 0) { sb_free(&resp); goto fail; }
        if (code != 200) {
            char *m = error_text(code, resp.data);
            snprintf(err, sizeof err, "%s", m ? m : "request failed");
            free(m);
            sb_free(&resp);
            goto fail;
        }
        cJSON *doc = resp.data ? cJSON_Parse(resp.data) : NULL;
        sb_free(&resp);
        cJSON *choice = doc ? cJSON_GetArrayItem(cJSON_GetObjectItem(doc, "choices"), 0) : NULL;
        cJSON *msg = choice ? cJSON_GetObjectItem(choice, "message") : NULL;
        if (!msg) {
            snprintf(err, sizeof err, "The endpoint returned no message");
            cJSON_Delete(doc);
            goto fail;
        }
        cJSON *usage = cJSON_GetObjectItem(doc, "usage");
        if (usage) {
            long long pi = (long long)cJSON_GetNumberValue(cJSON_GetObjectItem(usage, "prompt_tokens"));
            long long co = (long long)cJSON_GetNumberValue(cJSON_GetObjectItem(usage, "completion_tokens"));
            long long to = (long long)cJSON_GetNumberValue(cJSON_GetObjectItem(usage, "total_tokens"));
            if (pi < 0) pi = 0;
            if (co < 0) co = 0;
            if (to <= 0) to = pi + co;
            pthread_mutex_lock(&g_mu);
            g_in += pi;
            g_out += co;
            g_total += to;
            g_ctx = pi + co;
            pthread_mutex_unlock(&g_mu);
            emitf("usage", "Tokens: in %lld, out %lld, total %lld", pi, co, to);
        }
        cJSON *reason = cJSON_GetObjectItem(msg, "reasoning_content");
        if (cJSON_IsString(reason) && is_set(reason->valuestring)) emit("thinking", reason->valuestring);
        cJSON *content = cJSON_GetObjectItem(msg, "content");
        const char *text = cJSON_IsString(content) ? content->valuestring : NULL;
        cJSON *calls = cJSON_GetObjectItem(msg, "tool_calls");
        int ncalls = cJSON_IsArray(calls) ? cJSON_GetArraySize(calls) : 0;
        cJSON *am = cJSON_CreateObject();
        cJSON_AddStringToObject(am, "role", "assistant");
        if (text) cJSON_AddStringToObject(am, "content", text);
        else cJSON_AddNullToObject(am, "content");
        if (ncalls) cJSON_AddItemToObject(am, "tool_calls", cJSON_Duplicate(calls, 1));
        pthread_mutex_lock(&g_mu);
        cJSON_AddItemToArray(g_hist, am);
        pthread_mutex_unlock(&g_mu);
        int has_text = 0;
        for (const char *p = text; p && *p; p++) if (!isspace((unsigned char)*p)) { has_text = 1; break; }
        if (has_text) emit("assistant", text);
        if (!ncalls) { cJSON_Delete(doc); break; }
        cJSON *tc;
        int n = 0;
        cJSON_ArrayForEach(tc, calls) {
            cJSON *fn = cJSON_GetObjectItem(tc, "function");
            cJSON *nm = fn ? cJSON_GetObjectItem(fn, "name") : NULL;
            cJSON *ar = fn ? cJSON_GetObjectItem(fn, "arguments") : NULL;
            cJSON *id = cJSON_GetObjectItem(tc, "id");
            const char *name = cJSON_IsString(nm) ? nm->valuestring : "?";
            char *args = cJSON_IsString(ar) ? strdup(ar->valuestring) : (ar ? cJSON_PrintUnformatted(ar) : strdup("{}"));
            cJSON *pa = cJSON_Parse(args ? args : "{}");
            cJSON *pc = pa ? cJSON_GetObjectItem(pa, "command") : NULL;
            char *shown = !strcmp(name, "Bash") && cJSON_IsString(pc) ? strdup(pc->valuestring)
                                                                        : (pa ? cJSON_PrintUnformatted(pa) : xstrdup(args));
            emitf("tool_call", "%s: %s", name, shown ? shown : "");
            free(shown);
            cJSON_Delete(pa);
            char *res = atomic_load(&g_interrupt) ? strdup("Interrupted") : run_tool(name, args);
            free(args);
            if (stale()) { free(res); cJSON_Delete(doc); goto out; }
            char idbuf[32];
            snprintf(idbuf, sizeof idbuf, "call_%d", n++);
            cJSON *tm = cJSON_CreateObject();
            cJSON_AddStringToObject(tm, "role", "tool");
            cJSON_AddStringToObject(tm, "tool_call_id", cJSON_IsString(id) ? id->valuestring : idbuf);
            cJSON_AddStringToObject(tm, "name", name);
            cJSON_AddStringToObject(tm, "content", res);
            free(res);
            pthread_mutex_lock(&g_mu);
            cJSON_AddItemToArray(g_hist, tm);
            pthread_mutex_unlock(&g_mu);
        }
        cJSON_Delete(doc);
    }
    char *thr = cfg_nonempty("CONTEXT_CLEAR_THRESHOLD");
    long long limit = thr ? atoll(thr) : 0;
    free(thr);
    pthread_mutex_lock(&g_mu);
    int over = limit > 0 && g_ctx > limit;
    pthread_mutex_unlock(&g_mu);
    save_session();
    if (over) {
        pthread_mutex_lock(&g_mu);
        cJSON_Delete(g_hist);
        g_hist = cJSON_CreateArray();
        g_ctx = 0;
        new_session_name();
        pthread_mutex_unlock(&g_mu);
        emitf("info", "Context passed %lld tokens; a new conversation was started.", limit);
    }
    goto out;
fail:
    if (stale()) goto out;
    pthread_mutex_lock(&g_mu);
    while (cJSON_GetArraySize(g_hist) > snapshot) cJSON_DeleteItemFromArray(g_hist, snapshot);
    pthread_mutex_unlock(&g_mu);
    emit("error", err[0] ? err : "request failed");
out:
    free(url);
    free(prov);
    free(base);
    free(key);
    free(sys);
}

static void job_free(job *j)
{
    free(j->text);
    free(j->image);
    free(j);
}

/* Drops every queued job; the caller holds g_mu. */
static void drop_jobs_locked(void)
{
    while (g_jobs) {
        job *j = g_jobs;
        g_jobs = j->next;
        job_free(j);
    }
}

static void *worker(void *arg)
{
    int gen = (int)(intptr_t)arg;
    t_gen = gen;
    pthread_mutex_lock(&g_mu);
    for (;;) {
        while (!g_stop && gen == g_gen && !g_jobs) pthread_cond_wait(&g_cv, &g_mu);
        if (g_stop || gen != g_gen) break;
        job *jb = g_jobs;
        g_jobs = jb->next;
        g_working = 1;
        pthread_mutex_unlock(&g_mu);
        do_turn(jb);
        job_free(jb);
        if (stale()) return NULL;
        pthread_mutex_lock(&g_mu);
        g_working = 0;
        int more = g_jobs != NULL;
        pthread_mutex_unlock(&g_mu);
        if (!more) emit("done", "");
        emit_status();
        pthread_mutex_lock(&g_mu);
    }
    pthread_mutex_unlock(&g_mu);
    return NULL;
}

static int enqueue(const char *text, const char *image)
{
    if (!text) return -2;
    job *jb = calloc(1, sizeof *jb);
    if (!jb) return -3;
    jb->text = strdup(text);
    jb->image = xstrdup(is_set(image) ? image : NULL);
    pthread_mutex_lock(&g_mu);
    if (!g_init) {
        pthread_mutex_unlock(&g_mu);
        job_free(jb);
        return -1;
    }
    job **pp = &g_jobs;
    while (*pp) pp = &(*pp)->next;
    *pp = jb;
    pthread_cond_signal(&g_cv);
    pthread_mutex_unlock(&g_mu);
    emit("user", text);
    return 0;
}

/* ---------- exported API ---------- */

static void stop_engine(void)
{
    pthread_mutex_lock(&g_mu);
    int had = g_has_worker;
    g_stop = 1;
    atomic_store(&g_interrupt, 1);
    if (g_tool_pid > 0) kill(-g_tool_pid, SIGKILL);
    g_gen++;
    pthread_cond_broadcast(&g_cv);
    pthread_mutex_unlock(&g_mu);
    int joined = 1;
    if (had) {
        /* a worker blocked in a host dialog callback is left to finish on its own */
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        ts.tv_sec += 15;
        if (pthread_timedjoin_np(g_worker, NULL, &ts) != 0) {
            pthread_detach(g_worker);
            joined = 0;
        }
    }
    if (joined) save_session();
    pthread_mutex_lock(&g_mu);
    g_has_worker = 0;
    g_working = 0;
    drop_jobs_locked();
    if (joined) {
        cJSON_Delete(g_hist);
        g_hist = NULL;
    }
    g_init = 0;
    pthread_mutex_unlock(&g_mu);
}

void sx_set_exe_dir(const char *path) { cfg_set_exe_dir(path); }

int sx_init(const char *repo, const char *model, const char *provider)
{
    pthread_once(&g_curl_once, curl_init_once);
    if (g_init) stop_engine();
    char *sd = cfg_nonempty("STARTUP_DIR");
    struct stat st;
    if (sd && stat(sd, &st) == 0 && S_ISDIR(st.st_mode)) {
        if (chdir(sd) != 0) {}
    } else if (is_set(repo) && stat(repo, &st) == 0 && S_ISDIR(st.st_mode)) {
        if (chdir(repo) != 0) {}
    }
    free(sd);
    pthread_mutex_lock(&g_mu);
    free(g_init_model);
    free(g_init_provider);
    g_init_model = xstrdup(model);
    g_init_provider = xstrdup(provider);
    g_hist = cJSON_CreateArray(); /* a worker left running by stop_engine keeps the old one */
    new_session_name();
    g_in = g_out = g_total = g_ctx = 0;
    g_tools_off = 0;
    g_forks = 0;
    g_stop = 0;
    atomic_store(&g_interrupt, 0);
    if (pthread_create(&g_worker, NULL, worker, (void *)(intptr_t)g_gen) != 0) {
        cJSON_Delete(g_hist);
        g_hist = NULL;
        pthread_mutex_unlock(&g_mu);
        return -1;
    }
    g_has_worker = 1;
    g_init = 1;
    pthread_mutex_unlock(&g_mu);
    char *base = cfg_nonempty("OPENAI_BASE_URL");
    if (!base) emit("info", "No endpoint configured yet: set OPENAI_BASE_URL in the active profile.");
    free(base);
    emit_status();
    return 0;
}

void sx_set_model(const char *model)
{
    pthread_mutex_lock(&g_mu);
    free(g_model_set);
    g_model_set = is_set(model) ? strdup(model) : NULL;
    int init = g_init;
    pthread_mutex_unlock(&g_mu);
    if (init) emit_status();
}

int sx_send(const char *message) { return enqueue(message, NULL); }

int sx_send_image(const char *message, const char *image_path)
{
    if (!is_set(image_path) || access(image_path, R_OK) != 0) return -4;
    return enqueue(message, image_path);
}

char *sx_recv(void)
{
    pthread_mutex_lock(&g_mu);
    ev *e = g_evh;
    char *js = NULL;
    if (e) {
        g_evh = e->next;
        if (!g_evh) g_evt = NULL;
        js = e->json;
        free(e);
    }
    pthread_mutex_unlock(&g_mu);
    return js;
}

void sx_free(void *p) { free(p); }

char *sx_host_strdup(const char *s) { return xstrdup(s); }

int sx_is_busy(void)
{
    pthread_mutex_lock(&g_mu);
    int b = g_working || g_jobs != NULL;
    pthread_mutex_unlock(&g_mu);
    return b;
}

void sx_shutdown(void)
{
    stop_engine();
    pthread_mutex_lock(&g_mu);
    g_cb = NULL;
    g_perm_cb = g_ask_cb = NULL;
    while (g_evh) {
        ev *e = g_evh;
        g_evh = e->next;
        free(e->json);
        free(e);
    }
    g_evt = NULL;
    free(g_model_set);
    g_model_set = NULL;
    pthread_mutex_unlock(&g_mu);
}

void sx_set_callback(sx_event_cb cb)
{
    pthread_mutex_lock(&g_emit_mu);
    pthread_mutex_lock(&g_mu);
    g_cb = cb;
    ev *pending = cb ? g_evh : NULL;
    if (cb) g_evh = g_evt = NULL;
    pthread_mutex_unlock(&g_mu);
    while (pending) {
        ev *e = pending;
        pending = e->next;
        cb(e->json);
        free(e->json);
        free(e);
    }
    pthread_mutex_unlock(&g_emit_mu);
}

void sx_set_permission_callback(sx_request_cb cb)
{
    pthread_mutex_lock(&g_mu);
    g_perm_cb = cb;
    pthread_mutex_unlock(&g_mu);
}

void sx_set_askuser_callback(sx_request_cb cb)
{
    pthread_mutex_lock(&g_mu);
    g_ask_cb = cb;
    pthread_mutex_unlock(&g_mu);
}

int sx_interrupt(void)
{
    pthread_mutex_lock(&g_mu);
    int busy = g_working || g_jobs;
    drop_jobs_locked();
    if (g_working) {
        atomic_store(&g_interrupt, 1);
        if (g_tool_pid > 0) kill(-g_tool_pid, SIGKILL);
    }
    pthread_mutex_unlock(&g_mu);
    return busy ? 0 : 1;
}

char *sx_getcwd(void)
{
    return getcwd(NULL, 0);
}

int sx_chdir(const char *path)
{
    if (!is_set(path) || chdir(path) != 0) return -1;
    if (g_init) emit_status();
    return 0;
}

char *sx_config_get_value(const char *key) { return cfg_get(key); }

int sx_config_save_value_to(const char *key, const char *value, int level) { return cfg_save(key, value, level); }

int sx_config_refresh(void)
{
    if (g_init) emit_status();
    return 0;
}

/* ---------- slash commands ---------- */

static void scan_cmd_dir(const char *dir)
{
    DIR *d = opendir(dir);
    if (!d) return;
    struct dirent *e;
    while ((e = readdir(d))) {
        size_t n = strlen(e->d_name);
        if (n < 4 || strcasecmp(e->d_name + n - 3, ".md") || e->d_name[0] == '.') continue;
        char name[128];
        snprintf(name, sizeof name, "/%.*s", (int)(n - 3 > 120 ? 120 : n - 3), e->d_name);
        int dup = 0;
        for (int i = 0; i < NBUILTIN; i++) if (!strcasecmp(BUILTIN[i][0], name)) dup = 1;
        for (int i = 0; i < g_ncmds; i++) if (!strcasecmp(g_cmds[i].name, name)) dup = 1;
        if (dup) continue;
        ucmd *nc = realloc(g_cmds, sizeof(ucmd) * (size_t)(g_ncmds + 1));
        if (!nc) break;
        g_cmds = nc;
        ucmd *c = &g_cmds[g_ncmds++];
        snprintf(c->name, sizeof c->name, "%s", name);
        snprintf(c->path, sizeof c->path, "%s/%s", dir, e->d_name);
        c->desc[0] = 0;
        FILE *f = fopen(c->path, "r");
        char line[512];
        while (f && fgets(line, sizeof line, f)) {
            char *p = line;
            while (*p == '#' || isspace((unsigned char)*p)) p++;
            p[strcspn(p, "\r\n")] = 0;
            if (*p && strcmp(p, "---")) { snprintf(c->desc, sizeof c->desc, "%.190s", p); break; }
        }
        if (f) fclose(f);
    }
    closedir(d);
}

int sx_slashcmd_reload_commands(void)
{
    pthread_mutex_lock(&g_mu);
    free(g_cmds);
    g_cmds = NULL;
    g_ncmds = 0;
    char dir[4200], cwd[4096];
    if (getcwd(cwd, sizeof cwd)) {
        snprintf(dir, sizeof dir, "%s/.claude/commands", cwd);
        scan_cmd_dir(dir);
    }
    snprintf(dir, sizeof dir, "%s/.claude/commands", home_dir());
    scan_cmd_dir(dir);
    int n = NBUILTIN + g_ncmds;
    pthread_mutex_unlock(&g_mu);
    return n;
}

static pthread_once_t g_cmd_once = PTHREAD_ONCE_INIT;
static void cmds_once(void) { sx_slashcmd_reload_commands(); }

int sx_slashcmd_count(void)
{
    pthread_once(&g_cmd_once, cmds_once);
    pthread_mutex_lock(&g_mu);
    int n = NBUILTIN + g_ncmds;
    pthread_mutex_unlock(&g_mu);
    return n;
}

static char *cmd_list(const char *prefix)
{
    pthread_once(&g_cmd_once, cmds_once);
    char word[128] = "";
    if (prefix) {
        while (*prefix == '/' || isspace((unsigned char)*prefix)) prefix++;
        size_t n = strcspn(prefix, " \t");
        snprintf(word, sizeof word, "%.*s", (int)(n > 120 ? 120 : n), prefix);
    }
    size_t wl = strlen(word);
    cJSON *arr = cJSON_CreateArray();
    pthread_mutex_lock(&g_mu);
    for (int i = 0; i < NBUILTIN + g_ncmds; i++) {
        const char *name = i < NBUILTIN ? BUILTIN[i][0] : g_cmds[i - NBUILTIN].name;
        const char *desc = i < NBUILTIN ? BUILTIN[i][1] : g_cmds[i - NBUILTIN].desc;
        if (wl && strncasecmp(name + 1, word, wl)) continue;
        cJSON *o = cJSON_CreateObject();
        cJSON_AddStringToObject(o, "name", name);
        cJSON_AddStringToObject(o, "description", desc);
        cJSON_AddBoolToObject(o, "custom", i >= NBUILTIN);
        cJSON_AddItemToArray(arr, o);
    }
    pthread_mutex_unlock(&g_mu);
    char *js = cJSON_PrintUnformatted(arr);
    cJSON_Delete(arr);
    return js;
}

char *sx_slashcmd_list(void) { return cmd_list(NULL); }

char *sx_slashcmd_suggest(const char *prefix) { return cmd_list(prefix); }

char *sx_profile_list(void)
{
    char dir[4200];
    snprintf(dir, sizeof dir, "%s/.claude/scorpiox-env", home_dir());
    char *active = cfg_active_profile();
    cJSON *arr = cJSON_CreateArray();
    struct dirent **list = NULL;
    int n = scandir(dir, &list, NULL, alphasort);
    for (int i = 0; i < n; i++) {
        const char *f = list[i]->d_name;
        size_t l = strlen(f);
        if (l > 4 && !strcasecmp(f + l - 4, ".txt") && f[0] != '.') {
            char name[256], path[4500];
            snprintf(name, sizeof name, "%.*s", (int)(l - 4 > 250 ? 250 : l - 4), f);
            snprintf(path, sizeof path, "%s/%s", dir, f);
            cJSON *o = cJSON_CreateObject();
            cJSON_AddStringToObject(o, "name", name);
            cJSON_AddStringToObject(o, "path", path);
            cJSON_AddBoolToObject(o, "active", active && !strcmp(active, name));
            char *prov = file_get(path, "PROVIDER"), *model = file_get(path, "MODEL");
            cJSON_AddStringToObject(o, "provider", prov ? prov : "");
            cJSON_AddStringToObject(o, "model", model ? model : "");
            free(prov);
            free(model);
            cJSON_AddItemToArray(arr, o);
        }
        free(list[i]);
    }
    free(list);
    free(active);
    char *js = cJSON_PrintUnformatted(arr);
    cJSON_Delete(arr);
    return js;
}

char *sx_profile_active(void) { return cfg_active_profile(); }

typedef struct {
    char name[128];
    double mtime;
} sess_ent;

static int sess_cmp(const void *a, const void *b)
{
    double x = ((const sess_ent *)a)->mtime, y = ((const sess_ent *)b)->mtime;
    return x < y ? 1 : x > y ? -1 : 0;
}

char *sx_session_list(void)
{
    char dir[4200];
    sessions_dir(dir, sizeof dir);
    DIR *d = opendir(dir);
    sess_ent *v = NULL;
    int n = 0;
    struct dirent *e;
    while (d && (e = readdir(d))) {
        size_t l = strlen(e->d_name);
        if (l < 6 || strcmp(e->d_name + l - 5, ".json") || e->d_name[0] == '.') continue;
        char path[4500];
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        struct stat st;
        if (stat(path, &st) != 0) continue;
        sess_ent *nv = realloc(v, sizeof(sess_ent) * (size_t)(n + 1));
        if (!nv) break;
        v = nv;
        snprintf(v[n].name, sizeof v[n].name, "%.*s", (int)(l - 5 > 120 ? 120 : l - 5), e->d_name);
        v[n].mtime = (double)st.st_mtime;
        n++;
    }
    if (d) closedir(d);
    if (n > 1) qsort(v, (size_t)n, sizeof *v, sess_cmp);
    cJSON *arr = cJSON_CreateArray();
    for (int i = 0; i < n; i++) {
        char path[4500];
        snprintf(path, sizeof path, "%s/%s.json", dir, v[i].name);
        cJSON *j = read_json_file(path);
        cJSON *msgs = j ? cJSON_GetObjectItem(j, "messages") : NULL;
        const char *title = "";
        cJSON *m;
        cJSON_ArrayForEach(m, msgs) {
            cJSON *r = cJSON_GetObjectItem(m, "role"), *c = cJSON_GetObjectItem(m, "content");
            if (cJSON_IsString(r) && !strcmp(r->valuestring, "user")) {
                if (cJSON_IsString(c)) title = c->valuestring;
                else if (cJSON_IsArray(c)) {
                    cJSON *t = cJSON_GetObjectItem(cJSON_GetArrayItem(c, 0), "text");
                    if (cJSON_IsString(t)) title = t->valuestring;
                }
                break;
            }
        }
        char tbuf[100];
        snprintf(tbuf, sizeof tbuf, "%.80s", title);
        cJSON *o = cJSON_CreateObject();
        cJSON_AddStringToObject(o, "name", v[i].name);
        cJSON_AddStringToObject(o, "path", path);
        cJSON_AddNumberToObject(o, "modified", v[i].mtime);
        cJSON_AddNumberToObject(o, "messages", msgs ? cJSON_GetArraySize(msgs) : 0);
        cJSON_AddStringToObject(o, "title", tbuf);
        cJSON_AddItemToArray(arr, o);
        cJSON_Delete(j);
    }
    free(v);
    char *js = cJSON_PrintUnformatted(arr);
    cJSON_Delete(arr);
    return js;
}

static void trim_in_place(char *s)
{
    size_t n = strlen(s);
    while (n && isspace((unsigned char)s[n - 1])) s[--n] = 0;
    char *p = s;
    while (isspace((unsigned char)*p)) p++;
    memmove(s, p, strlen(p) + 1);
}

static int run_custom(const ucmd *c, const char *args)
{
    FILE *f = fopen(c->path, "r");
    if (!f) return -1;
    sbuf b = {0}, out = {0};
    char buf[8192];
    size_t r;
    while ((r = fread(buf, 1, sizeof buf, f)) > 0) sb_add(&b, buf, r);
    fclose(f);
    const char *p = b.data ? b.data : "";
    int used = 0;
    for (const char *q; (q = strstr(p, "$ARGUMENTS")); p = q + 10) {
        sb_add(&out, p, (size_t)(q - p));
        sb_add(&out, args, strlen(args));
        used = 1;
    }
    sb_add(&out, p, strlen(p));
    if (!used && *args) {
        sb_add(&out, "\n\n", 2);
        sb_add(&out, args, strlen(args));
    }
    int rc = enqueue(out.data ? out.data : "", NULL);
    sb_free(&b);
    sb_free(&out);
    return rc == 0 ? 0 : -1;
}

int sx_slashcmd_exec(const char *command)
{
    if (!command) return -1;
    char *line = strdup(command);
    if (!line) return -1;
    trim_in_place(line);
    char *cmd = line;
    while (*cmd == '/') cmd++;
    char *args = cmd + strcspn(cmd, " \t");
    if (*args) *args++ = 0;
    trim_in_place(args);
    int rc = 0;
    if (!strcasecmp(cmd, "help")) {
        char *js = cmd_list(NULL);
        cJSON *arr = cJSON_Parse(js), *o;
        free(js);
        sbuf s = {0};
        sb_add(&s, "Commands:", 9);
        cJSON_ArrayForEach(o, arr) {
            char l[512];
            int n = snprintf(l, sizeof l, "\n%s - %s", cJSON_GetObjectItem(o, "name")->valuestring,
                             cJSON_GetObjectItem(o, "description")->valuestring);
            sb_add(&s, l, (size_t)(n < (int)sizeof l ? n : (int)sizeof l - 1));
        }
        cJSON_Delete(arr);
        emit("info", s.data);
        sb_free(&s);
    } else if (!strcasecmp(cmd, "clear") || !strcasecmp(cmd, "new")) {
        sx_interrupt();
        save_session();
        pthread_mutex_lock(&g_mu);
        cJSON_Delete(g_hist);
        g_hist = cJSON_CreateArray();
        g_in = g_out = g_total = g_ctx = 0;
        new_session_name();
        pthread_mutex_unlock(&g_mu);
        emit("clear", "");
        emit_status();
    } else if (!strcasecmp(cmd, "model")) {
        if (*args) {
            sx_set_model(args);
            emitf("info", "Model set to %s", args);
        } else {
            char *m = effective_model();
            emitf("info", "Model: %s", m);
            free(m);
        }
        emit_status();
    } else if (!strcasecmp(cmd, "profile")) {
        if (!*args) {
            char *a = cfg_active_profile();
            emitf("info", "Active profile: %s", a ? a : "(none)");
            free(a);
        } else if (!strcasecmp(args, "off") || !strcasecmp(args, "none")) {
            rc = cfg_set_active_profile(NULL);
            emit("info", rc == 0 ? "Profile turned off." : "Could not update the user settings file.");
        } else {
            char p[4300];
            profile_path(args, p, sizeof p);
            if (!valid_name(args) || access(p, R_OK) != 0) {
                emitf("error", "No such profile: %s", args);
                rc = -2;
            } else {
                rc = cfg_set_active_profile(args);
                pthread_mutex_lock(&g_mu);
                g_tools_off = 0;
                pthread_mutex_unlock(&g_mu);
                if (rc == 0) emitf("info", "Profile switched to %s", args);
                else emit("error", "Could not update the user settings file.");
            }
        }
        emit_status();
    } else if (!strcasecmp(cmd, "status")) {
        char *s = status_json();
        emit("info", s);
        free(s);
        emit_status();
    } else if (!strcasecmp(cmd, "cd")) {
        const char *dest = *args ? args : home_dir();
        if (chdir(dest) != 0) { emitf("error", "cd %s: %s", dest, strerror(errno)); rc = -2; }
        else {
            char *c = getcwd(NULL, 0);
            emitf("info", "Working directory: %s", c ? c : dest);
            free(c);
        }
        emit_status();
    } else if (!strcasecmp(cmd, "sessions")) {
        char *js = sx_session_list();
        cJSON *arr = cJSON_Parse(js), *o;
        free(js);
        sbuf s = {0};
        sb_add(&s, "Saved sessions:", 15);
        int k = 0;
        cJSON_ArrayForEach(o, arr) {
            if (k++ >= 20) break;
            char l[400];
            int n = snprintf(l, sizeof l, "\n%s (%d messages) %s", cJSON_GetObjectItem(o, "name")->valuestring,
                             (int)cJSON_GetNumberValue(cJSON_GetObjectItem(o, "messages")),
                             cJSON_GetObjectItem(o, "title")->valuestring);
            sb_add(&s, l, (size_t)(n < (int)sizeof l ? n : (int)sizeof l - 1));
        }
        if (!k) sb_add(&s, " none", 5);
        cJSON_Delete(arr);
        emit("info", s.data);
        sb_free(&s);
    } else if (!strcasecmp(cmd, "resume") || !strcasecmp(cmd, "r")) {
        if (!*args) emit("resume_picker", "");
        else {
            char dir[4200], path[4500];
            sessions_dir(dir, sizeof dir);
            snprintf(path, sizeof path, "%s/%s.json", dir, args);
            cJSON *j = valid_name(args) ? read_json_file(path) : NULL;
            cJSON *msgs = j ? cJSON_DetachItemFromObject(j, "messages") : NULL;
            cJSON_Delete(j);
            if (!cJSON_IsArray(msgs)) {
                cJSON_Delete(msgs);
                emitf("error", "No such session: %s", args);
                rc = -2;
            } else {
                sx_interrupt();
                pthread_mutex_lock(&g_mu);
                cJSON_Delete(g_hist);
                g_hist = msgs;
                snprintf(g_session, sizeof g_session, "%s", args);
                int n = cJSON_GetArraySize(g_hist);
                pthread_mutex_unlock(&g_mu);
                emitf("info", "Resumed %s (%d messages)", args, n);
                emit_status();
            }
        }
    } else if (!strcasecmp(cmd, "config")) {
        char *eq = strchr(args, '=');
        if (!*args) { emit("error", "usage: /config KEY[=VALUE]"); rc = -2; }
        else if (eq) {
            *eq = 0;
            trim_in_place(args);
            char *val = eq + 1;
            trim_in_place(val);
            rc = cfg_save(args, val, 2);
            if (rc == 0) emitf("info", "%s saved to the user settings", args);
            else emitf("error", "Could not save %s", args);
            emit_status();
        } else {
            char *v = cfg_get(args);
            emitf("info", "%s=%s", args, v ? v : "(unset)");
            free(v);
        }
    } else if (!strcasecmp(cmd, "usage")) {
        pthread_mutex_lock(&g_mu);
        long long a = g_in, b = g_out, c = g_total, x = g_ctx;
        pthread_mutex_unlock(&g_mu);
        emitf("usage", "Session tokens: in %lld, out %lld, total %lld (context %lld)", a, b, c, x);
    } else {
        pthread_once(&g_cmd_once, cmds_once);
        char want[140];
        snprintf(want, sizeof want, "/%.130s", cmd);
        ucmd found;
        int have = 0;
        pthread_mutex_lock(&g_mu);
        for (int i = 0; i < g_ncmds; i++)
            if (!strcasecmp(g_cmds[i].name, want)) { found = g_cmds[i]; have = 1; break; }
        pthread_mutex_unlock(&g_mu);
        if (have) rc = run_custom(&found, args);
        else {
            emitf("error", "Unknown command: /%s (try /help)", cmd);
            rc = -1;
        }
    }
    free(line);
    return rc;
}
