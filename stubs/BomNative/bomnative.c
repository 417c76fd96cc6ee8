/* Stand-in for two Windows DLLs the BOM program calls directly (loaded through Mono <dllmap>):
 * oleaut32.dll LoadTypeLibEx, which here finds the type library file (by its path, else in the
 * current folder, else along PATH, whose entries may be separated by ':' or ';') and checks that it
 * is a type library ("MSFT" header); and the host's formula engine DSCBomEngine.dll evaluateFormula,
 * which computes + - * / and parentheses over numbers and named values. Strings are UTF-16. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define TYPE_E_CANTLOADLIBRARY ((int32_t)0x80029C4AL)

static void to_utf8(const uint16_t *w, char *out, size_t size)
{
    size_t n = 0;
    for (; w && *w && n + 4 < size; w++) {
        uint32_t c = *w;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | (c >> 6)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | (c >> 12)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

static int is_type_library(const char *path)
{
    char magic[4];
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    size_t got = fread(magic, 1, 4, f);
    fclose(f);
    return got == 4 && memcmp(magic, "MSFT", 4) == 0;
}

int32_t LoadTypeLibEx(const uint16_t *fileName, int32_t regKind, void **typeLib)
{
    char name[1024], path[4096];
    (void)regKind;
    if (typeLib) *typeLib = NULL;
    to_utf8(fileName, name, sizeof name);
    for (char *p = name; *p; p++) if (*p == '\\') *p = '/';
    if (is_type_library(name)) return S_OK;
    if (strchr(name, '/')) return TYPE_E_CANTLOADLIBRARY;
    const char *env = getenv("PATH");
    if (!env) env = "";
    char *dirs = strdup(env);
    int found = 0;
    for (char *dir = strtok(dirs, ":;"); dir && !found; dir = strtok(NULL, ":;")) {
        snprintf(path, sizeof path, "%s/%s", dir, name);
        for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
        found = is_type_library(path);
    }
    free(dirs);
    return found ? S_OK : TYPE_E_CANTLOADLIBRARY;
}

/* ---- formula evaluation: expr := term {(+|-) term}; term := factor {(*|/) factor};
 *      factor := number | name | (expr) | -factor ---- */
typedef struct {
    const uint16_t *s;
    uint16_t **names;
    const double *values;
    int count;
    int failed;
} parser;

static void skip(parser *p) { while (*p->s == ' ' || *p->s == '\t') p->s++; }
static int is_name_char(uint16_t c, int first)
{
    return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_' || c == '%' || (!first && c >= '0' && c <= '9');
}
static double expr(parser *p);

static double factor(parser *p)
{
    skip(p);
    uint16_t c = *p->s;
    if (c == '(') {
        p->s++;
        double v = expr(p);
        skip(p);
        if (*p->s == ')') p->s++; else p->failed = 1;
        return v;
    }
    if (c == '-') { p->s++; return -factor(p); }
    if (c == '+') { p->s++; return factor(p); }
    if ((c >= '0' && c <= '9') || c == '.') {
        char num[64]; int n = 0;
        while (n < 63 && ((*p->s >= '0' && *p->s <= '9') || *p->s == '.' || *p->s == 'e' || *p->s == 'E'))
            num[n++] = (char)*p->s++;
        num[n] = 0;
        return strtod(num, NULL);
    }
    if (is_name_char(c, 1)) {
        const uint16_t *start = p->s;
        while (is_name_char(*p->s, 0)) p->s++;
        size_t len = (size_t)(p->s - start);
        for (int i = 0; i < p->count; i++) {
            const uint16_t *nm = p->names[i];
            size_t k = 0;
            while (nm[k] && k < len && nm[k] == start[k]) k++;
            if (k == len && nm[k] == 0) return p->values[i];
        }
        p->failed = 1;
        return 0;
    }
    p->failed = 1;
    return 0;
}

static double term(parser *p)
{
    double v = factor(p);
    for (;;) {
        skip(p);
        if (*p->s == '*') { p->s++; v *= factor(p); }
        else if (*p->s == '/') {
            p->s++;
            double d = factor(p);
            if (d == 0) p->failed = 1; else v /= d;
        }
        else return v;
    }
}

static double expr(parser *p)
{
    double v = term(p);
    for (;;) {
        skip(p);
        if (*p->s == '+') { p->s++; v += term(p); }
        else if (*p->s == '-') { p->s++; v -= term(p); }
        else return v;
    }
}

/* Returns 1 and the value in *result on success, 0 on a syntax error, an unknown name or a
 * division by zero. */
int32_t evaluateFormula(const uint16_t *formula, uint16_t **names, const double *values, int32_t count, double *result)
{
    parser p = { formula, names, values, count, 0 };
    if (!formula) return 0;
    double v = expr(&p);
    skip(&p);
    if (p.failed || *p.s != 0) return 0;
    *result = v;
    return 1;
}
