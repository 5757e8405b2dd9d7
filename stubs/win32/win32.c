/* Stands in for user32.dll, kernel32.dll and shlwapi.dll under Mono on Linux (mapped by dllmap). */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static int lower(int c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }
static int digit(int c) { return c >= '0' && c <= '9'; }

/* Natural order as the shell sorts: digit runs by value, other chars case-insensitive. */
int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
	if (!a || !b)
		return a == b ? 0 : a ? 1 : -1;
	while (*a && *b) {
		if (digit(*a) && digit(*b)) {
			const uint16_t *x, *y;
			int n, m, i;
			while (*a == '0') a++;
			while (*b == '0') b++;
			for (x = a; digit(*x); x++);
			for (y = b; digit(*y); y++);
			n = x - a; m = y - b;
			if (n != m)
				return n < m ? -1 : 1;
			for (i = 0; i < n; i++)
				if (a[i] != b[i])
					return a[i] < b[i] ? -1 : 1;
			a = x; b = y;
			continue;
		}
		if (lower(*a) != lower(*b))
			return lower(*a) < lower(*b) ? -1 : 1;
		a++; b++;
	}
	return *a ? 1 : *b ? -1 : 0;
}

int GetSystemMetrics(int i) { return i == 4 ? 23 : i == 32 || i == 33 ? 4 : 0; }

/* The X11 window manager moves windows here, so these only report success. */
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(void *h, unsigned msg, intptr_t w, intptr_t l) { return 0; }

static char dir[4096];
int SetDllDirectory(const char *p)
{
	snprintf(dir, sizeof dir, "%s", p ? p : "");
	return 1;
}

void *LoadLibrary(const uint16_t *w)
{
	char s[4096], t[8192];
	size_t n = 0;
	void *h = 0;
	for (; w && *w && n < sizeof s - 4; w++) {
		unsigned c = *w == '\\' ? '/' : *w;
		if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
		if (c < 0x80) s[n++] = c;
		else if (c < 0x800) s[n++] = 0xC0 | c >> 6, s[n++] = 0x80 | (c & 63);
		else if (c < 0x10000) s[n++] = 0xE0 | c >> 12, s[n++] = 0x80 | (c >> 6 & 63), s[n++] = 0x80 | (c & 63);
		else s[n++] = 0xF0 | c >> 18, s[n++] = 0x80 | (c >> 12 & 63), s[n++] = 0x80 | (c >> 6 & 63), s[n++] = 0x80 | (c & 63);
	}
	s[n] = 0;
	if (*dir && s[0] != '/') {
		snprintf(t, sizeof t, "%s/%s", dir, s);
		h = dlopen(t, RTLD_NOW);
	}
	return h ? h : dlopen(s, RTLD_NOW);
}

int FreeLibrary(void *h) { return h && dlclose(h) == 0; }
