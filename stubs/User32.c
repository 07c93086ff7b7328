/*
 * Stand-in for Windows' User32.dll, which does not exist on this machine.
 * It holds the one member that the bridge calls, SendMessage. There are no
 * windows here to deliver to, so it prints what the target window would
 * receive. Build: gcc -shared -fPIC -o stubs/libUser32.dll.so stubs/User32.c
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

/* Laid out as Program.cs declares it; .NET marshals lpData as UTF-16 here */
typedef struct {
    intptr_t dwData;
    int cbData;
    char *lpData;
} COPYDATASTRUCT;

int SendMessage(void *hWnd, int Msg, intptr_t wParam, COPYDATASTRUCT *lParam)
{
    /* cbData / 2 UTF-16 characters, terminator included, where printing stops; each takes at most 3 bytes in UTF-8 */
    size_t inLeft = (size_t)(lParam->cbData / 2) * 2;
    size_t outLeft = inLeft / 2 * 3;
    char *text = malloc(outLeft + 1);
    char *in = lParam->lpData, *out = text;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    *out = '\0';

    printf("User32 stand-in SendMessage: hWnd=%p Msg=0x%X wParam=%ld cbData=%d lpData=%s\n",
           hWnd, Msg, (long)wParam, lParam->cbData, text);
    fflush(stdout);
    free(text);
    return 0;
}
