/*
 * Stand-in for the two shell32.dll calls that the recycle bin category makes
 * (SHQueryRecycleBinW, SHEmptyRecycleBinW). It is not Windows: it does their work on this
 * desktop's recycle bin, the freedesktop trash in $XDG_DATA_HOME/Trash, else
 * ~/.local/share/Trash. The query sums the bytes and counts the entries of Trash/files;
 * emptying removes everything in Trash/files and Trash/info. Every drive's bin is the one
 * trash here, so the root path is not looked at.
 */
#define _XOPEN_SOURCE 700
#include <dirent.h>
#include <ftw.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)

typedef struct
{
    int32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

static int64_t summed_bytes;

static void trash_folder(char *buffer, size_t size, const char *part)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && data[0] != '\0')
        snprintf(buffer, size, "%s/Trash/%s", data, part);
    else
        snprintf(buffer, size, "%s/.local/share/Trash/%s", getenv("HOME") ? getenv("HOME") : "", part);
}

static int add_size(const char *path, const struct stat *info, int flag, struct FTW *walk)
{
    (void)path;
    (void)walk;
    if (flag == FTW_F) summed_bytes += info->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *info, int flag, struct FTW *walk)
{
    (void)info;
    (void)flag;
    /* Level 0 is the Trash/files or Trash/info folder itself, which stays. */
    if (walk->level == 0) return 0;
    return remove(path) == 0 ? 0 : 1;
}

int32_t SHQueryRecycleBinW(const uint16_t *root, SHQUERYRBINFO *info)
{
    char files[PATH_MAX];
    DIR *folder;
    struct dirent *entry;
    (void)root;
    if (info == NULL) return E_FAIL;
    info->i64Size = 0;
    info->i64NumItems = 0;
    trash_folder(files, sizeof files, "files");
    folder = opendir(files);
    /* No trash folder yet is an empty bin. */
    if (folder == NULL) return S_OK;
    while ((entry = readdir(folder)) != NULL)
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0) continue;
        info->i64NumItems++;
    }
    closedir(folder);
    summed_bytes = 0;
    nftw(files, add_size, 16, FTW_PHYS);
    info->i64Size = summed_bytes;
    return S_OK;
}

int32_t SHEmptyRecycleBinW(void *owner, const uint16_t *root, uint32_t flags)
{
    static const char *parts[] = { "files", "info" };
    char folder[PATH_MAX];
    struct stat status;
    int failed = 0;
    int i;
    (void)owner;
    (void)root;
    (void)flags;
    for (i = 0; i < 2; i++)
    {
        trash_folder(folder, sizeof folder, parts[i]);
        if (stat(folder, &status) != 0) continue;
        /* Depth first, so each folder is removed after what it holds. */
        if (nftw(folder, remove_entry, 16, FTW_DEPTH | FTW_PHYS) != 0) failed = 1;
    }
    return failed ? E_FAIL : S_OK;
}
