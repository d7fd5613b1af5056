/*
 * Stand-in for the Windows shell (shell32.dll), which these machines do not have.
 * It is not the shell: it lets DortelorFile.OpenFolderAndSelectItem run here.
 * SHParseDisplayName gives a pidl (here the path itself in UTF-8, allocated with malloc,
 * as the caller frees it with Marshal.FreeCoTaskMem) for a path that exists, and a null
 * pidl for one that does not. SHOpenFolderAndSelectItems prints one line naming the folder
 * and the items it was asked to select.
 * Built by the test project into its output folder as libshell32.dll.so.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

static char *utf16_to_utf8(const uint16_t *name)
{
    size_t length = 0;
    while (name[length] != 0)
    {
        length++;
    }

    size_t inLeft = length * 2, outLeft = length * 3 + 1;
    char *in = (char *)name, *result = calloc(outLeft, 1), *out = result;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    return result;
}

int32_t SHParseDisplayName(const uint16_t *name, void *bindingContext, void **pidl, uint32_t sfgaoIn, uint32_t *psfgaoOut)
{
    struct stat info;
    char *path = utf16_to_utf8(name);

    *psfgaoOut = 0;
    if (stat(path, &info) != 0)
    {
        free(path);
        *pidl = NULL;
        return (int32_t)0x80070002; /* HRESULT of ERROR_FILE_NOT_FOUND */
    }

    *pidl = path;
    return 0;
}

int32_t SHOpenFolderAndSelectItems(void *pidlFolder, uint32_t cidl, void **apidl, uint32_t dwFlags)
{
    printf("shell32 stand-in: open folder %s, selecting:", (const char *)pidlFolder);
    for (uint32_t i = 0; i < cidl; i++)
    {
        printf(" %s", (const char *)apidl[i]);
    }
    printf("\n");
    fflush(stdout);
    return 0;
}
