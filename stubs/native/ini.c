/* Stand-in for the Windows ini API (kernel32 GetPrivateProfileString) read by the accounting
   folder library: sections and keys are case-insensitive, the default is given when missing. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include "ace.h"

static char *trim(char *s)
{
    size_t n;
    while (isspace((unsigned char)*s)) s++;
    n = strlen(s);
    while (n && isspace((unsigned char)s[n - 1])) s[--n] = 0;
    return s;
}

EXPORT int GetPrivateProfileString(const char *sec, const char *key, const char *def, char *buf, int size, const char *file)
{
    char path[4096], line[4096], val[4096], *v = NULL;
    int in = 0, n;
    FILE *f;
    if (!buf || size <= 0) return 0;
    snprintf(val, sizeof val, "%s", def ? def : "");
    mappath(file, path, sizeof path);
    if (sec && key && (f = fopen(path, "r"))) {
        while (!v && fgets(line, sizeof line, f)) {
            char *s = trim(line), *eq;
            if (!strncmp(s, "\xEF\xBB\xBF", 3)) s = trim(s + 3);
            if (*s == '[') {
                char *e = strchr(s, ']');
                if (e) *e = 0;
                in = !strcasecmp(trim(s + 1), sec);
            } else if (in && *s != ';' && (eq = strchr(s, '='))) {
                *eq = 0;
                if (!strcasecmp(trim(s), key)) {
                    v = trim(eq + 1);
                    n = strlen(v);
                    if (n >= 2 && (*v == '"' || *v == '\'') && v[n - 1] == *v) { v[n - 1] = 0; v++; }
                    snprintf(val, sizeof val, "%s", v);
                }
            }
        }
        fclose(f);
    }
    if (!v) { n = strlen(val); while (n && val[n - 1] == ' ') val[--n] = 0; }
    n = strlen(val);
    if (n > size - 1) n = size - 1;
    memcpy(buf, val, n);
    buf[n] = 0;
    return n;
}
