/* Stand-in for the accounting application's database engine (the native library DbClass
   P/Invokes): dBase III tables (.dbf), index tags whose key expressions live in a
   "<table>.tags" text file beside the table (TAG<TAB>KEY<TAB>FOR<TAB>OPTIONS per line; keys are
   computed from the live rows when used), navigation, seek, scopes, filters and Locate.
   Error codes are this stand-in's own except 5072 (table read-only), which DbClass tests. */
#include <ctype.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include "ace.h"

#define E_BUF 5005      /* buffer too small */
#define E_HANDLE 5018   /* unknown or wrong kind of handle */
#define E_NOREC 5022    /* no current record (EOF) */
#define E_NAME 5041     /* no such field or index tag */
#define E_VALUE 5044    /* value does not fit or is no valid date */
#define E_EXPR 5056     /* expression not understood */
#define E_FILE 6001     /* file missing or unreadable */
#define E_RO 5072       /* table is read-only */

enum { K_CONN = 1, K_TABLE, K_INDEX };
typedef struct { int n, gen[4], *rec; char **key; int *kl; } ord;
typedef struct {
    int kind, tab, rec, eof, bof, opts, aofgen, scl[2], scgen;
    intptr_t user; dbf *d; char alias[64]; node *aof; tagdef *t; char sc[2][256]; ord o;
} obj;

static obj *H; static int nH;
static dbf *files;
static char datefmt[32] = "MM/DD/YYYY";
static int epoch = 1900, showdel = 1, delgen;

#define HBASE 0x1000
static intptr_t hval(int i) { return HBASE + i; }
static obj *get(intptr_t h, int kind)
{
    intptr_t i = h - HBASE;
    if (i < 0 || i >= nH || !H[i].kind || (kind && H[i].kind != kind)) return NULL;
    return &H[i];
}
static int newobj(int kind)
{
    int i;
    for (i = 0; i < nH && H[i].kind; i++) ;
    if (i == nH) { H = realloc(H, (nH + 16) * sizeof *H); memset(H + nH, 0, 16 * sizeof *H); nH += 16; }
    memset(&H[i], 0, sizeof *H);
    H[i].kind = kind;
    return i;
}
/* The table behind a table or index handle. */
static obj *tab(intptr_t h)
{
    obj *o = get(h, 0);
    if (o && o->kind == K_INDEX) o = &H[o->tab];
    if (!o || o->kind != K_TABLE) return NULL;
    if (o->rec > o->d->nrec) { o->rec = 0; o->eof = 1; }    /* table shrank on disk */
    return o;
}

/* Length of a byte array handed over without a terminator, from the runtime's array header just
   before the bytes (bounds NULL, then the length), otherwise up to the first NUL. Field and tag
   names would not need it (they match on the longest name the bytes start with), but an array whose
   length is a multiple of 8 (or is empty) runs straight into the next object's header, and file
   names, key expressions, field lists and conditions would take those bytes in. */
static int blen(const void *v, int max)
{
    const unsigned char *p = v; int n = 0;
    if (!p) return 0;
    if (!((uintptr_t)p & 7) && !*(void *const *)(p - 16) && *(const uint32_t *)(p - 8) <= (uint32_t)max)
        max = *(const uint32_t *)(p - 8);
    while (n < max && p[n]) n++;
    return n;
}
static char *bstr(const void *p, int max, char *out)
{
    int n = blen(p, max);
    memcpy(out, p ? p : "", n); out[n] = 0;
    return out;
}
static void copyout(void *dst, const void *src, int n, int32_t *len) { memcpy(dst, src, n); if (n < *len) ((char *)dst)[n] = 0; *len = n; }

/* ---- files ---- */

/* The index definition file of a table: its path with ".tags" for the extension. */
static void tagsfile(const char *path, char *out, size_t n)
{
    char *s;
    snprintf(out, n, "%s", path);
    if ((s = strrchr(out, '.')) && !strchr(s, '/')) *s = 0;
    strncat(out, ".tags", n - strlen(out) - 1);
}

static void stamp(dbf *d) { struct stat st; if (!fstat(d->fd, &st)) { d->mt = st.st_mtime; d->sz = st.st_size; } d->gen++; }

static void parsetag(dbf *d, tagdef *t)
{
    xfree(t->k); xfree(t->c);
    t->k = xparse(t->expr, d);
    t->c = *t->cond ? xparse(t->cond, d) : NULL;
}
static tagdef *mktag(dbf *d, const char *name, const char *expr, const char *cond, unsigned opts)
{
    tagdef *t = calloc(1, sizeof *t);
    snprintf(t->name, sizeof t->name, "%s", name);
    t->expr = strdup(expr); t->cond = strdup(cond ? cond : ""); t->opts = opts;
    parsetag(d, t);
    if (!t->k || (*t->cond && !t->c)) fprintf(stderr, "ace stand-in: tag %s of %s: expression not understood\n", name, d->path);
    return t;
}
static void freetag(tagdef *t) { if (t) { xfree(t->k); xfree(t->c); free(t->expr); free(t->cond); free(t); } }

static void loadtags(dbf *d)
{
    char p[4200], line[4096]; FILE *f;
    tagsfile(d->path, p, sizeof p);
    if (!(f = fopen(p, "r"))) return;
    while (fgets(line, sizeof line, f)) {
        char *c[4] = { line, "", "", "0" }, *s = line;
        line[strcspn(line, "\r\n")] = 0;
        for (int i = 1; i < 4 && (s = strchr(s, '\t')); i++) { *s++ = 0; c[i] = s; }
        if (!*c[0]) continue;
        d->tags = realloc(d->tags, (d->ntags + 1) * sizeof *d->tags);
        d->tags[d->ntags++] = mktag(d, c[0], c[1], c[2], strtoul(c[3], NULL, 10));
    }
    fclose(f);
}

