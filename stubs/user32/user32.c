/* Stand-in for Windows' user32 (FindWindow, SendMessage WM_CLOSE) over X11, for WindowCloser on Linux.
   Built as libuser32.so beside SwExtension.dll, where Mono finds it for "user32.dll". */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

#define WM_CLOSE 0x0010

static int has_title(Display *dpy, Window w, const char *title)
{
    Atom names[2] = { XInternAtom(dpy, "_NET_WM_NAME", False), XA_WM_NAME };
    for (int i = 0; i < 2; i++) {
        Atom type;
        int format;
        unsigned long count, after;
        unsigned char *value = NULL;
        int same = XGetWindowProperty(dpy, w, names[i], 0, 1024, False, AnyPropertyType, &type, &format, &count, &after, &value) == Success
            && value != NULL && count == strlen(title) && memcmp(value, title, count) == 0;
        if (value != NULL)
            XFree(value);
        if (same)
            return 1;
    }
    return 0;
}

static Window find(Display *dpy, Window w, const char *title)
{
    Window root, parent, *children, found = 0;
    unsigned int count;
    if (has_title(dpy, w, title))
        return w;
    if (!XQueryTree(dpy, w, &root, &parent, &children, &count))
        return 0;
    for (unsigned int i = 0; i < count && !found; i++)
        found = find(dpy, children[i], title);
    if (children != NULL)
        XFree(children);
    return found;
}

/* The window with the title (the class name is not looked at), 0 when there is none */
void *FindWindow(const char *className, const char *title)
{
    Display *dpy;
    if (title == NULL || (dpy = XOpenDisplay(NULL)) == NULL)
        return NULL;
    Window w = find(dpy, DefaultRootWindow(dpy), title);
    XCloseDisplay(dpy);
    return (void *)w;
}

/* WM_CLOSE asks the window to close (WM_DELETE_WINDOW); other messages are not handled */
int SendMessage(void *hWnd, unsigned int msg, void *wParam, void *lParam)
{
    Display *dpy;
    if (msg != WM_CLOSE || (dpy = XOpenDisplay(NULL)) == NULL)
        return 0;
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = (Window)hWnd;
    ev.xclient.message_type = XInternAtom(dpy, "WM_PROTOCOLS", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = XInternAtom(dpy, "WM_DELETE_WINDOW", False);
    ev.xclient.data.l[1] = CurrentTime;
    XSendEvent(dpy, (Window)hWnd, False, NoEventMask, &ev);
    XCloseDisplay(dpy);
    return 1;
}
