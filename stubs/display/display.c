/* Stand-in for the display that ScreenResolution asks through user32/gdi32 (Windows only):
 * GetDesktopWindow, GetDC, ReleaseDC and GetDeviceCaps(DESKTOPHORZRES/DESKTOPVERTRES) answered from
 * $SNITCH_HOST_DIR/display.json ({"Width": ..., "Height": ...}). The build names it
 * libUser32.dll.so and libgdi32.dll.so, the names .NET probes for "User32.dll" and "gdi32.dll". */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DESKTOPVERTRES 117
#define DESKTOPHORZRES 118

void *GetDesktopWindow(void)
{
    return (void *)1;
}

void *GetDC(void *window)
{
    return window;
}

int ReleaseDC(void *window, void *hdc)
{
    return 1;
}

int GetDeviceCaps(void *hdc, int index)
{
    const char *key = index == DESKTOPHORZRES ? "\"Width\"" : index == DESKTOPVERTRES ? "\"Height\"" : NULL;
    const char *dir = getenv("SNITCH_HOST_DIR");
    char path[4096], text[4096];
    if (key == NULL)
        return 0;
    snprintf(path, sizeof path, "%s/display.json", dir ? dir : "host");
    FILE *file = fopen(path, "r");
    if (file == NULL)
        return 0;
    size_t length = fread(text, 1, sizeof text - 1, file);
    fclose(file);
    text[length] = '\0';
    char *at = strstr(text, key);
    at = at ? strchr(at + strlen(key), ':') : NULL;
    return at ? atoi(at + 1) : 0;
}
