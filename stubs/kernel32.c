/*
 * Stand-in for the two kernel32 INI calls that EvveDex.Ini imports (kernel32 is Windows code and
 * can't be had here). Built into libkernel32.so beside the program, where DllImport("kernel32")
 * finds it. It does the real work on the INI file at the given path; nothing else of kernel32.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Reads the whole file, each line ended by '\n'; an empty text when it cannot be opened. */
static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    if (f)
    {
        fseek(f, 0, SEEK_END);
        n = ftell(f);
        fseek(f, 0, SEEK_SET);
    }
    char *text = malloc(n + 2);
    n = f ? (long)fread(text, 1, n, f) : 0;
    if (n > 0 && text[n - 1] != '\n')
        text[n++] = '\n';
    text[n] = 0;
    if (f)
        fclose(f);
    return text;
}

/* Skips blanks; the end of the trimmed text is handed back in *end. */
static const char *trim(const char *s, const char *e, const char **end)
{
    while (s < e && isspace((unsigned char)*s))
        s++;
    while (e > s && isspace((unsigned char)e[-1]))
        e--;
    *end = e;
    return s;
}

static int same(const char *s, const char *e, const char *name)
{
    return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/* Is this line "[section]"? *is_header says whether it is a section line at all. */
static int section_line(const char *s, const char *e, const char *section, int *is_header)
{
    s = trim(s, e, &e);
    *is_header = e - s >= 2 && *s == '[' && e[-1] == ']';
    if (!*is_header)
        return 0;
    s = trim(s + 1, e - 1, &e);
    return same(s, e, section);
}

/* Is this line "key=..."? The value's start is handed back in *value. */
static int key_line(const char *s, const char *e, const char *key, const char **value)
{
    const char *eq = memchr(s, '=', e - s);
    if (!eq)
        return 0;
    const char *ke;
    const char *ks = trim(s, eq, &ke);
    *value = eq + 1;
    return same(ks, ke, key);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *text = read_all(path);
    const char *p = text;
    size_t len = strlen(p);
    size_t cap = len + strlen(section) + strlen(key) + strlen(val) + 16;
    char *out = malloc(cap);
    size_t n = 0;
    int in_section = 0, found_section = 0, done = 0;
    size_t insert_at = 0; /* where a new key goes: after the last non-blank line of the section */

    while (*p)
    {
        const char *e = strchr(p, '\n'), *next = e + 1;
        const char *value, *te;
        int is_header;
        int match = section_line(p, e, section, &is_header);
        if (is_header)
        {
            in_section = match;
            found_section |= match;
            if (match)
                insert_at = n + (next - p);
        }
        else if (in_section && !done && key_line(p, e, key, &value))
        {
            n += sprintf(out + n, "%.*s=%s\n", (int)(value - 1 - p), p, val);
            done = 1;
            p = next;
            continue;
        }
        else if (in_section && trim(p, e, &te) != te)
            insert_at = n + (next - p);
        memcpy(out + n, p, next - p);
        n += next - p;
        p = next;
    }
    if (!done && found_section)
    {
        size_t add = strlen(key) + strlen(val) + 2;
        memmove(out + insert_at + add, out + insert_at, n - insert_at);
        sprintf(out + insert_at, "%s=%s", key, val);
        out[insert_at + add - 1] = '\n';
        n += add;
    }
    else if (!done)
    {
        n += sprintf(out + n, "[%s]\n%s=%s\n", section, key, val);
    }

    FILE *f = fopen(path, "wb");
    long ok = f != NULL && fwrite(out, 1, n, f) == n;
    if (f)
        ok = fclose(f) == 0 && ok;
    free(out);
    free(text);
    return ok;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *text = read_all(path);
    const char *from = def ? def : "", *to = from + strlen(from);
    int in_section = 0;
    for (const char *p = text; *p; p = strchr(p, '\n') + 1)
    {
        const char *e = strchr(p, '\n'), *value;
        int is_header;
        int match = section_line(p, e, section, &is_header);
        if (is_header)
            in_section = match;
        else if (in_section && key_line(p, e, key, &value))
        {
            from = trim(value, e, &to);
            break;
        }
    }
    int n = 0;
    if (size > 0)
    {
        n = (int)(to - from) < size - 1 ? (int)(to - from) : size - 1;
        memcpy(buffer, from, n);
        buffer[n] = 0;
    }
    free(text);
    return n;
}
