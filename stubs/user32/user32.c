/* Stand-in for the Windows API's user32.dll, which Mono on Linux lacks: only PostMessage, which
 * appends "hwnd msg wParam lParam" to the file named by USER32_MESSAGE_LOG (standard error when
 * unset) instead of posting a window message. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

intptr_t PostMessage(int hwnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    const char *path = getenv("USER32_MESSAGE_LOG");
    FILE *out = path ? fopen(path, "a") : stderr;
    if (out == NULL)
        return 0;
    fprintf(out, "%d %u %ld %ld\n", hwnd, msg, (long)wParam, (long)lParam);
    if (out != stderr)
        fclose(out);
    return 1;
}