static int savetags(dbf *d)
{
    char p[4200]; FILE *f;
    tagsfile(d->path, p, sizeof p);
    if (!(f = fopen(p, "w"))) return -1;
    for (int i = 0; i < d->ntags; i++) fprintf(f, "%s\t%s\t%s\t%u\n", d->tags[i]->name, d->tags[i]->expr, d->tags[i]->cond, d->tags[i]->opts);
    return fclose(f);
}

static void unload(dbf *d) { free(d->f); free(d->data); d->f = NULL; d->data = NULL; }

static int load(dbf *d)
{
    unsigned char h[32]; struct stat st; int off = 1;
    unload(d);
    if (pread(d->fd, h, 32, 0) != 32 || fstat(d->fd, &st)) return -1;
    d->nrec = h[4] | h[5] << 8 | h[6] << 16 | (unsigned)h[7] << 24;
    d->hdrlen = h[8] | h[9] << 8; d->reclen = h[10] | h[11] << 8;
    d->nf = (d->hdrlen - 33) / 32;
    if (d->nf < 0 || d->reclen < 1) return -1;
    if ((off_t)d->hdrlen + (off_t)d->nrec * d->reclen > st.st_size) d->nrec = (st.st_size - d->hdrlen) / d->reclen;
    d->f = calloc(d->nf + 1, sizeof *d->f);
    for (int i = 0; i < d->nf; i++) {
        unsigned char fd[32];
        if (pread(d->fd, fd, 32, 32 + 32 * i) != 32 || fd[0] == 0x0d) { d->nf = i; break; }
        memcpy(d->f[i].name, fd, 11); d->f[i].name[11] = 0;
        d->f[i].type = toupper(fd[11]); d->f[i].len = fd[16]; d->f[i].dec = fd[17];
        if (d->f[i].type == 'C') { d->f[i].len += fd[17] << 8; d->f[i].dec = 0; }
        d->f[i].off = off; off += d->f[i].len;
    }
    d->data = malloc((size_t)d->nrec * d->reclen + 1);
    if (pread(d->fd, d->data, (size_t)d->nrec * d->reclen, d->hdrlen) < 0) return -1;
    d->mt = st.st_mtime; d->sz = st.st_size; d->gen++;
    if (!d->tags) loadtags(d);
    else for (int i = 0; i < d->ntags; i++) parsetag(d, d->tags[i]);
    return 0;
}

static dbf *dopen(const char *path)
{
    dbf *d; struct stat st;
    for (d = files; d; d = d->next)
        if (!strcmp(d->path, path)) {
            if (!stat(path, &st) && (st.st_mtime != d->mt || st.st_size != d->sz)) load(d);  /* changed outside */
            d->refs++;
            return d;
        }
    d = calloc(1, sizeof *d);
    snprintf(d->path, sizeof d->path, "%s", path);
    d->fd = open(path, O_RDWR);
    if (d->fd < 0) { d->fd = open(path, O_RDONLY); d->ro = 1; }
    if (d->fd < 0 || load(d)) { if (d->fd >= 0) close(d->fd); unload(d); free(d->tags); free(d); return NULL; }
    d->refs = 1; d->next = files; files = d;
    return d;
}

static void dclose(dbf *d)
{
    dbf **pp;
    if (--d->refs > 0) return;
    for (pp = &files; *pp != d; pp = &(*pp)->next) ;
    *pp = d->next;
    close(d->fd); unload(d);
    for (int i = 0; i < d->ntags; i++) freetag(d->tags[i]);
    free(d->tags); free(d);
}

static unsigned char *recp(dbf *d, int r) { return d->data + (size_t)(r - 1) * d->reclen; }
static int putrec(dbf *d, int r)
{
    if (pwrite(d->fd, recp(d, r), d->reclen, d->hdrlen + (off_t)(r - 1) * d->reclen) != d->reclen) return E_FILE;
    stamp(d);
    return 0;
}

/* ---- order of visible rows: physical for a table handle, key order for an index handle ---- */

static int visible(obj *t, int r)
{
    unsigned char *p = recp(t->d, r);
    return (showdel || p[0] != '*') && xtrue(t->aof, t->d, p);
}
static int reckey(obj *ix, int r, char *out)
{
    val v; xeval(ix->t->k, H[ix->tab].d, recp(H[ix->tab].d, r), &v);
    return keystr(&v, out);
}
static int kcmp(const char *a, int al, const char *b, int bl, int n) /* a padded with blanks, over n */
{
    for (int i = 0; i < n; i++) {
        int x = i < al ? (unsigned char)a[i] : ' ', y = i < bl ? (unsigned char)b[i] : ' ';
        if (x != y) return x - y;
    }
    return 0;
}
static ord *sorting;
static int ecmp(int i, const char *k, int kl, int r)   /* entry i against (key, recno) in index order */
{
    int c = kcmp(sorting->key[i], sorting->kl[i], k, kl, sorting->kl[i] > kl ? sorting->kl[i] : kl);
    return c ? c : sorting->rec[i] - r;
}
static int qcmp(const void *a, const void *b)
{
    int i = *(const int *)a, j = *(const int *)b;
    return ecmp(i, sorting->key[j], sorting->kl[j], sorting->rec[j]);
}

