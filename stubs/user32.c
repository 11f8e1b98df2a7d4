/* Stand-in for Windows' user32.dll, so that src/Program.cs runs on Linux. It exports the eleven
   calls that Program.cs imports and answers them from a desktop read from the text file named by
   USER32_DESKTOP (format in README.md). ShowWindow and SetWindowPos change that desktop and print
   one line each on standard output, which is how a run's result is read.
   Build: gcc -shared -fPIC -o DIR/user32.dll.so stubs/user32.c */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { int L, T, R, B; } RECT;
typedef struct { int X, Y; } POINT;
typedef struct { int cbSize; RECT rcMonitor, rcWork; unsigned dwFlags; } MONITORINFO;
typedef struct { long long h; unsigned pid; int visible; long style; int zoomed; RECT r; } WINDOW;

static RECT monitors[64][2];
static WINDOW windows[1024];
static int monitorCount, windowCount, loaded;

static void load(void)
{
    if (loaded++) return;
    const char *path = getenv("USER32_DESKTOP");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[512];
    while (f && fgets(line, sizeof line, f))
    {
        RECT *m = monitors[monitorCount];
        WINDOW *w = &windows[windowCount];
        if (monitorCount < 64 && sscanf(line, " monitor %d %d %d %d %d %d %d %d", &m[0].L, &m[0].T,
                &m[0].R, &m[0].B, &m[1].L, &m[1].T, &m[1].R, &m[1].B) == 8)
            monitorCount++;
        else if (windowCount < 1024 && sscanf(line, " window %lld %u %d %li %d %d %d %d %d", &w->h,
                &w->pid, &w->visible, &w->style, &w->zoomed, &w->r.L, &w->r.T, &w->r.R, &w->r.B) == 9)
            windowCount++;
    }
    if (f) fclose(f);
}

static WINDOW *find(intptr_t h)
{
    load();
    for (int i = 0; i < windowCount; i++)
        if (windows[i].h == h) return &windows[i];
    return NULL;
}

int EnumWindows(int (*callback)(intptr_t, intptr_t), intptr_t lParam)
{
    load();
    for (int i = 0; i < windowCount; i++)
        if (!callback((intptr_t)windows[i].h, lParam)) break;
    return 1;
}

int GetWindowRect(intptr_t h, RECT *r)
{
    WINDOW *w = find(h);
    if (w) *r = w->r;
    return w != NULL;
}

int IsWindowVisible(intptr_t h) { WINDOW *w = find(h); return w && w->visible; }
int IsZoomed(intptr_t h) { WINDOW *w = find(h); return w && w->zoomed; }
int GetWindowLong(intptr_t h, int n) { WINDOW *w = find(h); return w && n == -16 ? (int)w->style : 0; }

unsigned GetWindowThreadProcessId(intptr_t h, unsigned *pid)
{
    WINDOW *w = find(h);
    if (!w) return 0;
    *pid = w->pid;
    return w->pid + 1;
}

/* flags: 0 gives no monitor where none holds the point, 1 the primary one, 2 the nearest. */
intptr_t MonitorFromPoint(POINT pt, unsigned flags)
{
    load();
    intptr_t nearest = 0;
    long long nearestDistance = -1;
    for (int i = 0; i < monitorCount; i++)
    {
        RECT m = monitors[i][0];
        long long dx = pt.X < m.L ? m.L - pt.X : pt.X >= m.R ? pt.X - m.R + 1 : 0;
        long long dy = pt.Y < m.T ? m.T - pt.Y : pt.Y >= m.B ? pt.Y - m.B + 1 : 0;
        if (dx == 0 && dy == 0) return i + 1;
        if (nearestDistance < 0 || dx * dx + dy * dy < nearestDistance)
        {
            nearestDistance = dx * dx + dy * dy;
            nearest = i + 1;
        }
    }
    return flags == 2 ? nearest : flags == 1 && monitorCount > 0 ? 1 : 0;
}

intptr_t MonitorFromWindow(intptr_t h, unsigned flags)
{
    WINDOW *w = find(h);
    if (!w) return 0;
    POINT centre = { (w->r.L + w->r.R) / 2, (w->r.T + w->r.B) / 2 };
    return MonitorFromPoint(centre, flags);
}

int GetMonitorInfo(intptr_t hMonitor, MONITORINFO *mi)
{
    load();
    if (hMonitor < 1 || hMonitor > monitorCount) return 0;
    mi->rcMonitor = monitors[hMonitor - 1][0];
    mi->rcWork = monitors[hMonitor - 1][1];
    mi->dwFlags = hMonitor == 1;
    return 1;
}

int ShowWindow(intptr_t h, int n)
{
    WINDOW *w = find(h);
    if (w && n == 9) w->zoomed = 0;
    printf("ShowWindow %lld %d\n", (long long)h, n);
    fflush(stdout);
    return w && w->visible;
}

int SetWindowPos(intptr_t h, intptr_t after, int x, int y, int cx, int cy, unsigned flags)
{
    WINDOW *w = find(h);
    if (w) w->r = (RECT){ x, y, x + cx, y + cy };
    printf("SetWindowPos %lld %d %d %d %d\n", (long long)h, x, y, cx, cy);
    fflush(stdout);
    return w != NULL;
}
