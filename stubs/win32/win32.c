/*
 * Stand-in for the few kernel32/user32 calls that Mono lacks (SetDllDirectory, GetConsoleWindow,
 * AllocConsole, ShowWindow). The calling assembly's .config maps kernel32.dll and user32.dll here.
 * There are no windows: a process's console is its terminal, if it has one.
 */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static char dll_directory[4096];

int SetDllDirectory(const char *path)
{
    if (path == NULL)
        dll_directory[0] = 0;
    else
        strncpy(dll_directory, path, sizeof dll_directory - 1);
    return 1;
}

const char *GetDllDirectory(void)
{
    return dll_directory;
}

/* The "window" of a console is its terminal: a handle while standard output is one, else none. */
void *GetConsoleWindow(void)
{
    return isatty(1) ? (void *)1 : NULL;
}

int AllocConsole(void)
{
    return 1;
}

int ShowWindow(void *window, int command)
{
    return window != NULL;
}
