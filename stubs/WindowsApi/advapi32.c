/* Stand-in for the Service Control Manager functions of Windows' advapi32.dll, built as libadvapi32.so so that
   Mono finds it for [DllImport("advapi32.dll")].  There is no Service Control Manager here: a service is a file
   in the "services" folder under PRIVOBEX_STUBS_DIR (see stubs.h) that records how it was created; it never runs,
   so it is always stopped.  Failures set errno to the Win32 error code, which Mono reports as the last error. */
#include <errno.h>
#include <string.h>
#include <unistd.h>
#include "stubs.h"

#define ERROR_INVALID_HANDLE 6
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_EXISTS 1073
#define SERVICE_STOPPED 1

typedef struct { int is_service; char path[4096]; } stub_handle;
typedef struct { unsigned type, current_state, controls, exit_code, service_exit_code, checkpoint, wait_hint; } service_status;
typedef struct { const char *description; } service_description;

static void *fail(int code)
{
    errno = code;
    return NULL;
}

static stub_handle *service_handle(const char *name)
{
    char dir[4096];
    stub_handle *handle = calloc(1, sizeof *handle);
    stub_path(dir, sizeof dir, "services");
    mkdir(dir, 0777);
    handle->is_service = 1;
    snprintf(handle->path, sizeof handle->path, "%s/%s", dir, name);
    return handle;
}

/* the service of a handle, when it still exists */
static int service_exists(stub_handle *handle)
{
    if (handle != NULL && handle->is_service && access(handle->path, F_OK) == 0)
        return 1;
    errno = handle != NULL && handle->is_service ? ERROR_SERVICE_DOES_NOT_EXIST : ERROR_INVALID_HANDLE;
    return 0;
}

void *OpenSCManagerA(const char *machineName, const char *databaseName, unsigned desiredAccess)
{
    return calloc(1, sizeof(stub_handle));
}

void *CreateServiceA(stub_handle *manager, const char *name, const char *displayName, unsigned desiredAccess,
    unsigned serviceType, unsigned startType, unsigned errorControl, const char *binaryPathName,
    const char *loadOrderGroup, unsigned *tagId, const char *dependencies, const char *serviceStartName,
    const char *password)
{
    stub_handle *handle;
    FILE *file;
    if (manager == NULL || manager->is_service || name == NULL)
        return fail(ERROR_INVALID_HANDLE);

    handle = service_handle(name);
    file = fopen(handle->path, "wx");
    if (file == NULL)
    {
        free(handle);
        return fail(ERROR_SERVICE_EXISTS);
    }
    fprintf(file, "DisplayName=%s\nBinaryPathName=%s\nServiceStartName=%s\n",
        displayName ? displayName : "", binaryPathName ? binaryPathName : "", serviceStartName ? serviceStartName : "");
    fclose(file);
    return handle;
}

void *OpenServiceA(stub_handle *manager, const char *name, unsigned desiredAccess)
{
    stub_handle *handle;
    if (manager == NULL || manager->is_service || name == NULL)
        return fail(ERROR_INVALID_HANDLE);

    handle = service_handle(name);
    if (service_exists(handle))
        return handle;
    free(handle);
    return NULL;
}

int ChangeServiceConfig2A(stub_handle *service, unsigned infoLevel, service_description *info)
{
    FILE *file;
    if (!service_exists(service) || (file = fopen(service->path, "a")) == NULL)
        return 0;
    fprintf(file, "Description=%s\n", info != NULL && info->description != NULL ? info->description : "");
    fclose(file);
    return 1;
}

int QueryServiceStatus(stub_handle *service, service_status *status)
{
    if (!service_exists(service))
        return 0;
    memset(status, 0, sizeof *status);
    status->current_state = SERVICE_STOPPED;
    return 1;
}

int DeleteService(stub_handle *service)
{
    return service_exists(service) && unlink(service->path) == 0;
}

int CloseServiceHandle(stub_handle *handle)
{
    if (handle == NULL)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    free(handle);
    return 1;
}
