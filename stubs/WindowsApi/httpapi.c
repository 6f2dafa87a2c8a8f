/* Stand-in for the URL reservation (URL ACL) functions of Windows' httpapi.dll, built as libhttpapi.so so that
   Mono finds it for [DllImport("httpapi.dll")].  There is no HTTP.SYS here: the reservations are kept as lines
   "url<TAB>sddl" in the file "urlacl" under PRIVOBEX_STUBS_DIR (see stubs.h).  Like the real functions, these
   return the Win32 error code.  Strings cross as UTF-16, as HTTP.SYS takes them; only ASCII is kept. */
#include <stdint.h>
#include <string.h>
#include "stubs.h"

#define NO_ERROR 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NO_MORE_ITEMS 259
#define HTTP_SERVICE_CONFIG_URLACL_INFO 2
#define HTTP_SERVICE_CONFIG_QUERY_NEXT 1
#define MAX_TEXT 2048
#define MAX_RESERVATIONS 1024

typedef struct { unsigned short major, minor; } httpapi_version;
typedef struct { uint16_t *url_prefix; uint16_t *security_descriptor; } urlacl_set;
typedef struct { int query_type; uint16_t *url_prefix; unsigned token; } urlacl_query;
typedef struct { char url[MAX_TEXT]; char sddl[MAX_TEXT]; } reservation;

static void narrow(char *target, const uint16_t *source)
{
    size_t i;
    for (i = 0; source != NULL && source[i] != 0 && i < MAX_TEXT - 1; i++)
        target[i] = source[i] < 128 ? (char)source[i] : '?';
    target[i] = '\0';
}

static uint16_t *widen(uint16_t *target, const char *source)
{
    size_t i = 0;
    do target[i] = (unsigned char)source[i]; while (source[i++] != '\0');
    return target + i;
}

static int load(reservation *list)
{
    char path[4096], line[2 * MAX_TEXT + 2];
    int count = 0;
    FILE *file;
    stub_path(path, sizeof path, "urlacl");
    if ((file = fopen(path, "r")) == NULL)
        return 0;
    while (count < MAX_RESERVATIONS && fgets(line, sizeof line, file) != NULL)
    {
        char *tab = strchr(line, '\t');
        if (tab == NULL)
            continue;
        *tab = '\0';
        tab[strcspn(tab + 1, "\n") + 1] = '\0';
        snprintf(list[count].url, MAX_TEXT, "%s", line);
        snprintf(list[count].sddl, MAX_TEXT, "%s", tab + 1);
        count++;
    }
    fclose(file);
    return count;
}

static void save(reservation *list, int count)
{
    char path[4096];
    FILE *file;
    int i;
    stub_path(path, sizeof path, "urlacl");
    if ((file = fopen(path, "w")) == NULL)
        return;
    for (i = 0; i < count; i++)
        fprintf(file, "%s\t%s\n", list[i].url, list[i].sddl);
    fclose(file);
}

static int find(reservation *list, int count, const char *url)
{
    int i;
    for (i = 0; i < count; i++)
        if (strcasecmp(list[i].url, url) == 0)
            return i;
    return -1;
}

unsigned HttpInitialize(httpapi_version version, unsigned flags, void *reserved)
{
    return NO_ERROR;
}

unsigned HttpTerminate(unsigned flags, void *reserved)
{
    return NO_ERROR;
}

unsigned HttpSetServiceConfiguration(void *handle, int configId, urlacl_set *info, unsigned length, void *overlapped)
{
    static reservation list[MAX_RESERVATIONS];
    reservation added;
    int count;
    if (configId != HTTP_SERVICE_CONFIG_URLACL_INFO || info == NULL || info->url_prefix == NULL || info->security_descriptor == NULL)
        return ERROR_INVALID_PARAMETER;

    count = load(list);
    narrow(added.url, info->url_prefix);
    narrow(added.sddl, info->security_descriptor);
    if (find(list, count, added.url) >= 0)
        return ERROR_ALREADY_EXISTS;
    if (count == MAX_RESERVATIONS)
        return ERROR_INVALID_PARAMETER;
    list[count] = added;
    save(list, count + 1);
    return NO_ERROR;
}

unsigned HttpDeleteServiceConfiguration(void *handle, int configId, urlacl_set *info, unsigned length, void *overlapped)
{
    static reservation list[MAX_RESERVATIONS];
    char url[MAX_TEXT];
    int count, index;
    if (configId != HTTP_SERVICE_CONFIG_URLACL_INFO || info == NULL || info->url_prefix == NULL)
        return ERROR_INVALID_PARAMETER;

    count = load(list);
    narrow(url, info->url_prefix);
    if ((index = find(list, count, url)) < 0)
        return ERROR_FILE_NOT_FOUND;
    memmove(list + index, list + index + 1, (count - index - 1) * sizeof *list);
    save(list, count - 1);
    return NO_ERROR;
}

unsigned HttpQueryServiceConfiguration(void *handle, int configId, urlacl_query *query, unsigned queryLength,
    urlacl_set *output, unsigned outputLength, unsigned *returnLength, void *overlapped)
{
    static reservation list[MAX_RESERVATIONS];
    unsigned needed;
    int count;
    if (configId != HTTP_SERVICE_CONFIG_URLACL_INFO || query == NULL || query->query_type != HTTP_SERVICE_CONFIG_QUERY_NEXT)
        return ERROR_INVALID_PARAMETER;

    count = load(list);
    if (query->token >= (unsigned)count)
        return ERROR_NO_MORE_ITEMS;

    reservation *item = &list[query->token];
    needed = sizeof(urlacl_set) + 2 * (strlen(item->url) + 1 + strlen(item->sddl) + 1);
    if (returnLength != NULL)
        *returnLength = needed;
    if (output == NULL || outputLength < needed)
        return ERROR_INSUFFICIENT_BUFFER;

    output->url_prefix = (uint16_t *)(output + 1);
    output->security_descriptor = widen(output->url_prefix, item->url);
    widen(output->security_descriptor, item->sddl);
    return NO_ERROR;
}
