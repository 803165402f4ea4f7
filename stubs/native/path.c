/* Stand-in for the accounting application's database engine and the Windows ini API: maps a
   Windows-style path (drive letter, backslashes, any case) onto the files that exist here. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include "ace.h"

int mappath(const char *in, char *out, size_t n)
{
    char buf[4096], res[4096] = "", cand[8192];
    size_t j = 0; int ok = 1; struct stat st;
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
    while (*p) {
        char *e = strchr(p, '/');
        if (e) *e = 0;
        snprintf(cand, sizeof cand, "%s%s%s", res, (*res && res[strlen(res) - 1] != '/') ? "/" : "", p);
        if (ok && stat(cand, &st) != 0) {
            DIR *dir = opendir(*res ? res : ".");
            struct dirent *de; ok = 0;
            while (dir && (de = readdir(dir)))
                if (!strcasecmp(de->d_name, p)) {
                    snprintf(cand, sizeof cand, "%s%s%s", res, (*res && res[strlen(res) - 1] != '/') ? "/" : "", de->d_name);
                    ok = 1; break;
                }
            if (dir) closedir(dir);
        }
        snprintf(res, sizeof res, "%s", cand);
        if (!e) break;
        p = e + 1;
    }
    snprintf(out, n, "%s", res);
    return ok && stat(res, &st) == 0;
}