static ord *order(obj *t, obj *ix)
{
    obj *c = ix ? ix : t; ord *o = &c->o; dbf *d = t->d;
    int g[4] = { d->gen, t->aofgen, delgen, ix ? ix->scgen : 0 }, n = 0;
    if (o->rec && !memcmp(o->gen, g, sizeof g)) return o;
    for (int i = 0; i < o->n && o->key; i++) free(o->key[i]);
    free(o->rec); free(o->key); free(o->kl);
    o->rec = malloc((d->nrec + 1) * sizeof *o->rec); o->key = NULL; o->kl = NULL;
    if (ix) { o->key = malloc((d->nrec + 1) * sizeof *o->key); o->kl = malloc((d->nrec + 1) * sizeof *o->kl); }
    for (int r = 1; r <= d->nrec; r++) {
        char k[VMAX + 32]; int kl = 0;
        if (!visible(t, r)) continue;
        if (ix) {
            const char *lo = ix->sc[0], *hi = ix->sc[1]; int ll = ix->scl[0], hl = ix->scl[1];
            if (ix->t->c && !xtrue(ix->t->c, d, recp(d, r))) continue;
            kl = reckey(ix, r, k);
            if (ll && hl && kcmp(lo, ll, hi, hl, ll > hl ? ll : hl) > 0) { lo = ix->sc[1]; hi = ix->sc[0]; ll = ix->scl[1]; hl = ix->scl[0]; }
            if ((ll && kcmp(k, kl, lo, ll, ll) < 0) || (hl && kcmp(k, kl, hi, hl, hl) > 0)) continue;
            o->key[n] = malloc(kl + 1); memcpy(o->key[n], k, kl); o->kl[n] = kl;
        }
        o->rec[n++] = r;
    }
    o->n = n;
    if (ix && n) {
        int *idx = malloc(n * sizeof *idx), *rec = malloc(n * sizeof *rec), *kl = malloc(n * sizeof *kl), m = 0;
        char **key = malloc(n * sizeof *key);
        sorting = o;
        for (int i = 0; i < n; i++) idx[i] = i;
        qsort(idx, n, sizeof *idx, qcmp);
        for (int i = 0; i < n; i++) {
            int j = idx[i];
            if ((ix->t->opts & 1) && m && kl[m - 1] == o->kl[j] && !memcmp(key[m - 1], o->key[j], kl[m - 1])) { free(o->key[j]); continue; }
            rec[m] = o->rec[j]; key[m] = o->key[j]; kl[m++] = o->kl[j];
        }
        free(idx); free(o->rec); free(o->key); free(o->kl);
        o->rec = rec; o->key = key; o->kl = kl; o->n = m;
    }
    memcpy(o->gen, g, sizeof g);
    return o;
}

/* Position of the current record in the order; *exact tells whether it is in it. */
static int findpos(obj *t, obj *ix, ord *o, int *exact)
{
    char k[VMAX + 32]; int kl, i;
    *exact = 0;
    if (!t->rec) return o->n;
    for (i = 0; i < o->n; i++) if (o->rec[i] == t->rec) { *exact = 1; return i; }
    if (!ix) { for (i = 0; i < o->n && o->rec[i] < t->rec; i++) ; return i; }
    kl = reckey(ix, t->rec, k);
    sorting = o;
    for (i = 0; i < o->n && ecmp(i, k, kl, t->rec) < 0; i++) ;
    return i;
}

static void place(obj *t, ord *o, int i)
{
    t->eof = t->bof = 0;
    if (!o->n) { t->rec = 0; t->eof = t->bof = 1; }
    else if (i >= o->n) { t->rec = 0; t->eof = 1; }
    else if (i < 0) { t->rec = o->rec[0]; t->bof = 1; }
    else t->rec = o->rec[i];
}

static int nav(intptr_t h, obj **pt, obj **pix)
{
    obj *o = get(h, 0);
    if (!o || o->kind == K_CONN) return E_HANDLE;
    *pix = o->kind == K_INDEX ? o : NULL;
    *pt = tab(h);
    return 0;
}

/* ---- handles and settings ---- */

EXPORT int AdsSetDateFormat(const unsigned char *fmt) { bstr(fmt, 20, datefmt); return 0; }
EXPORT int AdsSetEpoch(int c) { epoch = c; return 0; }
EXPORT int AdsShowDeleted(int b) { showdel = b != 0; delgen++; return 0; }
EXPORT int AdsCacheOpenCursors(int n) { (void)n; return 0; }
EXPORT int AdsEnableEncryption(intptr_t h, const char *pw) { (void)pw; return tab(h) ? 0 : E_HANDLE; }
EXPORT int AdsIsTableEncrypted(intptr_t h, unsigned char *b) { if (!tab(h)) return E_HANDLE; *b = 0; return 0; }
EXPORT int AdsGetVersion(unsigned char *maj, unsigned char *min, unsigned char *letter, unsigned char *desc, unsigned char *dlen)
{
    (void)desc; (void)dlen;
    *maj = 11; *min = 10; *letter = ' ';
    return 0;
}
EXPORT int64_t AdsGetErrorString(intptr_t code, char *buf, intptr_t len) { (void)code; (void)buf; (void)len; return 0; }

EXPORT int AdsConnect26(const char *server, int types, intptr_t *ph)
{
    (void)server; (void)types;
    *ph = hval(newobj(K_CONN));
    return 0;
}

EXPORT int AdsSetHandleLong(intptr_t h, int v) { obj *o = get(h, 0); if (!o) return E_HANDLE; o->user = v; return 0; }
EXPORT int AdsGetHandleLong(intptr_t h, intptr_t *v) { obj *o = get(h, 0); if (!o) return E_HANDLE; *v = o->user; return 0; }

static int opentable(const char *path, const char *alias, int opts, intptr_t *ph)
{
    char real[4096], *s;
    int i; dbf *d;
    if (!mappath(path, real, sizeof real) || !(d = dopen(real))) return E_FILE;
    i = newobj(K_TABLE);
    H[i].d = d; H[i].opts = opts | (d->ro ? 2 : 0); H[i].aofgen = 1;
    if (alias && *alias) snprintf(H[i].alias, sizeof H[i].alias, "%s", alias);
    else {
        s = strrchr(real, '/');
        snprintf(H[i].alias, sizeof H[i].alias, "%s", s ? s + 1 : real);
        if ((s = strrchr(H[i].alias, '.'))) *s = 0;
    }
    place(&H[i], order(&H[i], NULL), 0);
    *ph = hval(i);
    return 0;
}

