#ifndef SX_H
#define SX_H
#include "../common/proc.h"

HIDDEN void cfg_set_exe_dir(const char *dir);
HIDDEN const char *home_dir(void);
HIDDEN char *file_get(const char *path, const char *key);
HIDDEN int file_set(const char *path, const char *key, const char *value);
HIDDEN void tier_path(int level, char *buf, size_t n);
HIDDEN void profile_path(const char *name, char *buf, size_t n);
HIDDEN char *cfg_active_profile(void);
HIDDEN int cfg_set_active_profile(const char *name);
/* Layered lookup (malloc'd value or NULL): env, project, active profile, user, global, default, built-in. */
HIDDEN char *cfg_get(const char *key);
HIDDEN int cfg_save(const char *key, const char *value, int level);
#endif
