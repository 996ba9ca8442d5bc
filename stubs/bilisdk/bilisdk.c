/* Stand-in for the live platform's native SDK (bilisdk.dll) and for the user32 window calls that
 * Native.cs makes; neither can be had here. One library loads under both names, so both share one
 * list of windows. emit() stands for the live room's long connection. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define WM_QUIT 0x0012
#define MAX_WINDOWS 64

typedef void (*msg_callback)(int type, const char *content);

static struct window { char class_name[64]; char title[256]; int open; } windows[MAX_WINDOWS];
static int window_count;
static int initialised;
static int login_window; /* handle of the login window shown last, 0 if none */
static msg_callback callback;

static struct window *open_window(void *handle)
{
    long h = (long)handle;
    return h > 0 && h <= window_count && windows[h - 1].open ? &windows[h - 1] : NULL;
}

int init(const char *config) { initialised = 1; return 1; }

int onMsg(msg_callback pfun) { callback = pfun; return 0; }

void emit(int type, const char *content) { if (callback) callback(type, content); }

int showDialog(void *parent)
{
    if (!initialised || open_window((void *)(long)login_window) || window_count == MAX_WINDOWS)
        return 0;
    char exe[4096];
    ssize_t n = readlink("/proc/self/exe", exe, sizeof exe - 1);
    exe[n > 0 ? n : 0] = 0;
    const char *name = strrchr(exe, '/') ? strrchr(exe, '/') + 1 : exe;
    struct window *w = &windows[window_count++];
    snprintf(w->class_name, sizeof w->class_name, "Qt5QWindowIcon");
    snprintf(w->title, sizeof w->title, "%s", name);
    w->open = 1;
    login_window = window_count;
    fprintf(stderr, "[bilisdk stand-in] login window shown: \"%s\"\n", w->title);
    return 1;
}

void *GetForegroundWindow(void)
{
    for (long h = window_count; h > 0; h--)
        if (windows[h - 1].open) return (void *)h;
    return 0;
}

void *FindWindowEx(void *parent, void *after, const char *class_name, const char *title)
{
    for (long h = (long)after + 1; h <= window_count; h++) {
        struct window *w = &windows[h - 1];
        if (w->open && (!class_name || !strcmp(class_name, w->class_name)) && (!title || !strcmp(title, w->title)))
            return (void *)h;
    }
    return 0;
}

void *FindWindow(const char *class_name, const char *title) { return FindWindowEx(0, 0, class_name, title); }

int GetClassName(void *handle, char *buffer, int max_count)
{
    struct window *w = open_window(handle);
    if (!w || max_count <= 0) return 0;
    snprintf(buffer, max_count, "%s", w->class_name);
    return strlen(buffer);
}

int PostMessage(void *handle, unsigned msg, int w_param, int l_param)
{
    struct window *w = open_window(handle);
    if (!w) return 0;
    if (msg == WM_QUIT) {
        w->open = 0;
        fprintf(stderr, "[bilisdk stand-in] login window closed: \"%s\"\n", w->title);
    }
    return 1;
}
