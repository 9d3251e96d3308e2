/*
 * Stand-in for Windows' kernel32 INI calls, for non-Windows builds only.
 *
 * Program.readIni and Program.writeIni reach GetPrivateProfileString and
 * WritePrivateProfileString through [DllImport("kernel32")]. The build compiles
 * this file into libkernel32.so beside QuasaTia.exe, where Mono finds it. It does
 * the INI work those calls do on Windows: sections and keys match case-insensitively,
 * a missing key gives the default, at most size-1 bytes are copied and their count
 * returned, a write creates the file, the section or the key as needed and replaces
 * an existing value in place. Strings arrive as UTF-8; '\' in a path is taken as '/'.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unixPath(const char *path)
{
    char *p = strdup(path);

    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static char *readAll(const char *path, long *length)
{
    char *fixed = unixPath(path);
    FILE *file = fopen(fixed, "rb");
    char *data = NULL;

    *length = 0;
    free(fixed);
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    *length = ftell(file);
    fseek(file, 0, SEEK_SET);
    data = malloc(*length + 1);
    *length = (long)fread(data, 1, *length, file);
    data[*length] = '\0';
    fclose(file);
    return data;
}

/* Trims [*start, *end) of spaces, tabs and CR. */
static void trim(const char **start, const char **end)
{
    while (*start < *end && strchr(" \t\r", **start))
        (*start)++;
    while (*end > *start && strchr(" \t\r", (*end)[-1]))
        (*end)--;
}

static int sameName(const char *start, const char *end, const char *name)
{
    trim(&start, &end);
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

/*
 * Walks the lines of data. For the section and key asked for it reports where the
 * key's line is (keyStart/keyEnd, without its line break), whether the section
 * exists, and the offset just after the section's last non-blank line.
 */
static void findKey(const char *data, long length, const char *section, const char *key,
                    long *keyStart, long *keyEnd, int *sectionFound, long *sectionEnd)
{
    int inSection = 0;
    long pos = 0;

    *keyStart = *keyEnd = -1;
    *sectionFound = 0;
    *sectionEnd = -1;
    while (pos < length)
    {
        const char *line = data + pos;
        const char *newline = memchr(line, '\n', length - pos);
        const char *end = newline ? newline : data + length;
        const char *first = line, *last = end;
        long next = newline ? (newline - data) + 1 : length;

        trim(&first, &last);
        if (first < last && *first == '[' && memchr(first, ']', last - first))
        {
            inSection = sameName(first + 1, memchr(first, ']', last - first), section);
            if (inSection)
            {
                *sectionFound = 1;
                *sectionEnd = next;
            }
        }
        else if (inSection && first < last)
        {
            const char *equals = memchr(first, '=', last - first);

            *sectionEnd = next;
            if (equals && *keyStart < 0 && sameName(first, equals, key))
            {
                *keyStart = pos;
                *keyEnd = last - data;
            }
        }
        pos = next;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    long length, keyStart, keyEnd, sectionEnd;
    int sectionFound;
    char *data = readAll(filePath, &length);
    const char *value = def ? def : "";
    const char *valueEnd = value + strlen(value);
    int count;

    if (data)
    {
        findKey(data, length, section, key, &keyStart, &keyEnd, &sectionFound, &sectionEnd);
        if (keyStart >= 0)
        {
            value = memchr(data + keyStart, '=', keyEnd - keyStart) + 1;
            valueEnd = data + keyEnd;
            trim(&value, &valueEnd);
        }
    }
    if (size <= 0)
    {
        free(data);
        return 0;
    }
    count = (int)(valueEnd - value);
    if (count > size - 1)
        count = size - 1;
    memcpy(retVal, value, count);
    retVal[count] = '\0';
    free(data);
    return count;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath)
{
    long length, keyStart, keyEnd, sectionEnd;
    int sectionFound;
    char *data = readAll(filePath, &length);
    char *fixed = unixPath(filePath);
    const char *eol = (data && strstr(data, "\r\n")) ? "\r\n" : "\n";
    FILE *file;

    if (data == NULL)
        data = strdup("");
    findKey(data, length, section, key, &keyStart, &keyEnd, &sectionFound, &sectionEnd);
    file = fopen(fixed, "wb");
    free(fixed);
    if (file == NULL)
    {
        free(data);
        return 0;
    }
    if (keyStart >= 0)
    {
        fwrite(data, 1, keyStart, file);
        fprintf(file, "%s=%s", key, val);
        fwrite(data + keyEnd, 1, length - keyEnd, file);
    }
    else if (sectionFound)
    {
        fwrite(data, 1, sectionEnd, file);
        if (sectionEnd > 0 && data[sectionEnd - 1] != '\n')
            fputs(eol, file);
        fprintf(file, "%s=%s%s", key, val, eol);
        fwrite(data + sectionEnd, 1, length - sectionEnd, file);
    }
    else
    {
        fwrite(data, 1, length, file);
        if (length > 0 && data[length - 1] != '\n')
            fputs(eol, file);
        fprintf(file, "[%s]%s%s=%s%s", section, eol, key, val, eol);
    }
    fclose(file);
    free(data);
    return 1;
}
