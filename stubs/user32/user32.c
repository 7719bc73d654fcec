/*
 * Stand-in for the two user32.dll functions that AutoClosingMessageBox imports, for Mono on X11.
 * Built by the viewer's build to libuser32.so beside the exe. Strings arrive as UTF-8.
 * FindWindow: the X11 window whose WM_NAME equals the caption (the class name is not used).
 * SendMessage: WM_CLOSE becomes a WM_DELETE_WINDOW client message; other messages do nothing.
 */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define WM_CLOSE 0x0010

static Window find_by_name(Display *display, Window window, const char *name)
{
    char *window_name = NULL;
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;

    if (XFetchName(display, window, &window_name) && window_name)
    {
        if (strcmp(window_name, name) == 0)
            found = window;
        XFree(window_name);
    }
    if (!found && XQueryTree(display, window, &root, &parent, &children, &count))
    {
        for (i = 0; i < count && !found; i++)
            found = find_by_name(display, children[i], name);
        if (children)
            XFree(children);
    }
    return found;
}

void *FindWindow(const char *class_name, const char *window_name)
{
    Display *display;
    Window found;

    if (!window_name || !(display = XOpenDisplay(NULL)))
        return 0;
    found = find_by_name(display, DefaultRootWindow(display), window_name);
    XCloseDisplay(display);
    return (void *)found;
}

void *SendMessage(void *hwnd, unsigned int msg, void *wparam, void *lparam)
{
    Display *display;
    XEvent event;

    if (msg != WM_CLOSE || !hwnd || !(display = XOpenDisplay(NULL)))
        return 0;
    memset(&event, 0, sizeof(event));
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)hwnd;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, (Window)hwnd, False, NoEventMask, &event);
    XCloseDisplay(display);
    return 0;
}
