/* Stand-in for the Windows libraries dwmapi.dll, uxtheme.dll and user32.dll, which Mono on Linux
 * does not have: the four functions src/LibraryWindow.cs declares, each doing nothing and answering
 * success. The build compiles this file as libdwmapi.so, libuxtheme.so and libuser32.so. */
#include <stdint.h>

int DwmSetWindowAttribute(void *window, int attribute, int *value, int size) { return 0; }
int SetWindowTheme(void *window, const uint16_t *application, const uint16_t *subId) { return 0; }
intptr_t SendMessage(void *window, int message, intptr_t parameter, const uint16_t *text) { return 1; }
void NotifyWinEvent(unsigned eventId, void *window, int objectId, int childId) { }
