/*
 * Stand-in for the kernel32 private-profile functions that PelriRio.Utils.IMJini imports
 * (GetPrivateProfileInt, GetPrivateProfileString, WritePrivateProfileString, GetLastError),
 * for running the tests under Mono on Linux. Strings are UTF-8 (Mono's marshalling of
 * IMJini's default ANSI strings). Works on a plain INI file: "[section]" lines and
 * "key=value" lines; section and key names compare without case. Backslashes in the
 * file name are read as '/'. Mapped to "kernel32.dll" by PelriRio.dll.config (<dllmap>).
 */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static int last_error;

static char *fix_path(const char *file)
{
    char *p = strdup(file ? file : "");
    for (char *c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

static char *read_file(const char *file)
{
    char *path = fix_path(file);
    FILE *f = fopen(path, "rb");
    free(path);
    if (!f) return strdup("");
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    return buf;
}

static char *trim(char *s, char *end)
{
    while (s < end && isspace((unsigned char)*s)) s++;
    while (end > s && isspace((unsigned char)end[-1])) end--;
    *end = 0;
    return s;
}

/* Is the line [s,e) the header of section app? */
static int is_section(const char *s, const char *e, const char **name, size_t *len)
{
    while (s < e && isspace((unsigned char)*s)) s++;
    if (s >= e || *s != '[') return 0;
    const char *c = memchr(s, ']', e - s);
    if (!c) return 0;
    *name = s + 1;
    *len = c - s - 1;
    return 1;
}

/* Finds the value of app/key in text; copies it to out (malloc'd). Returns 1 if found. */
static int find_value(const char *text, const char *app, const char *key, char **out)
{
    int in = 0;
    const char *s = text;
    while (*s) {
        const char *e = strchr(s, '\n');
        if (!e) e = s + strlen(s);
        const char *name; size_t len;
        if (is_section(s, e, &name, &len)) {
            in = strlen(app) == len && strncasecmp(name, app, len) == 0;
        } else if (in) {
            const char *eq = memchr(s, '=', e - s);
            if (eq) {
                char *line = strndup(s, e - s);
                char *k = trim(line, line + (eq - s));
                if (strcasecmp(k, key) == 0) {
                    char *v = line + (eq - s) + 1;
                    *out = strdup(trim(v, v + strlen(v)));
                    free(line);
                    return 1;
                }
                free(line);
            }
        }
        s = *e ? e + 1 : e;
    }
    return 0;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char *text = read_file(file);
    char *val = NULL;
    if (!app || !key || !find_value(text, app, key, &val)) val = strdup(def ? def : "");
    free(text);
    int n = (int)strlen(val);
    if (size <= 0) { free(val); return 0; }
    if (n > size - 1) n = size - 1;
    memcpy(ret, val, n);
    ret[n] = 0;
    free(val);
    return n;
}

int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char *text = read_file(file);
    char *val = NULL;
    int ret = def;
    if (app && key && find_value(text, app, key, &val)) {
        ret = atoi(val);
        free(val);
    }
    free(text);
    return ret;
}

/* key NULL deletes the section, value NULL deletes the key; all NULL does nothing. */
int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    if (!app) return 1;
    char *text = read_file(file);
    size_t cap = strlen(text) + strlen(app) + (key ? strlen(key) : 0) + (value ? strlen(value) : 0) + 16;
    char *outbuf = malloc(cap);
    char *o = outbuf;
    int in = 0, seen = 0, done = 0;
    const char *s = text;
    while (*s) {
        const char *e = strchr(s, '\n');
        const char *next = e ? e + 1 : s + strlen(s);
        if (!e) e = next;
        const char *name; size_t len;
        int keep = 1;
        if (is_section(s, e, &name, &len)) {
            if (in && !done && key && value) { o += sprintf(o, "%s=%s\n", key, value); done = 1; }
            in = strlen(app) == len && strncasecmp(name, app, len) == 0;
            if (in) { seen = 1; keep = key != NULL; }
        } else if (in) {
            const char *eq = memchr(s, '=', e - s);
            keep = key != NULL;
            if (eq && key) {
                char *line = strndup(s, eq - s);
                char *k = trim(line, line + (eq - s));
                if (strcasecmp(k, key) == 0) {
                    keep = 0;
                    if (value && !done) { o += sprintf(o, "%s=%s\n", key, value); done = 1; }
                }
                free(line);
            }
        }
        if (keep) {
            memcpy(o, s, next - s);
            o += next - s;
            if (next == e && e > s) *o++ = '\n';
        }
        s = next;
    }
    if (key && value && !done) {
        if (!seen) o += sprintf(o, "[%s]\n", app);
        o += sprintf(o, "%s=%s\n", key, value);
    }
    *o = 0;
    free(text);
    char *path = fix_path(file);
    FILE *f = fopen(path, "wb");
    free(path);
    if (!f) { last_error = errno; free(outbuf); return 0; }
    fwrite(outbuf, 1, strlen(outbuf), f);
    fclose(f);
    free(outbuf);
    return 1;
}

int GetLastError(void)
{
    return last_error;
}
