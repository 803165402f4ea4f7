/* Stand-in for the accounting application's database engine: the small Xbase expression
   language of index keys, FOR conditions, Locate and filters (only the shapes the code uses). */
#include <ctype.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "ace.h"

enum { N_LIT, N_FLD, N_NOT, N_AND, N_OR, N_EQ, N_ADD, N_FN };
static const char *fnames[] = { "IIF", "DELETED", "EMPTY", "UPPER", "STR", "VAL", "DTOS", "SPACE", "ABS", NULL };
enum { F_IIF, F_DELETED, F_EMPTY, F_UPPER, F_STR, F_VAL, F_DTOS, F_SPACE, F_ABS };

struct node { int op, fn, na, fld; node *a[3]; val v; };
typedef struct { const char *p; dbf *d; int err; } P;

static node *mk(int op, node *a, node *b)
{
    node *n = calloc(1, sizeof *n);
    n->op = op; n->a[0] = a; n->a[1] = b; n->na = b ? 2 : a ? 1 : 0;
    return n;
}

void xfree(node *n)
{
    if (!n) return;
    for (int i = 0; i < 3; i++) xfree(n->a[i]);
    free(n);
}

static void ws(P *s) { while (*s->p == ' ' || *s->p == '\t') s->p++; }

static int kw(P *s, const char *k)
{
    size_t n = strlen(k);
    ws(s);
    if (strncasecmp(s->p, k, n)) return 0;
    if (isalpha((unsigned char)k[n - 1]) && (isalnum((unsigned char)s->p[n]) || s->p[n] == '_')) return 0;
    s->p += n;
    return 1;
}

static node *por(P *s);

static node *prim(P *s)
{
    node *n; char id[64]; int i = 0;
    ws(s);
    if (kw(s, "(")) {
        n = por(s);
        if (!kw(s, ")")) s->err = 1;
        return n;
    }
    if (*s->p == '\'' || *s->p == '"') {
        char q = *s->p++;
        n = mk(N_LIT, 0, 0); n->v.t = 'C';
        while (*s->p && *s->p != q) if (n->v.len < VMAX) n->v.s[n->v.len++] = *s->p++; else s->p++;
        if (*s->p) s->p++; else s->err = 1;
        return n;
    }
    if (isdigit((unsigned char)*s->p)) {
        char *e; n = mk(N_LIT, 0, 0); n->v.t = 'N'; n->v.n = strtod(s->p, &e); s->p = e;
        return n;
    }
    if (kw(s, ".T.") || kw(s, ".F.")) {
        n = mk(N_LIT, 0, 0); n->v.t = 'L'; n->v.l = toupper((unsigned char)s->p[-2]) == 'T';
        return n;
    }
    if (!isalpha((unsigned char)*s->p) && *s->p != '_') { s->err = 1; return NULL; }
    while ((isalnum((unsigned char)*s->p) || *s->p == '_') && i < 63) id[i++] = *s->p++;
    id[i] = 0;
    if (kw(s, "(")) {
        n = mk(N_FN, 0, 0); n->fn = -1;
        for (i = 0; fnames[i]; i++) if (!strcasecmp(fnames[i], id)) n->fn = i;
        if (n->fn < 0) s->err = 1;
        if (!kw(s, ")")) {
            do { if (n->na < 3) n->a[n->na++] = por(s); else s->err = 1; } while (!s->err && kw(s, ","));
            if (!kw(s, ")")) s->err = 1;
        }
        return n;
    }
    n = mk(N_FLD, 0, 0);
    n->fld = fieldnum(s->d, id, -1);
    if (n->fld < 0) s->err = 1;
    return n;
}

static node *padd(P *s)
{
    node *n = prim(s);
    while (kw(s, "+")) n = mk(N_ADD, n, prim(s));
    return n;
}

static node *pcmp(P *s)
{
    node *n = padd(s);
    return kw(s, "=") ? mk(N_EQ, n, padd(s)) : n;
}

static node *pnot(P *s)
{
    if (kw(s, ".NOT.") || kw(s, "NOT")) return mk(N_NOT, pnot(s), 0);
    return pcmp(s);
}

static node *pand(P *s)
{
    node *n = pnot(s);
    while (kw(s, ".AND.") || kw(s, "AND")) n = mk(N_AND, n, pnot(s));
    return n;
}

static node *por(P *s)
{
    node *n = pand(s);
    while (kw(s, ".OR.") || kw(s, "OR")) n = mk(N_OR, n, pand(s));
    return n;
}

node *xparse(const char *str, dbf *d)
{
    P s = { str ? str : "", d, 0 };
    node *n = por(&s);
    ws(&s);
    if (s.err || *s.p) { xfree(n); return NULL; }
    return n;
}

int fieldnum(dbf *d, const char *name, int len)
{
    int best = -1, bl = 0;
    if (len < 0) len = strlen(name);
    for (int i = 0; i < d->nf; i++) {
        int l = strlen(d->f[i].name);
        if (l <= len && l > bl && !strncasecmp(d->f[i].name, name, l)) { best = i; bl = l; }
    }
    return best;
}