EXPORT int AdsOpenTable(intptr_t hc, const char *name, const char *alias, int type, int chr, int lock, int rights, int opts, intptr_t *ph)
{
    (void)type; (void)chr; (void)lock; (void)rights;
    if (hc && !get(hc, K_CONN)) return E_HANDLE;
    return opentable(name, alias, opts, ph);
}

static void closeindex(int i)
{
    if (H[i].t && H[i].t->temp) freetag(H[i].t);
    for (int k = 0; k < H[i].o.n && H[i].o.key; k++) free(H[i].o.key[k]);
    free(H[i].o.rec); free(H[i].o.key); free(H[i].o.kl);
    H[i].kind = 0;
}

EXPORT int AdsCloseTable(intptr_t h)
{
    obj *t = get(h, K_TABLE);
    int ti;
    if (!t) return E_HANDLE;
    ti = t - H;
    for (int i = 0; i < nH; i++) if (H[i].kind == K_INDEX && H[i].tab == ti) closeindex(i);
    xfree(t->aof); free(t->o.rec);
    dclose(t->d);
    t->kind = 0;
    return 0;
}

EXPORT int AdsGetTableAlias(intptr_t h, char *buf, int32_t *len)
{
    obj *t = get(h, K_TABLE);
    int n;
    if (!t) return E_HANDLE;
    n = strlen(t->alias);
    if (n > *len) n = *len;
    copyout(buf, t->alias, n, len);
    return 0;
}

/* The full path (the only option DbClass asks for). */
EXPORT int AdsGetTableFilename(intptr_t h, int opt, char *buf, int32_t *len)
{
    obj *t = tab(h); int n;
    (void)opt;
    if (!t) return E_HANDLE;
    n = strlen(t->d->path);
    if (n > *len) return E_BUF;
    copyout(buf, t->d->path, n, len);
    return 0;
}

EXPORT int AdsGetTableOpenOptions(intptr_t h, int32_t *o) { obj *t = tab(h); if (!t) return E_HANDLE; *o = t->opts; return 0; }
EXPORT int AdsLockRecord(intptr_t h, int r) { (void)r; return tab(h) ? 0 : E_HANDLE; }
EXPORT int AdsUnlockTable(intptr_t h) { return tab(h) ? 0 : E_HANDLE; }
EXPORT int AdsGetNumLocks(intptr_t h, int32_t *n) { if (!tab(h)) return E_HANDLE; *n = 0; return 0; }
EXPORT int AdsFlushFileBuffers(intptr_t h) { obj *t = tab(h); if (!t) return E_HANDLE; if (!t->d->ro) fsync(t->d->fd); return 0; }

/* ---- fields ---- */

/* The field a name given as bytes starts with (the longest such), -1 if none, -2 for a bad handle. */
static int field(intptr_t h, const void *name, obj **pt)
{
    if (!(*pt = tab(h))) return -2;
    return fieldnum((*pt)->d, name, blen(name, 63));
}
#define FIELD(h, nm) obj *t; int fi = field(h, nm, &t); if (fi == -2) return E_HANDLE; if (fi < 0) return E_NAME
#define CUR() if (!t->rec) return E_NOREC

EXPORT int AdsGetFieldNum(intptr_t h, const void *name, intptr_t *n) { FIELD(h, name); *n = fi + 1; return 0; }
EXPORT int AdsGetFieldType(intptr_t h, const void *name, intptr_t *type)
{
    FIELD(h, name);
    switch (t->d->f[fi].type) {
    case 'L': *type = 1; break;
    case 'N': case 'F': *type = 2; break;
    case 'D': *type = 3; break;
    default: *type = 4;
    }
    return 0;
}
EXPORT int AdsGetFieldLength(intptr_t h, const void *name, intptr_t *len) { FIELD(h, name); *len = t->d->f[fi].len; return 0; }
EXPORT int AdsGetRecordLength(intptr_t h, int32_t *len) { obj *t = tab(h); if (!t) return E_HANDLE; *len = t->d->reclen; return 0; }

static int fmtdate(const char *ymd, char *out)
{
    int n = strlen(datefmt), blank = 1;
    for (int i = 0; i < 8; i++) if (ymd[i] != ' ' && ymd[i]) blank = 0;
    for (int i = 0; i < n; ) {
        char c = toupper(datefmt[i]); int run = 0;
        while (toupper(datefmt[i + run]) == c) run++;
        if (blank && (c == 'D' || c == 'M' || c == 'Y')) memset(out + i, ' ', run);
        else if (c == 'D') memcpy(out + i, ymd + 6, 2);
        else if (c == 'M') memcpy(out + i, ymd + 4, 2);
        else if (c == 'Y') memcpy(out + i, run >= 4 ? ymd : ymd + 2, run >= 4 ? 4 : 2);
        else memset(out + i, blank ? ' ' : datefmt[i], run);
        i += run;
    }
    return n;
}

