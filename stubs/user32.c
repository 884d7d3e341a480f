/*
 * Stand-in for the two user32.dll calls with which MainForm.OnMouseDown hands the header
 * drag to Windows (ReleaseCapture, SendMessage). It is not Windows: under Mono there is no
 * system move loop to hand the drag to, so the calls only succeed and do nothing, which lets a
 * press on the header go through without an EntryPointNotFoundException.
 */
#include <stdint.h>

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(intptr_t window, int message, int wParam, int lParam)
{
    (void)window;
    (void)message;
    (void)wParam;
    (void)lParam;
    return 0;
}
