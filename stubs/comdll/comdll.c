/*
 * Stand-in for the client's COM DLLs (otaclient.dll, webclient.dll) that the launcher's -reg and
 * -unreg commands load. The build makes one copy under each name. Registering records the scope
 * (machine or the current user) in "<dll>.registered" beside the DLL; unregistering removes it,
 * and fails for a scope that is not registered.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

#define S_OK 0
#define SELFREG_E_CLASS 0x80040201u

static void StateFile(char *path, size_t size)
{
    Dl_info info;
    dladdr((void *)StateFile, &info);
    snprintf(path, size, "%s.registered", info.dli_fname);
}

/* Bit 1: machine, bit 2: current user. */
static int ReadState(void)
{
    char path[4096];
    int state = 0;
    FILE *file;

    StateFile(path, sizeof(path));
    file = fopen(path, "r");
    if (file != NULL)
    {
        if (fscanf(file, "%d", &state) != 1)
        {
            state = 0;
        }
        fclose(file);
    }
    return state;
}

static unsigned int WriteState(int state)
{
    char path[4096];
    FILE *file;

    StateFile(path, sizeof(path));
    if (state == 0)
    {
        return remove(path) == 0 ? S_OK : SELFREG_E_CLASS;
    }
    file = fopen(path, "w");
    if (file == NULL)
    {
        return SELFREG_E_CLASS;
    }
    fprintf(file, "%d\n", state);
    fclose(file);
    return S_OK;
}

static unsigned int Register(int scope)
{
    return WriteState(ReadState() | scope);
}

static unsigned int Unregister(int scope)
{
    int state = ReadState();
    if ((state & scope) == 0)
    {
        return SELFREG_E_CLASS;
    }
    return WriteState(state & ~scope);
}

unsigned int DllRegisterServer(void)
{
    return Register(1);
}

unsigned int DllUnregisterServer(void)
{
    return Unregister(1);
}

unsigned int HKCUDllRegisterServer(void)
{
    return Register(2);
}

unsigned int HKCUDllUnregisterServer(void)
{
    return Unregister(2);
}
