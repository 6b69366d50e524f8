/* Stands in for Windows' user32.dll: the screen's size and the player's window, kept in statics. */
#include <stdint.h>
#include <string.h>

static intptr_t style;
static int place[4];

int GetSystemMetrics(int i) { return i == 0 ? 1920 : i == 1 ? 1080 : 0; }

intptr_t FindWindow(const char *cls, const char *name) { return cls && !strcmp(cls, "UnityWndClass"); }

intptr_t SetWindowLong(intptr_t hwnd, int index, int value) {
    intptr_t old = style;
    style = value;
    return old;
}

int SetWindowPos(intptr_t hwnd, int after, int x, int y, int cx, int cy, unsigned flags) {
    place[0] = x; place[1] = y; place[2] = cx; place[3] = cy;
    return 1;
}
