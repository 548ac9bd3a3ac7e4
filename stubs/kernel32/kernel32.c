/* Stand-in for the Windows loader calls that the project imports from kernel32.dll
 * (LoadLibraryW, LoadLibrary, GetProcAddress, FreeLibrary), over dlopen/dlsym/dlclose.
 * Loaded into Mono runs with LD_PRELOAD, so that Mono's own mapping of kernel32.dll to its
 * process finds these. Windows path separators are accepted. Handles are small numbers
 * (1, 2, ...) that index the libraries loaded. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_HANDLES 256
static void *loaded[MAX_HANDLES];

static intptr_t load(char *path)
{
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    void *lib = dlopen(path, RTLD_NOW);
    if (!lib)
        return 0;
    for (int i = 0; i < MAX_HANDLES; i++)
        if (!loaded[i]) {
            loaded[i] = lib;
            return i + 1;
        }
    dlclose(lib);
    return 0;
}

static void *lib_of(intptr_t handle)
{
    return handle >= 1 && handle <= MAX_HANDLES ? loaded[handle - 1] : NULL;
}

intptr_t LoadLibrary(const char *name)
{
    if (!name)
        return 0;
    char *path = strdup(name);
    intptr_t handle = load(path);
    free(path);
    return handle;
}

/* UTF-16 (as Windows hands it) to UTF-8 */
intptr_t LoadLibraryW(const uint16_t *name)
{
    if (!name)
        return 0;
    size_t n = 0;
    while (name[n])
        n++;
    char *path = malloc(n * 3 + 1), *out = path;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = name[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
            c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
            *out++ = 0xF0 | (c >> 18);
            *out++ = 0x80 | ((c >> 12) & 0x3F);
        } else if (c >= 0x800) {
            *out++ = 0xE0 | (c >> 12);
        } else if (c >= 0x80) {
            *out++ = 0xC0 | (c >> 6);
            *out++ = 0x80 | (c & 0x3F);
            continue;
        } else {
            *out++ = c;
            continue;
        }
        *out++ = 0x80 | ((c >> 6) & 0x3F);
        *out++ = 0x80 | (c & 0x3F);
    }
    *out = 0;
    intptr_t handle = load(path);
    free(path);
    return handle;
}

void *GetProcAddress(intptr_t handle, const char *proc)
{
    void *lib = lib_of(handle);
    return lib && proc ? dlsym(lib, proc) : NULL;
}

int FreeLibrary(intptr_t handle)
{
    void *lib = lib_of(handle);
    if (!lib)
        return 0;
    loaded[handle - 1] = NULL;
    return dlclose(lib) == 0;
}
