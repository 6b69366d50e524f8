/* Stands in for Windows' Comdlg32.dll: the file dialog prints its title and reads the chosen path as one line from fd 0. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

typedef struct {
    uint32_t lStructSize; void *hwndOwner, *hInstance; const uint16_t *lpstrFilter; uint16_t *lpstrCustomFilter;
    uint32_t nMaxCustFilter, nFilterIndex; uint16_t *lpstrFile; uint32_t nMaxFile; uint16_t *lpstrFileTitle;
    uint32_t nMaxFileTitle; const uint16_t *lpstrInitialDir, *lpstrTitle; uint32_t Flags;
    uint16_t nFileOffset, nFileExtension; const uint16_t *lpstrDefExt; intptr_t lCustData;
    void *lpfnHook; const uint16_t *lpTemplateName; void *pvReserved; uint32_t dwReserved, FlagsEx;
} OPENFILENAMEW;

static int dialog(OPENFILENAMEW *o, int save) {
    const uint16_t *t = o->lpstrTitle;
    for (; t && *t; t++) {
        uint32_t c = *t;
        if (c >= 0xD800 && c < 0xDC00 && t[1]) c = 0x10000 + ((c - 0xD800) << 10) + (*++t - 0xDC00);
        if (c < 0x80) putchar(c);
        else if (c < 0x800) { putchar(0xC0 | c >> 6); putchar(0x80 | (c & 63)); }
        else if (c < 0x10000) { putchar(0xE0 | c >> 12); putchar(0x80 | (c >> 6 & 63)); putchar(0x80 | (c & 63)); }
        else { putchar(0xF0 | c >> 18); putchar(0x80 | (c >> 12 & 63)); putchar(0x80 | (c >> 6 & 63)); putchar(0x80 | (c & 63)); }
    }
    putchar('\n');
    fflush(stdout);
    unsigned char b;
    uint32_t n = 0, c, dot = 0, max = o->nMaxFile - 1;
    while (read(0, &b, 1) == 1 && b != '\n') {
        if (b == '\r') continue;
        int k = b < 0x80 ? 0 : b < 0xE0 ? 1 : b < 0xF0 ? 2 : 3;
        c = k ? b & (0x3F >> k) : b;
        for (; k > 0 && read(0, &b, 1) == 1; k--) c = c << 6 | (b & 63);
        if (c == '.') dot = 1;
        if (c == '/' || c == '\\') dot = 0;
        if (c >= 0x10000 && n + 1 < max) { c -= 0x10000; o->lpstrFile[n++] = 0xD800 | c >> 10; c = 0xDC00 | (c & 0x3FF); }
        if (n < max) o->lpstrFile[n++] = c;
    }
    if (!n) return 0;
    if (save && !dot && o->lpstrDefExt && *o->lpstrDefExt) {
        if (n < max) o->lpstrFile[n++] = '.';
        for (const uint16_t *e = o->lpstrDefExt; *e && n < max; e++) o->lpstrFile[n++] = *e;
    }
    o->lpstrFile[n] = 0;
    return 1;
}

int GetOpenFileNameW(OPENFILENAMEW *o) { return dialog(o, 0); }
int GetSaveFileNameW(OPENFILENAMEW *o) { return dialog(o, 1); }
