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

/* Finds the key in the first [section] and hands back its value in *value; *insert is where a new
 * key of the section goes, after its last non-blank line (NULL when the section is missing). */
static int find(const char *text, const char *section, const char *key, const char **value, const char **insert)
{
    int in_section = 0;
    *insert = NULL;
    for (const char *p = text; *p; p = strchr(p, '\n') + 1)
    {
        const char *e = strchr(p, '\n'), *te;
        int is_header;
        int match = section_line(p, e, section, &is_header);
        if (is_header)
        {
            in_section = match && !*insert;
            if (in_section)
                *insert = e + 1;
        }
        else if (in_section && key_line(p, e, key, value))
            return 1;
        else if (in_section && trim(p, e, &te) != te)
            *insert = e + 1;
    }
    return 0;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *text = read_all(path);
    const char *value, *insert;
    int found = find(text, section, key, &value, &insert);
    FILE *f = fopen(path, "wb");
    if (!f)
    {
        free(text);
        return 0;
    }
    if (found)   /* the key stays as written; only its value is replaced */
        fprintf(f, "%.*s%s\n%s", (int)(value - text), text, val, strchr(value, '\n') + 1);
    else if (insert)
        fprintf(f, "%.*s%s=%s\n%s", (int)(insert - text), text, key, val, insert);
    else
        fprintf(f, "%s[%s]\n%s=%s\n", text, section, key, val);
    long ok = !ferror(f) & (fclose(f) == 0);
    free(text);
    return ok;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *text = read_all(path);
    const char *value, *insert;
    const char *from = def ? def : "", *to = from + strlen(from);
    if (find(text, section, key, &value, &insert))
        from = trim(value, strchr(value, '\n'), &to);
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
