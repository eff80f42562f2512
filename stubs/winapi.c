/* Stand-in for the Windows API calls that the project makes (user32), for machines without
 * Windows. Built as libuser32.so and placed beside the assemblies, where Mono finds a
 * DllImport("user32.dll"). */
#include <stdint.h>

/* user32 SendMessageTimeout: there are no other top-level windows to notify; the message is
 * taken as delivered to all of them. */
intptr_t SendMessageTimeout(intptr_t hWnd, unsigned int msg, uintptr_t wParam, const void *lParam,
                            unsigned int flags, unsigned int timeout, uintptr_t *result)
{
    if (result)
        *result = 0;
    return 1;
}
