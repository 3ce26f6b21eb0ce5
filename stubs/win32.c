/*
 * Stand-in for the Windows libraries that PelvoVo calls (kernel32, user32, wininet, cryptui),
 * for Linux under Mono. The build compiles this one file into libkernel32.so, libuser32.so,
 * libwininet.so and libcryptui.so beside PelvoVo.exe.
 *
 * kernel32: a file mapping handle is a file descriptor that the caller left open for this
 * process; MapViewOfFile maps all of it, shared and writable.
 * user32 (the window manager) and cryptui (the certificate viewer) are not rebuilt: they find
 * no window and report success. wininet's URL cache is Internet Explorer's and is empty here.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

#define MAX_VIEWS 16
static struct { void *addr; size_t size; } views[MAX_VIEWS];

/* kernel32 */

void *MapViewOfFile(void *handle, DWORD access, DWORD offset_high, DWORD offset_low, size_t bytes)
{
    int fd = (int)(intptr_t)handle;
    struct stat st;
    if (fstat(fd, &st) != 0 || st.st_size <= 0)
        return NULL;
    void *addr = mmap(NULL, (size_t)st.st_size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    if (addr == MAP_FAILED)
        return NULL;
    for (int i = 0; i < MAX_VIEWS; i++) {
        if (views[i].addr == NULL) {
            views[i].addr = addr;
            views[i].size = (size_t)st.st_size;
            return addr;
        }
    }
    munmap(addr, (size_t)st.st_size);
    return NULL;
}

BOOL UnmapViewOfFile(void *addr)
{
    for (int i = 0; i < MAX_VIEWS; i++) {
        if (addr != NULL && views[i].addr == addr) {
            msync(addr, views[i].size, MS_SYNC);
            munmap(addr, views[i].size);
            views[i].addr = NULL;
            return 1;
        }
    }
    return 0;
}

BOOL ProcessIdToSessionId(DWORD pid, DWORD *session)
{
    pid_t sid = getsid((pid_t)pid);
    if (sid < 0)
        return 0;
    *session = (DWORD)sid;
    return 1;
}

uint64_t GetTickCount64(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000 + (uint64_t)ts.tv_nsec / 1000000;
}

DWORD GetCurrentThreadId(void)
{
    return (DWORD)syscall(SYS_gettid);
}

/* user32: no window manager */

void *GetForegroundWindow(void) { return NULL; }

DWORD GetWindowThreadProcessId(void *hwnd, DWORD *pid)
{
    if (pid != NULL)
        *pid = 0;
    return 0;
}

BOOL AttachThreadInput(DWORD attach, DWORD attach_to, BOOL fattach) { return 1; }
BOOL SetForegroundWindow(void *hwnd) { return 1; }
BOOL BringWindowToTop(void *hwnd) { return 1; }
intptr_t SendMessageW(void *hwnd, DWORD msg, intptr_t wparam, intptr_t lparam) { return 0; }
BOOL SetProcessDPIAware(void) { return 1; }
void *FindWindowExW(void *parent, void *after, const WCHAR *cls, const WCHAR *title) { return NULL; }
void *GetDlgItem(void *dlg, int id) { return NULL; }

/* cryptui: no certificate viewer; says that it was reached */

BOOL CryptUIDlgViewContext(DWORD type, const void *context, void *hwnd, const WCHAR *title, DWORD flags, void *reserved)
{
    fputs("CryptUIDlgViewContext: ", stderr);
    for (const WCHAR *p = title; p != NULL && *p != 0; p++)
        fputc(*p < 0x80 ? (char)*p : '?', stderr);
    fputc('\n', stderr);
    return 1;
}

/* wininet: the URL cache is empty */

void *FindFirstUrlCacheEntryW(const WCHAR *pattern, void *entry, DWORD *size)
{
    if (size != NULL)
        *size = 0;
    return NULL;
}

BOOL FindNextUrlCacheEntryW(void *handle, void *entry, DWORD *size) { return 0; }
BOOL FindCloseUrlCache(void *handle) { return 1; }
BOOL DeleteUrlCacheEntryW(const WCHAR *url) { return 0; }