/* Date text in the current format to YYYYMMDD (8 blanks when empty); -1 when invalid. */
static int parsedate(const char *s, int len, char *ymd)
{
    int part[3] = { 0, 0, 0 }, seen = 0, digits = 0, k = 0, p = 0;
    for (int i = 0; datefmt[i] && k < 3; ) {
        char c = toupper(datefmt[i]); int run = 0, w = 0, v = 0;
        while (toupper(datefmt[i + run]) == c) run++;
        i += run;
        if (c != 'D' && c != 'M' && c != 'Y') continue;
        while (p < len && s[p] && !isdigit((unsigned char)s[p])) p++;
        while (p < len && w < (c == 'Y' ? 4 : 2) && isdigit((unsigned char)s[p])) { v = v * 10 + s[p++] - '0'; w++; }
        if (w) { seen++; digits += w; }
        part[c == 'D' ? 0 : c == 'M' ? 1 : 2] = c == 'Y' && w <= 2 && w ? (v + epoch / 100 * 100 < epoch ? v + epoch / 100 * 100 + 100 : v + epoch / 100 * 100) : v;
        k++;
    }
    if (!seen) { memset(ymd, ' ', 8); return 0; }
    if (seen < 3 || part[1] < 1 || part[1] > 12 || part[0] < 1 || part[0] > 31 || part[2] < 1) return -1;
    char t[16];
    snprintf(t, sizeof t, "%04d%02d%02d", part[2] % 10000, part[1], part[0]);
    memcpy(ymd, t, 8);
    return 0;
}

EXPORT int AdsGetString(intptr_t h, const void *name, char *buf, int32_t *len, int opt)
{
    char out[VMAX]; int n; fld *f;
    FIELD(h, name); CUR();
    (void)opt;
    f = &t->d->f[fi];
    if (f->type == 'D') n = fmtdate((char *)recp(t->d, t->rec) + f->off, out);
    else { n = f->len; if (n > VMAX) n = VMAX; memcpy(out, recp(t->d, t->rec) + f->off, n); }
    if (n > *len) return E_BUF;
    copyout(buf, out, n, len);
    return 0;
}

EXPORT int AdsGetDouble(intptr_t h, const void *name, double *v)
{
    val x;
    FIELD(h, name); CUR();
    getfield(t->d, recp(t->d, t->rec), fi, &x);
    if (x.t == 'C' || x.t == 'D') { x.s[x.len < VMAX ? x.len : VMAX - 1] = 0; x.n = atof(x.s); }
    *v = x.t == 'L' ? x.l : x.n;
    return 0;
}

EXPORT int AdsGetLogical(intptr_t h, const void *name, intptr_t *v)
{
    val x;
    FIELD(h, name); CUR();
    getfield(t->d, recp(t->d, t->rec), fi, &x);
    *v = x.t == 'L' ? x.l : 0;
    return 0;
}

EXPORT int AdsGetDate(intptr_t h, const void *name, char *buf, intptr_t *len)
{
    char out[64]; int n, cap = *len > 0 && *len < 256 ? (int)*len : (int)strlen(datefmt);
    FIELD(h, name); CUR();
    if (t->d->f[fi].type != 'D') return E_NAME;
    n = fmtdate((char *)recp(t->d, t->rec) + t->d->f[fi].off, out);
    if (n > cap) return E_BUF;
    memcpy(buf, out, n); *len = n;
    return 0;
}

/* ---- writes ---- */

static int writable(obj *t) { return t->opts & 2 || t->d->ro ? E_RO : 0; }

static int settext(obj *t, int fi, const char *s, int n)
{
    fld *f = &t->d->f[fi]; unsigned char *p = recp(t->d, t->rec) + f->off;
    if (n < 0) n = 0;
    switch (f->type) {
    case 'D': if (parsedate(s, n, (char *)p) < 0) return E_VALUE; break;
    case 'L': *p = n && strchr("TtYy1", *s) ? 'T' : 'F'; break;
    default:
        if (n > f->len) n = f->len;
        memcpy(p, s, n); memset(p + n, ' ', f->len - n);
    }
    return putrec(t->d, t->rec);
}

EXPORT int AdsSetString(intptr_t h, const void *name, const char *buf, int len)
{
    FIELD(h, name); CUR();
    if (writable(t)) return E_RO;
    return settext(t, fi, buf ? buf : "", buf ? len : 0);
}

EXPORT int AdsSetDate(intptr_t h, const void *name, const char *buf, int len)
{
    FIELD(h, name); CUR();
    if (writable(t)) return E_RO;
    if (t->d->f[fi].type != 'D') return E_NAME;
    return settext(t, fi, buf ? buf : "", buf ? blen(buf, len) : 0);
}

EXPORT int AdsSetDouble(intptr_t h, const void *name, double v)
{
    char s[64]; fld *f;
    FIELD(h, name); CUR();
    if (writable(t)) return E_RO;
    f = &t->d->f[fi];
    if (snprintf(s, sizeof s, "%*.*f", f->len, f->dec, v) > f->len) return E_VALUE;
    memcpy(recp(t->d, t->rec) + f->off, s, f->len);
    return putrec(t->d, t->rec);
}

EXPORT int AdsSetLogical(intptr_t h, const void *name, int b)
{
    FIELD(h, name); CUR();
    if (writable(t)) return E_RO;
    return settext(t, fi, b ? "T" : "F", 1);
}

EXPORT int AdsSetBinary(intptr_t h, const void *name, int type, int total, int offset, const char *buf, int len)
{
    FIELD(h, name); CUR();
    (void)type; (void)total;
    if (writable(t)) return E_RO;
    if (offset) return E_VALUE;
    return settext(t, fi, buf ? buf : "", buf ? len : 0);
}

EXPORT int AdsGetRecord(intptr_t h, unsigned char *buf, int32_t *len)
{
    obj *t = tab(h);
    if (!t) return E_HANDLE;
    CUR();
    if (*len < t->d->reclen) return E_BUF;
    memcpy(buf, recp(t->d, t->rec), t->d->reclen); *len = t->d->reclen;
    return 0;
}

