/* Stand-in for the Windows API call that sets the system clock (kernel32 SetSystemTime).
 * It never touches this machine's clock: it records the UTC time it was asked to set in
 * $SNITCH_HOST_DIR/systemtime.txt, where the host's clock is kept. The build names it
 * libkernel32.dll.so, the name .NET probes for "kernel32.dll". */
#include <stdio.h>
#include <stdlib.h>

typedef struct
{
    unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

int SetSystemTime(const SYSTEMTIME *time)
{
    const char *dir = getenv("SNITCH_HOST_DIR");
    char path[4096];
    snprintf(path, sizeof path, "%s/systemtime.txt", dir ? dir : "host");
    FILE *file = fopen(path, "w");
    if (file == NULL)
        return 0;
    fprintf(file, "%04u-%02u-%02uT%02u:%02u:%02u.%03uZ", time->wYear, time->wMonth, time->wDay,
            time->wHour, time->wMinute, time->wSecond, time->wMilliseconds);
    fclose(file);
    return 1;
}
