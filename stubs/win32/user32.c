/* Stands in for Windows' user32.dll: the screen's size and the player's window, kept in statics. */
#include <stdint.h>
#include <string.h>

static intptr_t style;
static int place[4];
static int screen[2] = { 1920, 1080 };

/* the host sets the display's size and reads where the window was put */
void SetScreenSize(int w, int h) { screen[0] = w; screen[1] = h; }
void GetWindowPlace(int *out) { memcpy(out, place, sizeof place); }

int GetSystemMetrics(int i) { return i == 0 || i == 1 ? screen[i] : 0; }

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