EXPORT int AdsSetRecord(intptr_t h, const unsigned char *buf, int32_t *len)
{
    obj *t = tab(h);
    if (!t) return E_HANDLE;
    CUR();
    if (writable(t)) return E_RO;
    if (*len != t->d->reclen) return E_VALUE;
    memcpy(recp(t->d, t->rec), buf, t->d->reclen);
    return putrec(t->d, t->rec);
}

EXPORT int AdsAppendRecord(intptr_t h)
{
    obj *t = tab(h); dbf *d; unsigned char hd[8]; time_t now = time(NULL); struct tm *tm = localtime(&now);
    if (!t) return E_HANDLE;
    if (writable(t)) return E_RO;
    d = t->d;
    d->data = realloc(d->data, (size_t)(d->nrec + 1) * d->reclen + 1);
    d->nrec++;
    memset(recp(d, d->nrec), ' ', d->reclen);
    recp(d, d->nrec)[d->reclen] = 0x1a;
    if (pwrite(d->fd, recp(d, d->nrec), d->reclen + 1, d->hdrlen + (off_t)(d->nrec - 1) * d->reclen) != d->reclen + 1) return E_FILE;
    hd[0] = 0; hd[1] = tm->tm_year; hd[2] = tm->tm_mon + 1; hd[3] = tm->tm_mday;
    hd[4] = d->nrec; hd[5] = d->nrec >> 8; hd[6] = d->nrec >> 16; hd[7] = d->nrec >> 24;
    if (pwrite(d->fd, hd + 1, 7, 1) != 7) return E_FILE;
    stamp(d);
    t->rec = d->nrec; t->eof = t->bof = 0;
    return 0;
}

EXPORT int AdsDeleteRecord(intptr_t h)
{
    obj *t = tab(h);
    if (!t) return E_HANDLE;
    CUR();
    if (writable(t)) return E_RO;
    recp(t->d, t->rec)[0] = '*';
    return putrec(t->d, t->rec);
}

/* ---- navigation ---- */

EXPORT int AdsGotoTop(intptr_t h) { obj *t, *ix; if (nav(h, &t, &ix)) return E_HANDLE; place(t, order(t, ix), 0); return 0; }
EXPORT int AdsGotoBottom(intptr_t h) { obj *t, *ix; ord *o; if (nav(h, &t, &ix)) return E_HANDLE; o = order(t, ix); place(t, o, o->n ? o->n - 1 : 0); return 0; }

EXPORT int AdsSkip(intptr_t h, int n)
{
    obj *t, *ix; ord *o; int ex, p;
    if (nav(h, &t, &ix)) return E_HANDLE;
    o = order(t, ix);
    if (!n) return 0;
    if (!t->rec && n > 0) { place(t, o, o->n); return 0; }
    p = findpos(t, ix, o, &ex);
    p = n > 0 ? p + n - !ex : p + n;
    place(t, o, p);
    return 0;
}

EXPORT int AdsGotoRecord(intptr_t h, int r)
{
    obj *t = tab(h);
    if (!t) return E_HANDLE;
    t->bof = 0;
    if (r < 1 || r > t->d->nrec) { t->rec = 0; t->eof = 1; }
    else { t->rec = r; t->eof = 0; }
    return 0;
}

EXPORT int AdsAtEOF(intptr_t h, intptr_t *b) { obj *t = tab(h); if (!t) return E_HANDLE; *b = t->eof; return 0; }
EXPORT int AdsAtBOF(intptr_t h, intptr_t *b) { obj *t = tab(h); if (!t) return E_HANDLE; *b = t->bof; return 0; }
EXPORT int AdsGetRecordNum(intptr_t h, int opt, intptr_t *r) { obj *t = tab(h); (void)opt; if (!t) return E_HANDLE; *r = t->rec; return 0; }

EXPORT int AdsGetRecordCount(intptr_t h, int opt, intptr_t *n)
{
    obj *t, *ix;
    if (nav(h, &t, &ix)) return E_HANDLE;
    *n = opt == 2 ? t->d->nrec : order(t, ix)->n;
    return 0;
}

EXPORT int AdsSetAOF(intptr_t h, const char *filter, int res)
{
    obj *t = tab(h); node *n;
    (void)res;
    if (!t) return E_HANDLE;
    if (!(n = xparse(filter, t->d))) return E_EXPR;
    xfree(t->aof); t->aof = n; t->aofgen++;
    return 0;
}
EXPORT int AdsClearAOF(intptr_t h) { obj *t = tab(h); if (!t) return E_HANDLE; xfree(t->aof); t->aof = NULL; t->aofgen++; return 0; }

/* From the top, forward (the only way DbClass locates); EOF when nothing matches. */
EXPORT int AdsLocate(intptr_t h, const char *expr, int fwd, intptr_t *found)
{
    obj *t = tab(h); node *n; ord *o; int i;
    (void)fwd;
    if (!t) return E_HANDLE;
    if (!(n = xparse(expr, t->d))) return E_EXPR;
    o = order(t, NULL);
    for (i = 0; i < o->n && !xtrue(n, t->d, recp(t->d, o->rec[i])); i++) ;
    xfree(n);
    *found = i < o->n;
    place(t, o, i);
    return 0;
}

/* ---- index tags ---- */

/* Index handles of a table in order: the tags of its definition file, then its own temporary indexes. */
static int indexes(obj *t, int *out, int max)
{
    int ti = t - H, n = 0;
    for (int k = 0; k < t->d->ntags; k++) {
        int i;
        for (i = 0; i < nH && !(H[i].kind == K_INDEX && H[i].tab == ti && H[i].t == t->d->tags[k]); i++) ;
        if (i == nH) { i = newobj(K_INDEX); H[i].tab = ti; H[i].t = t->d->tags[k]; t = &H[ti]; }
        if (n < max) out[n] = i;
        n++;
    }
    for (int i = 0; i < nH; i++)
        if (H[i].kind == K_INDEX && H[i].tab == ti && H[i].t->temp) { if (n < max) out[n] = i; n++; }
    return n;
}