void getfield(dbf *d, const unsigned char *rec, int i, val *v)
{
    fld *f = &d->f[i];
    char tmp[VMAX + 1];
    int n = f->len < VMAX ? f->len : VMAX;
    memset(v, 0, sizeof *v - VMAX);
    v->t = f->type == 'N' || f->type == 'F' ? 'N' : f->type == 'D' || f->type == 'L' ? f->type : 'C';
    memcpy(v->s, rec + f->off, n); v->len = n;
    if (v->t == 'N') { memcpy(tmp, v->s, n); tmp[n] = 0; v->n = atof(tmp); }
    if (v->t == 'L') v->l = strchr("TtYy", v->s[0]) && v->s[0];
    if (v->t == 'D') v->len = 8;
}

static int blank(const val *v)
{
    if (v->t == 'N') return v->n == 0;
    if (v->t == 'L') return !v->l;
    for (int i = 0; i < v->len; i++) if (v->s[i] != ' ') return 0;
    return 1;
}

static void setc(val *v, const char *s, int n)
{
    v->t = 'C'; v->len = n < 0 ? 0 : n > VMAX ? VMAX : n;
    memmove(v->s, s, v->len);
}

static int scmp(const val *a, const val *b, int n) /* compare a against b over n bytes, a padded */
{
    for (int i = 0; i < n; i++) {
        int x = i < a->len ? (unsigned char)a->s[i] : ' ', y = i < b->len ? (unsigned char)b->s[i] : ' ';
        if (x != y) return x - y;
    }
    return 0;
}

/* a = b: strings over b's length (a padded), as Xbase compares them */
static int equal(const val *a, const val *b)
{
    if (a->t == 'L' && b->t == 'L') return a->l == b->l;
    if (a->t == 'N' && b->t == 'N') return a->n == b->n;
    if (a->t == 'N' || b->t == 'N' || a->t == 'L' || b->t == 'L') return 0;
    return !scmp(a, b, b->len);
}

void xeval(node *n, dbf *d, const unsigned char *rec, val *o)
{
    val a, b;
    memset(o, 0, sizeof *o - VMAX); o->t = 'L';
    if (!n) return;
    switch (n->op) {
    case N_LIT: *o = n->v; return;
    case N_FLD: if (n->fld < d->nf) getfield(d, rec, n->fld, o); else o->t = 'C'; return;
    case N_NOT: o->l = !xtrue(n->a[0], d, rec); return;
    case N_AND: o->l = xtrue(n->a[0], d, rec) && xtrue(n->a[1], d, rec); return;
    case N_OR: o->l = xtrue(n->a[0], d, rec) || xtrue(n->a[1], d, rec); return;
    case N_FN: break;
    default:
        xeval(n->a[0], d, rec, &a); xeval(n->a[1], d, rec, &b);
        if (n->op == N_EQ) { o->l = equal(&a, &b); return; }
        if (a.t == 'N' && b.t == 'N') { o->t = 'N'; o->n = a.n + b.n; return; }
        *o = a; setc(o, a.s, a.len);
        int m = b.len < VMAX - o->len ? b.len : VMAX - o->len;
        memcpy(o->s + o->len, b.s, m); o->len += m;
        return;
    }
    if (n->fn == F_IIF) { xeval(n->a[xtrue(n->a[0], d, rec) ? 1 : 2], d, rec, o); return; }
    if (n->fn == F_DELETED) { o->l = rec[0] == '*'; return; }
    xeval(n->a[0], d, rec, &a);
    if (n->na > 1) xeval(n->a[1], d, rec, &b);
    int k = n->na > 1 ? (int)b.n : 0;
    switch (n->fn) {
    case F_EMPTY: o->l = blank(&a); return;
    case F_ABS: *o = a; o->n = fabs(a.n); return;
    case F_UPPER: *o = a; for (int i = 0; i < o->len; i++) if (o->s[i] >= 'a' && o->s[i] <= 'z') o->s[i] -= 32; return;
    case F_STR: {
        char t[VMAX + 64]; int w = n->na > 1 ? k : 10, dec = 0;
        if (n->na > 2) { val c; xeval(n->a[2], d, rec, &c); dec = (int)c.n; }
        if (w < 1 || w > 64) w = 10;
        snprintf(t, sizeof t, "%*.*f", w, dec, a.n + (a.n >= 0 ? 1e-9 : -1e-9));
        if ((int)strlen(t) > w) memset(t, '*', w);
        setc(o, t, w); return;
    }
    case F_VAL: { char t[VMAX + 1]; memcpy(t, a.s, a.len); t[a.len] = 0; o->t = 'N'; o->n = atof(t); return; }
    case F_DTOS: setc(o, a.s, 8); return;
    case F_SPACE: o->t = 'C'; o->len = a.n < 0 ? 0 : a.n > VMAX ? VMAX : (int)a.n; memset(o->s, ' ', o->len); return;
    }
}

int xtrue(node *n, dbf *d, const unsigned char *rec)
{
    val v;
    if (!n) return 1;
    xeval(n, d, rec, &v);
    return v.t == 'L' && v.l;
}

int keystr(const val *v, char *out)
{
    if (v->t == 'N') return sprintf(out, "%021.4f", v->n + 1e15);   /* sorts as text */
    if (v->t == 'L') { out[0] = v->l ? 'T' : 'F'; return 1; }
    memcpy(out, v->s, v->len);
    return v->len;
}
