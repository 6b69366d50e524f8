/* Stands in for Windows' Shlwapi.dll: StrCmpLogicalW, the natural order of UTF-16 strings. */
#include <stdint.h>

static int low(uint16_t c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }
static int digit(uint16_t c) { return c >= '0' && c <= '9'; }

int StrCmpLogicalW(const uint16_t *a, const uint16_t *b) {
    while (*a && *b) {
        if (digit(*a) && digit(*b)) {
            while (*a == '0') a++;
            while (*b == '0') b++;
            int n = 0, m = 0, d = 0;
            while (digit(a[n])) n++;
            while (digit(b[m])) m++;
            if (n != m) return n < m ? -1 : 1;
            for (int i = 0; i < n && !d; i++) d = a[i] - b[i];
            if (d) return d < 0 ? -1 : 1;
            a += n; b += m;
        } else {
            int d = low(*a++) - low(*b++);
            if (d) return d < 0 ? -1 : 1;
        }
    }
    return *a ? 1 : *b ? -1 : 0;
}
