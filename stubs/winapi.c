/* Stand-in for the Windows API calls that the project makes (kernel32, user32), for machines
 * without Windows. Built as libkernel32.so and libuser32.so and placed beside the assemblies,
 * where Mono finds a DllImport("kernel32.dll") or DllImport("user32.dll"). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <X11/Xlib.h>

/* user32 SendMessageTimeout: there are no other top-level windows to notify; the message is
 * taken as delivered to all of them. */
intptr_t SendMessageTimeout(intptr_t hWnd, unsigned int msg, uintptr_t wParam, const void *lParam,
                            unsigned int flags, unsigned int timeout, uintptr_t *result)
{
    if (result)
        *result = 0;
    return 1;
}

/* kernel32 global memory: handles are small numbers into a table, so that they fit in an int. */
#define MAX_BLOCKS 4096
static void *blocks[MAX_BLOCKS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

intptr_t GlobalAlloc(unsigned int flags, uintptr_t bytes)
{
    void *p = (flags & 0x40) ? calloc(1, bytes ? bytes : 1) : malloc(bytes ? bytes : 1);
    pthread_mutex_lock(&lock);
    intptr_t h = 1;
    while (h < MAX_BLOCKS && blocks[h])
        ++h;
    if (h < MAX_BLOCKS && p)
        blocks[h] = p;
    else {
        free(p);
        h = 0;
    }
    pthread_mutex_unlock(&lock);
    return h;
}

void *GlobalLock(intptr_t h)
{
    return h > 0 && h < MAX_BLOCKS ? blocks[h] : NULL;
}

int GlobalUnlock(intptr_t h)
{
    return 0;
}

intptr_t GlobalFree(intptr_t h)
{
    if (h <= 0 || h >= MAX_BLOCKS || !blocks[h])
        return h;
    pthread_mutex_lock(&lock);
    free(blocks[h]);
    blocks[h] = NULL;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* user32 GetClientRect: under Mono a window handle is the X window id; its size is the client
 * area. */
typedef struct { int left, top, right, bottom; } RECT;

static int ignore_error(Display *d, XErrorEvent *e) { return 0; }

int GetClientRect(intptr_t hWnd, RECT *rect)
{
    static Display *display;
    if (!display) {
        XSetErrorHandler(ignore_error);
        display = XOpenDisplay(NULL);
    }
    Window root;
    int x, y;
    unsigned int width, height, border, depth;
    if (!display || !XGetGeometry(display, (Window)hWnd, &root, &x, &y, &width, &height, &border, &depth))
        return 0;
    rect->left = rect->top = 0;
    rect->right = (int)width;
    rect->bottom = (int)height;
    return 1;
}