EXPORT int AdsGetAllIndexes(intptr_t h, intptr_t *out, int32_t *len)
{
    obj *t = get(h, K_TABLE); int ids[256], n;
    if (!t) return E_HANDLE;
    n = indexes(t, ids, 256);
    if (n > *len) n = *len;
    if (n > 256) n = 256;
    for (int i = 0; i < n; i++) out[i] = hval(ids[i]);
    *len = n;
    return 0;
}

/* The tag a name given as bytes starts with (the longest such), as for fields. */
static int findindex(obj *t, const char *nm, int len, intptr_t *ph)
{
    int ids[256], n, best = -1, bl = 0;
    n = indexes(t, ids, 256);
    for (int i = 0; i < n && i < 256; i++) {
        int l = strlen(H[ids[i]].t->name);
        if (l <= len && l > bl && !strncasecmp(H[ids[i]].t->name, nm, l)) { best = ids[i]; bl = l; }
    }
    if (best < 0) return E_NAME;
    *ph = hval(best);
    return 0;
}

EXPORT int AdsGetIndexHandle(intptr_t h, const void *name, intptr_t *ph)
{
    obj *t = get(h, K_TABLE);
    if (!t) return E_HANDLE;
    return findindex(t, name, blen(name, 127), ph);
}

EXPORT int AdsGetIndexHandleByOrder(intptr_t h, int order, intptr_t *ph)
{
    obj *t = get(h, K_TABLE); int ids[256], n;
    if (!t) return E_HANDLE;
    n = indexes(t, ids, 256);
    if (order < 1 || order > n || order > 256) return E_NAME;
    *ph = hval(ids[order - 1]);
    return 0;
}

EXPORT int AdsGetIndexOrderByHandle(intptr_t h, intptr_t *order)
{
    obj *ix = get(h, K_INDEX); int ids[256], n;
    if (!ix) return E_HANDLE;
    n = indexes(&H[ix->tab], ids, 256);
    for (int i = 0; i < n && i < 256; i++) if (hval(ids[i]) == h) { *order = i + 1; return 0; }
    return E_HANDLE;
}

static int idxtext(intptr_t h, int which, char *buf, int32_t *len)
{
    obj *ix = get(h, K_INDEX); const char *s; int n;
    if (!ix) return E_HANDLE;
    s = which ? ix->t->expr : ix->t->name;
    n = strlen(s);
    if (n > *len) return E_BUF;
    copyout(buf, s, n, len);
    return 0;
}
EXPORT int AdsGetIndexName(intptr_t h, char *buf, int32_t *len) { return idxtext(h, 0, buf, len); }
EXPORT int AdsGetIndexExpr(intptr_t h, char *buf, int32_t *len) { return idxtext(h, 1, buf, len); }
EXPORT int AdsIsIndexCompound(intptr_t h, intptr_t *b) { obj *ix = get(h, K_INDEX); if (!ix) return E_HANDLE; *b = !ix->t->temp; return 0; }
EXPORT int AdsIsIndexDescending(intptr_t h, intptr_t *b) { obj *ix = get(h, K_INDEX); if (!ix) return E_HANDLE; *b = 0; return 0; }   /* no tag is made descending */

/* A tag of the table's own definition stays open with its table; temporary indexes close. */
EXPORT int AdsCloseIndex(intptr_t h)
{
    obj *ix = get(h, K_INDEX);
    if (!ix) return E_HANDLE;
    if (!ix->t->temp) return E_VALUE;
    closeindex(ix - H);
    return 0;
}

EXPORT int AdsCreateIndex(intptr_t h, const void *file, const void *tag, const void *expr, const void *cond, const void *whl, int opts, intptr_t *ph)
{
    obj *t = get(h, K_TABLE); tagdef *td = NULL;
    char fn[4096], tg[64], ex[4096], cd[4096], real[4200], *s;
    int i, ti, fd;
    (void)whl;
    if (!t) return E_HANDLE;
    ti = t - H;
    bstr(file, 4000, fn); bstr(tag, 63, tg); bstr(expr, 4000, ex); bstr(cond, 4000, cd);
    for (s = tg; *s; s++) *s = toupper(*s);
    td = mktag(t->d, *tg ? tg : "", ex, cd, opts);
    if (!td->k || (*cd && !td->c)) { freetag(td); return E_EXPR; }
    /* the index file: beside the table when no folder is given, ".cdx" when no extension */
    for (s = fn; *s; s++) if (*s == '\\') *s = '/';
    if (!strchr(fn, '/')) {
        snprintf(real, sizeof real, "%s", t->d->path);
        if ((s = strrchr(real, '/'))) s[1] = 0; else *real = 0;
        strncat(real, fn, sizeof real - strlen(real) - 1);
    } else mappath(fn, real, sizeof real);
    s = strrchr(real, '/');
    if (!strchr(s ? s : real, '.')) {
        const char *e = strrchr(t->d->path, '.');
        strcat(real, e && islower((unsigned char)e[1]) ? ".cdx" : ".CDX");
    }
    { char m[4200]; if (mappath(real, m, sizeof m)) strcpy(real, m); }
    if ((fd = open(real, O_WRONLY | O_CREAT, 0644)) >= 0) close(fd);
    if (!*tg) {                                     /* a single-index file: the handle's own */
        s = strrchr(real, '/'); snprintf(td->name, sizeof td->name, "%s", s ? s + 1 : real);
        if ((s = strrchr(td->name, '.'))) *s = 0;
        td->temp = 1;
        i = newobj(K_INDEX); H[i].tab = ti; H[i].t = td;
        *ph = hval(i);
        return 0;
    }
    dbf *d = t->d;
    for (i = 0; i < d->ntags && strcasecmp(d->tags[i]->name, tg); i++) ;
    if (i < d->ntags) {                              /* replace in place, handles stay valid */
        tagdef tmp = *d->tags[i]; *d->tags[i] = *td; *td = tmp; freetag(td);
    } else {
        d->tags = realloc(d->tags, (d->ntags + 1) * sizeof *d->tags);
        d->tags[d->ntags++] = td;
    }
    d->gen++;
    if (savetags(d)) return E_FILE;
    return findindex(&H[ti], tg, strlen(tg), ph);
}

