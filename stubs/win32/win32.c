/*
 * Stand-in for the Win32 DLLs (kernel32, user32, urlmon) on Linux under Mono: only the functions that
 * the launcher's running code calls. Mono reaches it through the <dllmap> entries in
 * EvdeVel.Common.dll.config, which the build writes beside EvdeVel.Common.dll on Linux.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef void *HMODULE;

/* No debugger listens here, so the debug string goes nowhere, as on Windows without one. */
void OutputDebugStringA(const char *text)
{
    (void)text;
}

/* A program started from a terminal already writes to it. */
BOOL AttachConsole(int processId)
{
    (void)processId;
    return 1;
}

BOOL FreeConsole(void)
{
    return 1;
}

/* Takes the Windows-style path the launcher builds: backslashes become slashes. */
HMODULE LoadLibrary(const char *fileName)
{
    char *path;
    char *p;
    HMODULE module;

    if (fileName == NULL)
    {
        return NULL;
    }
    path = strdup(fileName);
    for (p = path; *p; p++)
    {
        if (*p == '\\')
        {
            *p = '/';
        }
    }
    module = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    return module;
}

void *GetProcAddress(HMODULE module, const char *procName)
{
    return module == NULL ? NULL : dlsym(module, procName);
}

BOOL FreeLibrary(HMODULE module)
{
    return module != NULL && dlclose(module) == 0;
}

/* Window messages for the loader ActiveX cannot reach its stand-in control: answered, nothing else. */
intptr_t SendMessage(void *window, int message, intptr_t wParam, intptr_t lParam)
{
    (void)window;
    (void)message;
    (void)wParam;
    (void)lParam;
    return 0;
}

/* Windows of another process cannot be joined under Mono: the window stays where it is. */
void *SetParent(void *child, void *newParent)
{
    (void)child;
    (void)newParent;
    return NULL;
}

/* urlmon: the session's user agent is kept for the process; nothing else here reads it. */
static char sessionUserAgent[512];

int UrlMkSetSessionOption(int option, const char *buffer, int length, int reserved)
{
    (void)reserved;
    if (option == 0x10000001 && buffer != NULL)
    {
        if (length < 0 || length >= (int)sizeof(sessionUserAgent))
        {
            length = sizeof(sessionUserAgent) - 1;
        }
        memcpy(sessionUserAgent, buffer, length);
        sessionUserAgent[length] = 0;
    }
    return 0;
}
