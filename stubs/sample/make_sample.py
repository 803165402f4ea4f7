#!/usr/bin/env python3
# Sample installation of the accounting application, for tries and tests.
# Reads sample.txt, then the sample-*.txt files (beside this file), and writes the installation into OUTDIR:
#   python3 make_sample.py OUTDIR
# Sections of sample.txt:
#   DIR path                      make an (empty) folder
#   FILE path ... END             plain file, lines copied verbatim
#   TABLE path                    dBase III table; then:
#     FIELDS NAME:TYPE:LEN[:DEC] ...
#     TAG name | key | for | options   -> "<base>.tags" (TAB separated) and an empty "<base>.CDX"
#     ROW v1|v2|...               values in field order (missing ones blank); D as YYYYMMDD, L as T/F
#   APPEND path                   more FIELDS, TAG and ROW lines for a table described before
#   PDF path pages title          minimal PDF with that many pages
# "{OUTDIR}" in values is replaced by the absolute output folder.
import os
import struct
import sys


def write_dbf(path, fields, rows):
    reclen = 1 + sum(f[2] for f in fields)
    out = bytearray(struct.pack('<BBBBIHH20x', 3, 125, 6, 30, len(rows), 32 + 32 * len(fields) + 1, reclen))
    for name, typ, ln, dec in fields:
        out += struct.pack('<11sc4xBB14x', name.encode('ascii'), typ.encode('ascii'), ln, dec)
    out += b'\r'
    for row in rows:
        if len(row) > len(fields):
            raise ValueError('%s: too many values in %r' % (path, row))
        rec = b' '
        for (name, typ, ln, dec), v in zip(fields, row + [''] * (len(fields) - len(row))):
            v = v.strip() if typ != 'C' else v.rstrip()
            if typ == 'N':
                s = ('%.*f' % (dec, float(v))).rjust(ln) if v else ' ' * ln
            elif typ == 'L':
                s = v[:1].upper() or 'F'
            elif typ == 'D':
                s = v.ljust(8)
            else:
                s = v.ljust(ln)
            if len(s) != ln:
                raise ValueError('%s: value %r does not fit %s:%s:%d' % (path, v, name, typ, ln))
            rec += s.encode('cp1252')
        out += rec
    out += b'\x1a'
    with open(path, 'wb') as f:
        f.write(out)


def write_pdf(path, pages, title):
    objs = ['<< /Type /Catalog /Pages 2 0 R >>',
            '<< /Type /Pages\n/Count %d\n/Kids [%s] >>' % (pages, ' '.join('%d 0 R' % (4 + 2 * i) for i in range(pages))),
            '<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>']
    for i in range(pages):
        text = 'BT /F1 18 Tf 72 760 Td (%s - page %d/%d) Tj ET' % (title, i + 1, pages)
        objs.append('<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents %d 0 R >>' % (5 + 2 * i))
        objs.append('<< /Length %d >>\nstream\n%s\nendstream' % (len(text), text))
    out = b'%PDF-1.4\n'
    offsets = []
    for n, body in enumerate(objs, 1):
        offsets.append(len(out))
        out += ('%d 0 obj\n%s\nendobj\n' % (n, body)).encode('latin-1')
    xref = len(out)
    out += ('xref\n0 %d\n0000000000 65535 f \n' % (len(objs) + 1)).encode('ascii')
    out += b''.join(b'%010d 00000 n \n' % o for o in offsets)
    out += ('trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n' % (len(objs) + 1, xref)).encode('ascii')
    with open(path, 'wb') as f:
        f.write(out)


def main(outdir):
    outdir = os.path.abspath(outdir)
    here = os.path.dirname(os.path.abspath(__file__))
    names = ['sample.txt'] + sorted(n for n in os.listdir(here) if n.startswith('sample-') and n.endswith('.txt'))
    text = '\n'.join(open(os.path.join(here, n), encoding='utf-8').read() for n in names)
    lines = text.replace('{OUTDIR}', outdir).split('\n')
    table = None
    tables = {}
    tagged = set()

    def target(rel):
        p = os.path.join(outdir, rel)
        os.makedirs(os.path.dirname(p), exist_ok=True)
        return p

    i = 0
    while i < len(lines):
        line = lines[i]
        i += 1
        word, _, rest = line.partition(' ')
        if word == 'FILE':
            body = []
            while lines[i] != 'END':
                body.append(lines[i])
                i += 1
            i += 1
            with open(target(rest.strip()), 'w') as f:
                f.write('\n'.join(body) + '\n')
        elif word == 'DIR':
            os.makedirs(os.path.join(outdir, rest.strip()), exist_ok=True)
        elif word == 'PDF':
            rel, pages, title = rest.split(' ', 2)
            write_pdf(target(rel), int(pages), title)
        elif word == 'TABLE':
            table = tables[rest.strip()] = (target(rest.strip()), [], [])
        elif word == 'APPEND':
            table = tables[rest.strip()]
        elif word == 'FIELDS':
            for spec in rest.split():
                p = spec.split(':')
                table[1].append((p[0], p[1], int(p[2]), int(p[3]) if len(p) > 3 else 0))
        elif word == 'TAG':
            base = os.path.splitext(table[0])[0]
            with open(base + '.tags', 'a' if base in tagged else 'w') as f:
                f.write('\t'.join(p.strip() for p in rest.split('|')) + '\n')
            open(base + '.CDX', 'wb').close()
            tagged.add(base)
        elif word == 'ROW':
            table[2].append(rest.split('|'))
        elif line.strip() and not line.startswith('#'):
            raise ValueError('sample line %d: %r' % (i, line))
    for table in tables.values():
        write_dbf(*table)


if __name__ == '__main__':
    main(sys.argv[1])