EXPORT int AdsSetScope(intptr_t h, int which, const void *key, int len, int type)
{
    obj *ix = get(h, K_INDEX); int w = which == 2;
    (void)type;
    if (!ix) return E_HANDLE;
    if (which != 1 && which != 2) return E_VALUE;
    if (len < 0 || !key) len = 0;
    if (len > 255) len = 255;
    memcpy(ix->sc[w], key ? key : "", len); ix->scl[w] = len; ix->scgen++;
    return 0;
}

EXPORT int AdsGetScope(intptr_t h, int which, char *buf, int32_t *len)
{
    obj *ix = get(h, K_INDEX); int w = which == 2;
    if (!ix) return E_HANDLE;
    if (ix->scl[w] > *len) return E_BUF;
    copyout(buf, ix->sc[w], ix->scl[w], len);
    return 0;
}

EXPORT int AdsExtractKey(intptr_t h, char *buf, int32_t *len)
{
    obj *ix = get(h, K_INDEX), *t = tab(h); char k[VMAX + 32]; int n;
    if (!ix) return E_HANDLE;
    if (!t->rec) return E_NOREC;
    n = reckey(ix, t->rec, k);
    if (n > *len) return E_BUF;
    copyout(buf, k, n, len);
    return 0;
}

EXPORT int AdsSeek(intptr_t h, const unsigned char *key, int len, int type, int how, intptr_t *found)
{
    obj *ix = get(h, K_INDEX), *t; ord *o; char k[VMAX + 32]; int i;
    (void)type;
    if (!ix) return E_HANDLE;
    t = &H[ix->tab];
    if (len < 0 || !key) len = 0;
    if (len > VMAX) len = VMAX;
    memcpy(k, key ? (const char *)key : "", len);
    o = order(t, ix);
    for (i = 0; i < o->n; i++) {
        int c = kcmp(o->key[i], o->kl[i], k, len, len);
        if (c == 0 || (how & 1 && c > 0)) break;
    }
    *found = i < o->n && !kcmp(o->key[i], o->kl[i], k, len, len);
    if (!*found && !(how & 1)) i = o->n;
    place(t, o, i);
    if (!o->n) t->bof = 0;
    return 0;
}

/* ---- table creation ---- */

EXPORT int AdsCreateTable(intptr_t hc, const void *name, const void *alias, int type, int chr, int lock, int rights, int memosize, const void *fields, intptr_t *ph)
{
    char fn[4096], real[4200], al[64], spec[8192], *s, *e;
    fld f[255]; int nf = 0, reclen = 1, fd;
    unsigned char hd[32] = { 0 };
    (void)type; (void)chr; (void)lock; (void)rights; (void)memosize;
    if (hc && !get(hc, K_CONN)) return E_HANDLE;
    bstr(name, 4000, fn); bstr(alias, 63, al); bstr(fields, 8000, spec);
    for (s = spec; *s && nf < 255; s = e + 1) {      /* NAME,Type,Len,Dec; */
        char nm[64], ty[32]; int l = 0, dc = 0;
        if (!(e = strchr(s, ';'))) break;
        *e = 0;
        if (sscanf(s, " %63[^,], %31[^,], %d , %d", nm, ty, &l, &dc) < 2) break;
        memset(&f[nf], 0, sizeof f[nf]);
        snprintf(f[nf].name, 11, "%s", nm);
        for (char *c = f[nf].name; *c; c++) *c = toupper(*c);
        f[nf].type = toupper(ty[0]);
        if (f[nf].type == 'D') l = 8;
        if (f[nf].type == 'L') l = 1;
        f[nf].len = l; f[nf].dec = dc; f[nf].off = reclen; reclen += l;
        nf++;
    }
    if (!nf) return E_VALUE;
    mappath(fn, real, sizeof real);
    if ((fd = open(real, O_RDWR | O_CREAT | O_TRUNC, 0644)) < 0) return E_FILE;
    time_t now = time(NULL); struct tm *tm = localtime(&now);
    int hl = 32 + 32 * nf + 1;
    hd[0] = 0x03; hd[1] = tm->tm_year; hd[2] = tm->tm_mon + 1; hd[3] = tm->tm_mday;
    hd[8] = hl; hd[9] = hl >> 8; hd[10] = reclen; hd[11] = reclen >> 8;
    int ok = write(fd, hd, 32) == 32;
    for (int i = 0; i < nf; i++) {
        unsigned char fdsc[32] = { 0 };
        memcpy(fdsc, f[i].name, strlen(f[i].name));
        fdsc[11] = f[i].type;
        fdsc[16] = f[i].len & 0xff; fdsc[17] = f[i].type == 'C' ? f[i].len >> 8 : f[i].dec;
        ok = ok && write(fd, fdsc, 32) == 32;
    }
    ok = ok && write(fd, "\r\x1a", 2) == 2;
    close(fd);
    if (!ok) return E_FILE;
    for (dbf *d = files; d; d = d->next) if (!strcmp(d->path, real)) d->mt = 0;   /* reload if open */
    return opentable(real, al, 0, ph);
}
