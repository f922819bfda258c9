/* 替代品（stand-in）：Mono 下 DllImport("kernel32") 载入的 libkernel32.so，只实现 ClsDBConfig 调用的
 * GetPrivateProfileString：从 INI 文件读 [section] 中 key 的值，路径中的反斜杠按目录分隔符处理。
 * 找不到时返回 def；结果截断到 size-1 个字节，返回写入的长度。 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char path[4096], line[4096];
    const char *value = def ? def : "";
    int insection = 0, n;
    FILE *f;

    snprintf(path, sizeof path, "%s", filePath ? filePath : "");
    for (n = 0; path[n]; n++)
        if (path[n] == '\\') path[n] = '/';
    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *s = trim(line), *eq;
        if (*s == '[') {
            char *close = strchr(s, ']');
            if (close) *close = '\0';
            insection = strcasecmp(trim(s + 1), section) == 0;
        } else if (insection && (eq = strchr(s, '=')) != NULL) {
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0) {
                value = trim(eq + 1);
                break;
            }
        }
    }
    if (f) fclose(f);
    if (size <= 0) return 0;
    snprintf(retVal, (size_t)size, "%s", value);
    return (int)strlen(retVal);
}
