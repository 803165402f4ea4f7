/* Stand-in for the accounting application's database engine (native library loaded by DbClass):
   shared declarations of the dBase III table model, the expression evaluator and path mapping. */
#ifndef ACE_H
#define ACE_H
#include <stddef.h>
#include <sys/types.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
#define VMAX 512                     /* longest string value an expression handles */

typedef struct { char t; double n; int l, len; char s[VMAX]; } val;   /* t: C N D L */
typedef struct { char name[12]; char type; int len, dec, off; } fld;
typedef struct node node;
typedef struct tagdef { char name[64]; char *expr, *cond; unsigned opts; node *k, *c; int temp; } tagdef;
typedef struct dbf {
    char path[4096]; int fd, ro, refs, gen, hdrlen, reclen, nf, nrec, ntags;
    fld *f; unsigned char *data; tagdef **tags; time_t mt; off_t sz; struct dbf *next;
} dbf;

node *xparse(const char *s, dbf *d);          /* NULL on a syntax error or unknown name */
void xfree(node *n);
void xeval(node *n, dbf *d, const unsigned char *rec, val *out);
int xtrue(node *n, dbf *d, const unsigned char *rec);
int keystr(const val *v, char *out);          /* key bytes of a value; returns length */
int fieldnum(dbf *d, const char *name, int len);   /* longest field name the first len bytes (all if len < 0) start with: 0-based, -1 if none */
void getfield(dbf *d, const unsigned char *rec, int i, val *v);
int mappath(const char *in, char *out, size_t n);  /* 1 when the mapped path exists */
#endif
