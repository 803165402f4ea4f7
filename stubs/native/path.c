/* Stand-in for the accounting application's database engine and the Windows ini API: maps a
   Windows-style path (drive letter, backslashes, any case) onto the files that exist here. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include "ace.h"

/* Resolves the components from p on below res; each may match several names that differ only
   in case, so the first choice that leads to an existing path wins. */
static int resolve(char *res, size_t n, char *p)
{
    char *e = strchr(p, '/'), base[4096], cand[8192];
    struct stat st; DIR *dir; struct dirent *de; int ok = 0;
    if (!*p) return stat(*res ? res : ".", &st) == 0;
    if (e) *e = 0;
    snprintf(base, sizeof base, "%s", res);
    const char *sep = (*base && base[strlen(base) - 1] != '/') ? "/" : "";
    snprintf(res, n, "%s%s%s", base, sep, p);
    if (!stat(res, &st) && resolve(res, n, e ? e + 1 : "")) ok = 1;
    else if ((dir = opendir(*base ? base : "."))) {
        while (!ok && (de = readdir(dir)))
            if (!strcasecmp(de->d_name, p) && strcmp(de->d_name, p)) {
                snprintf(cand, sizeof cand, "%s%s%s", base, sep, de->d_name);
                snprintf(res, n, "%s", cand);
                ok = resolve(res, n, e ? e + 1 : "");
            }
        closedir(dir);
    }
    if (!ok) {                                    /* nothing exists: keep the name as given */
        snprintf(res, n, "%s%s%s", base, sep, p);
        if (e) { strncat(res, "/", n - strlen(res) - 1); strncat(res, e + 1, n - strlen(res) - 1); }
    }
    if (e) *e = '/';
    return ok;
}

int mappath(const char *in, char *out, size_t n)
{
    char buf[4096], res[4096] = "";
    size_t j = 0;
    if (!in) in = "";
    if (isalpha((unsigned char)in[0]) && in[1] == ':') in += 2;
    for (; *in && j < sizeof buf - 1; in++) {
        char c = *in == '\\' ? '/' : *in;
        if (c == '/' && j && buf[j - 1] == '/') continue;
        buf[j++] = c;
    }
    buf[j] = 0;
    if (j > 1 && buf[j - 1] == '/') buf[--j] = 0;
    char *p = buf;
    if (*p == '/') { strcpy(res, "/"); p++; }
    int ok = resolve(res, sizeof res, p);
    char *last = strrchr(buf, '/');
    if (!ok && last && last > buf) {              /* a new file: map its folder, keep its name */
        *last = 0;
        mappath(buf, res, sizeof res);
        snprintf(out, n, "%s/%s", res, last + 1);
    } else snprintf(out, n, "%s", res);
    return ok;
}
