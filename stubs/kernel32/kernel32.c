/*
 * スタンドイン: Windows の kernel32.dll の代用品。
 * IniFile.cs が呼ぶ GetPrivateProfileString と WritePrivateProfileString だけを持つ。
 * 共有ライブラリにして mono に LD_PRELOAD で渡すと、kernel32.dll の呼び出しがここに届く。
 * セクション名とキー名は大文字小文字を区別せず、';' で始まる行はコメント。
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    const char *start, *end;       /* 行(改行を含む) */
    const char *name, *name_end;   /* セクション名またはキー名 */
    const char *value, *value_end; /* キーの値 */
    int kind;                      /* 0:その他 1:セクション 2:キー */
} line_t;

/* ファイル全体を読み込む。無ければ空文字列 */
static char *read_file(const char *path)
{
    FILE *fp = fopen(path, "rb");
    long n = 0;
    char *buf;

    if (fp != NULL)
    {
        fseek(fp, 0, SEEK_END);
        n = ftell(fp);
        fseek(fp, 0, SEEK_SET);
    }
    buf = malloc(n + 1);
    n = fp != NULL ? (long)fread(buf, 1, n, fp) : 0;
    buf[n] = '\0';
    if (fp != NULL)
    {
        fclose(fp);
    }
    return buf;
}

/* [*s, *e) の前後の空白を除く */
static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s))
    {
        (*s)++;
    }
    while (*e > *s && isspace((unsigned char)(*e)[-1]))
    {
        (*e)--;
    }
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* p から1行を解析し、次の行の先頭を返す */
static const char *next_line(const char *p, line_t *ln)
{
    const char *eol = strchr(p, '\n');
    const char *s = p;
    const char *e = eol != NULL ? eol : p + strlen(p);
    const char *c;

    ln->start = p;
    ln->end = eol != NULL ? eol + 1 : e;
    ln->kind = 0;
    trim(&s, &e);
    if (s < e && *s == '[' && (c = memchr(s, ']', e - s)) != NULL)
    {
        ln->name = s + 1;
        ln->name_end = c;
        ln->kind = 1;
    }
    else if (s < e && *s != ';' && (c = memchr(s, '=', e - s)) != NULL)
    {
        ln->name = s;
        ln->name_end = c;
        ln->value = c + 1;
        ln->value_end = e;
        trim(&ln->value, &ln->value_end);
        ln->kind = 2;
    }
    if (ln->kind != 0)
    {
        trim(&ln->name, &ln->name_end);
    }
    return ln->end;
}

/*
 * section の key の行を探す。key_line にキーの行、section_end にセクション内の
 * 最後の空でない行の末尾を返す(セクションが無ければ NULL)。
 */
static int find_key(const char *buf, const char *section, const char *key, line_t *key_line, const char **section_end)
{
    const char *p = buf;
    int in_section = 0;
    line_t ln;

    *section_end = NULL;
    while (*p != '\0')
    {
        p = next_line(p, &ln);
        if (ln.kind == 1)
        {
            in_section = same(ln.name, ln.name_end, section);
            if (in_section)
            {
                *section_end = ln.end;
            }
            continue;
        }
        if (!in_section)
        {
            continue;
        }
        if (ln.kind == 2 && same(ln.name, ln.name_end, key))
        {
            *key_line = ln;
            return 1;
        }
        if (strspn(ln.start, " \t\r\n") < (size_t)(ln.end - ln.start))
        {
            *section_end = ln.end;
        }
    }
    return 0;
}

int GetPrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpDefault,
                            char *lpReturnedString, int nSize, const char *lpFileName)
{
    char *buf = read_file(lpFileName);
    const char *section_end;
    const char *s = lpDefault != NULL ? lpDefault : "";
    size_t n = strlen(s);
    line_t ln;

    if (find_key(buf, lpAppName, lpKeyName, &ln, &section_end))
    {
        s = ln.value;
        n = ln.value_end - ln.value;
    }
    if (nSize <= 0)
    {
        free(buf);
        return 0;
    }
    if (n > (size_t)nSize - 1)
    {
        n = nSize - 1;
    }
    memcpy(lpReturnedString, s, n);
    lpReturnedString[n] = '\0';
    free(buf);
    return (int)n;
}

int WritePrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpString,
                              const char *lpFileName)
{
    char *buf = read_file(lpFileName);
    const char *nl = strstr(buf, "\r\n") != NULL ? "\r\n" : "\n";
    const char *section_end;
    const char *cut, *rest;
    FILE *fp;
    line_t ln;

    if (find_key(buf, lpAppName, lpKeyName, &ln, &section_end))
    {
        /* 既存のキーを置き換える(値が NULL なら削除) */
        cut = ln.start;
        rest = ln.end;
    }
    else if (lpString == NULL)
    {
        free(buf);
        return 1;
    }
    else
    {
        /* セクションの末尾、またはファイルの末尾に追加する */
        cut = rest = section_end != NULL ? section_end : buf + strlen(buf);
    }

    fp = fopen(lpFileName, "wb");
    if (fp == NULL)
    {
        free(buf);
        return 0;
    }
    fwrite(buf, 1, cut - buf, fp);
    if (lpString != NULL)
    {
        if (cut > buf && cut[-1] != '\n')
        {
            fputs(nl, fp);
        }
        if (section_end == NULL)
        {
            fprintf(fp, "[%s]%s", lpAppName, nl);
        }
        fprintf(fp, "%s=%s%s", lpKeyName, lpString, nl);
    }
    fputs(rest, fp);
    fclose(fp);
    free(buf);
    return 1;
}
