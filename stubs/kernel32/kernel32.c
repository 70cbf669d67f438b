/* Stand-in for the kernel32 functions that DiskStat's Native declares for listings and sizes
 * (FindFirstFileExW, FindNextFileW, FindClose, GetCompressedFileSizeW), for test runs on Linux
 * only. It does the real work on the Linux file system; DiskStat.exe.config beside it sends Mono
 * here. Names come and go as UTF-16, as Windows hands them. */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define FILE_ATTRIBUTE_REPARSE_POINT 0x400
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define INVALID_FILE_SIZE 0xFFFFFFFFu
/* Seconds from 1601-01-01, where a FILETIME starts, to 1970-01-01. */
#define EPOCH_DIFFERENCE 11644473600LL

typedef struct {
    uint32_t low;
    uint32_t high;
} filetime;

typedef struct {
    uint32_t attributes;
    filetime creation_time;
    filetime last_access_time;
    filetime last_write_time;
    uint32_t size_high;
    uint32_t size_low;
    uint32_t reserved0;
    uint32_t reserved1;
    uint16_t file_name[260];
    uint16_t alternate_file_name[14];
} win32_find_data;

typedef struct {
    DIR *dir;
    char *path;
} find_handle;

/* UTF-16 to a freshly allocated UTF-8 string. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length])
        length++;
    char *result = malloc(length * 3 + 1), *out = result;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

/* UTF-8 into a UTF-16 buffer of the given size, cut short where it is full. */
static void to_utf16(const char *text, uint16_t *out, size_t size)
{
    const unsigned char *in = (const unsigned char *)text;
    size_t n = 0;
    while (*in && n + 2 < size) {
        uint32_t c = *in++;
        if (c >= 0xF0) {
            c = ((c & 0x07) << 18) | ((in[0] & 0x3F) << 12) | ((in[1] & 0x3F) << 6) | (in[2] & 0x3F);
            in += 3;
        } else if (c >= 0xE0) {
            c = ((c & 0x0F) << 12) | ((in[0] & 0x3F) << 6) | (in[1] & 0x3F);
            in += 2;
        } else if (c >= 0xC0) {
            c = ((c & 0x1F) << 6) | (in[0] & 0x3F);
            in += 1;
        }
        if (c >= 0x10000) {
            out[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
}

static filetime to_filetime(struct timespec time)
{
    uint64_t ticks = (uint64_t)(time.tv_sec + EPOCH_DIFFERENCE) * 10000000u + (uint64_t)time.tv_nsec / 100u;
    filetime result = { (uint32_t)ticks, (uint32_t)(ticks >> 32) };
    return result;
}

/* Fills the find data from the next entry; 0 when the folder has no more. */
static int read_entry(find_handle *handle, win32_find_data *data)
{
    struct dirent *entry = readdir(handle->dir);
    if (entry == NULL)
        return 0;

    memset(data, 0, sizeof *data);
    to_utf16(entry->d_name, data->file_name, 260);

    size_t length = strlen(handle->path) + strlen(entry->d_name) + 2;
    char *path = malloc(length);
    strcpy(path, handle->path);
    strcat(path, "/");
    strcat(path, entry->d_name);

    struct stat info, target;
    if (lstat(path, &info) == 0) {
        /* A link is a reparse point; one that leads to a folder is a folder as well. */
        if (S_ISLNK(info.st_mode)) {
            data->attributes = FILE_ATTRIBUTE_REPARSE_POINT;
            if (stat(path, &target) == 0 && S_ISDIR(target.st_mode))
                data->attributes |= FILE_ATTRIBUTE_DIRECTORY;
        } else if (S_ISDIR(info.st_mode)) {
            data->attributes = FILE_ATTRIBUTE_DIRECTORY;
        } else {
            data->attributes = FILE_ATTRIBUTE_NORMAL;
            data->size_high = (uint32_t)((uint64_t)info.st_size >> 32);
            data->size_low = (uint32_t)info.st_size;
        }
        data->creation_time = to_filetime(info.st_ctim);
        data->last_access_time = to_filetime(info.st_atim);
        data->last_write_time = to_filetime(info.st_mtim);
    }
    free(path);
    return 1;
}

/* lpFileName is a Windows pattern, "folder\*": the folder is listed whole. */
void *FindFirstFileExW(const uint16_t *lpFileName, int fInfoLevelId, win32_find_data *lpFindFileData,
                       int fSearchOp, void *lpSearchFilter, uint32_t dwAdditionalFlags)
{
    char *path = to_utf8(lpFileName);
    size_t length = strlen(path);
    if (length >= 2 && path[length - 1] == '*' && (path[length - 2] == '\\' || path[length - 2] == '/'))
        path[length - 2] = 0;

    DIR *dir = opendir(path);
    if (dir == NULL) {
        free(path);
        return INVALID_HANDLE_VALUE;
    }
    find_handle *handle = malloc(sizeof *handle);
    handle->dir = dir;
    handle->path = path;
    if (!read_entry(handle, lpFindFileData)) {
        closedir(dir);
        free(path);
        free(handle);
        errno = ENOENT;
        return INVALID_HANDLE_VALUE;
    }
    errno = 0;
    return handle;
}

int FindNextFileW(void *hFindFile, win32_find_data *lpFindFileData)
{
    return read_entry((find_handle *)hFindFile, lpFindFileData);
}

int FindClose(void *hFindFile)
{
    find_handle *handle = (find_handle *)hFindFile;
    closedir(handle->dir);
    free(handle->path);
    free(handle);
    return 1;
}

uint32_t GetCompressedFileSizeW(const uint16_t *lpFileName, uint32_t *lpFileSizeHigh)
{
    char *path = to_utf8(lpFileName);
    struct stat info;
    int result = stat(path, &info);
    free(path);
    if (result != 0) {
        *lpFileSizeHigh = 0;
        return INVALID_FILE_SIZE;
    }
    errno = 0;
    *lpFileSizeHigh = (uint32_t)((uint64_t)info.st_size >> 32);
    return (uint32_t)info.st_size;
}
