/* Shared by the stand-ins for advapi32.dll and httpapi.dll (see their files): the folder in which they keep
   their state, PRIVOBEX_STUBS_DIR when it is set, else /tmp/privobex-stubs. */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

static void stub_path(char *buffer, size_t size, const char *name)
{
    const char *dir = getenv("PRIVOBEX_STUBS_DIR");
    if (dir == NULL || *dir == '\0')
        dir = "/tmp/privobex-stubs";
    mkdir(dir, 0777);
    snprintf(buffer, size, "%s/%s", dir, name);
}
