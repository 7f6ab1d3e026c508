/*
 * Stand-in for the maker's update-service client UpdateServiceCProxy.dll (native), which
 * Intel.EVLEVIA.Utils.UpdateUtils calls. It answers from a local folder instead of the update
 * server: the folder named by the environment variable EVLEVIA_UPDATE_FOLDER, which UpdateUtils
 * sets from the program's appSettings key "UpdateFolder".
 *
 * An update is available when that folder holds a regular file whose name ends in ".update"
 * (with several, the name that sorts last). No variable, no folder or no such file: no update.
 * Download copies the file into the session's own temporary folder, reporting progress through
 * the callback; install only checks that the download is there and changes nothing.
 */
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define UPDATE_FOLDER_VARIABLE "EVLEVIA_UPDATE_FOLDER"
#define PACKAGE_SUFFIX ".update"
#define COPY_CHUNK (64 * 1024)

/* UpdateCommandStatus (Intel.EVLEVIA.Utils). */
enum
{
    STATUS_OK = 0,
    STATUS_INTERNAL_ERROR = 1,
    STATUS_BAD_PARAMETER = 20489,
    STATUS_DOWNLOAD_ERROR = 20492,
    STATUS_INSTALL_ERROR = 20493
};

/* EvleviaUpdateStatus (Intel.EVLEVIA.Utils): the same numbers. */
enum
{
    UPDATE_NO_UPDATE_AVAILABLE = 0,
    UPDATE_AVAILABLE = 1,
    UPDATE_NOT_NEEDED = 5,
    UPDATE_BUNDLE2 = 7
};

/* Callback events. The end of a download is its return with UPDATE_BUNDLE2, not the done event
 * (1): the caller's handler of that event stops the downloading thread, which is the thread that
 * calls back here. */
enum
{
    EVENT_PROGRESS = 2
};

/* UpdateUtils.DownloadProgressInfo. */
typedef struct
{
    uint64_t currentBytes;
    uint64_t totalByes;
} DownloadProgressInfo;

typedef int (*SetEventCallback)(int eventCode, void *info, uint32_t dwFiles, void *userData);

typedef struct
{
    char folder[PATH_MAX];  /* the update folder; empty when none is set */
    char temp[PATH_MAX];    /* the session's temporary folder; empty until a download */
    char package[PATH_MAX]; /* the downloaded copy; empty until a download */
} Session;

/* Finds the update package of the folder; 1 when there is one. */
static int find_package(const char *folder, char *path, size_t size)
{
    DIR *dir;
    struct dirent *entry;
    struct stat info;
    char candidate[PATH_MAX];
    char best[NAME_MAX + 1] = "";
    size_t suffix = strlen(PACKAGE_SUFFIX);

    if (folder[0] == '\0' || (dir = opendir(folder)) == NULL)
    {
        return 0;
    }

    while ((entry = readdir(dir)) != NULL)
    {
        size_t length = strlen(entry->d_name);
        if (length <= suffix || strcmp(entry->d_name + length - suffix, PACKAGE_SUFFIX) != 0)
        {
            continue;
        }

        snprintf(candidate, sizeof candidate, "%s/%s", folder, entry->d_name);
        if (stat(candidate, &info) == 0 && S_ISREG(info.st_mode) && strcmp(entry->d_name, best) > 0)
        {
            snprintf(best, sizeof best, "%s", entry->d_name);
        }
    }

    closedir(dir);
    if (best[0] == '\0')
    {
        return 0;
    }

    snprintf(path, size, "%s/%s", folder, best);
    return 1;
}

static Session *new_session(void)
{
    Session *session = calloc(1, sizeof(Session));
    const char *folder = getenv(UPDATE_FOLDER_VARIABLE);
    if (session != NULL && folder != NULL)
    {
        snprintf(session->folder, sizeof session->folder, "%s", folder);
    }

    return session;
}

