/* Stand-in for user32.dll's GetForegroundWindow (Windows only), for SyriNia's message dialogs.
 * Under Xvfb with no window manager nothing holds the input focus, so the foreground window is the
 * topmost mapped child (a Windows Forms client window) of the topmost mapped top-level X11 window;
 * 0 when none is shown. */
#include <stdint.h>
#include <X11/Xlib.h>

/* The topmost mapped child of parent, 0 when it has none. */
static Window topmost_mapped(Display *display, Window parent)
{
    Window root, up, *children, found = 0;
    unsigned int count;
    XWindowAttributes attributes;

    if (!XQueryTree(display, parent, &root, &up, &children, &count))
        return 0;
    while (count > 0 && !found)
    {
        count--;
        if (XGetWindowAttributes(display, children[count], &attributes) && attributes.map_state == IsViewable)
            found = children[count];
    }
    if (children)
        XFree(children);
    return found;
}

intptr_t GetForegroundWindow(void)
{
    Window top, found = 0;
    Display *display = XOpenDisplay(0);

    if (!display)
        return 0;
    top = topmost_mapped(display, DefaultRootWindow(display));
    if (top)
        found = topmost_mapped(display, top);
    XCloseDisplay(display);
    return (intptr_t)found;
}