/* Copies the package into a new temporary folder of the session, reporting progress. */
static int download(Session *session, const char *source, SetEventCallback callback, void *userData)
{
    struct stat info;
    DownloadProgressInfo progress;
    const char *tmp = getenv("TMPDIR");
    const char *name = strrchr(source, '/') + 1;
    char *buffer;
    FILE *in, *out;
    size_t count;
    int result = STATUS_OK;

    if (stat(source, &info) != 0)
    {
        return STATUS_DOWNLOAD_ERROR;
    }

    snprintf(session->temp, sizeof session->temp, "%s/evlevia-update-XXXXXX", tmp != NULL && tmp[0] != '\0' ? tmp : "/tmp");
    if (mkdtemp(session->temp) == NULL)
    {
        session->temp[0] = '\0';
        return STATUS_DOWNLOAD_ERROR;
    }

    if (snprintf(session->package, sizeof session->package, "%s/%s", session->temp, name) >= (int)sizeof session->package)
    {
        session->package[0] = '\0';
        return STATUS_DOWNLOAD_ERROR;
    }

    buffer = malloc(COPY_CHUNK);
    in = fopen(source, "rb");
    out = fopen(session->package, "wb");
    progress.currentBytes = 0;
    progress.totalByes = (uint64_t)info.st_size;
    while (buffer != NULL && in != NULL && out != NULL && (count = fread(buffer, 1, COPY_CHUNK, in)) > 0)
    {
        if (fwrite(buffer, 1, count, out) != count)
        {
            result = STATUS_DOWNLOAD_ERROR;
            break;
        }

        progress.currentBytes += count;
        if (callback != NULL)
        {
            callback(EVENT_PROGRESS, &progress, 1, userData);
        }
    }

    if (buffer == NULL || in == NULL || out == NULL || ferror(in))
    {
        result = STATUS_DOWNLOAD_ERROR;
    }

    if (in != NULL)
    {
        fclose(in);
    }

    if (out != NULL && fclose(out) != 0)
    {
        result = STATUS_DOWNLOAD_ERROR;
    }

    free(buffer);
    if (result != STATUS_OK)
    {
        unlink(session->package);
        session->package[0] = '\0';
    }

    return result;
}

int EvleviaClientUpdateUtilsInit(void **session)
{
    if (session == NULL)
    {
        return STATUS_BAD_PARAMETER;
    }

    *session = new_session();
    return *session != NULL ? STATUS_OK : STATUS_INTERNAL_ERROR;
}

int EvleviaClientUpdateUtilsGetStatus(void *session, int *status)
{
    char package[PATH_MAX];

    if (session == NULL || status == NULL)
    {
        return STATUS_BAD_PARAMETER;
    }

    *status = find_package(((Session *)session)->folder, package, sizeof package) ? UPDATE_AVAILABLE : UPDATE_NO_UPDATE_AVAILABLE;
    return STATUS_OK;
}

int EvleviaClientUpdateUtilsDownload(void **session, int *status, SetEventCallback callback, void *userData)
{
    char package[PATH_MAX];
    Session *created;

    if (session == NULL || status == NULL)
    {
        return STATUS_BAD_PARAMETER;
    }

    *status = UPDATE_NOT_NEEDED;
    *session = created = new_session();
    if (created == NULL)
    {
        return STATUS_INTERNAL_ERROR;
    }

    if (!find_package(created->folder, package, sizeof package))
    {
        return STATUS_OK;
    }

    if (download(created, package, callback, userData) != STATUS_OK)
    {
        return STATUS_DOWNLOAD_ERROR;
    }

    *status = UPDATE_BUNDLE2;
    return STATUS_OK;
}

int EvleviaClientUpdateUtilsInstall(void *session)
{
    struct stat info;

    if (session == NULL)
    {
        return STATUS_BAD_PARAMETER;
    }

    if (((Session *)session)->package[0] == '\0' || stat(((Session *)session)->package, &info) != 0)
    {
        return STATUS_INSTALL_ERROR;
    }

    return STATUS_OK;
}

void EvleviaClientUpdateUtilsCleanup(void *session)
{
    Session *s = session;

    if (s == NULL)
    {
        return;
    }

    if (s->package[0] != '\0')
    {
        unlink(s->package);
    }

    if (s->temp[0] != '\0')
    {
        rmdir(s->temp);
    }

    free(s);
}
