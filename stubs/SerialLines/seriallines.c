/*
 * A stand-in for a serial port's modem lines (RTS, DTR, CTS, DSR, CD): a pseudo-terminal has none,
 * so Mono's SerialPort fails to open one with "Inappropriate ioctl for device". Loaded with
 * LD_PRELOAD, this ioctl() calls the real one and, when a modem-control request fails, reports
 * success, with CTS, DSR and CD set for TIOCMGET. A pty linked as COMn then serves as that port.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    }
    return result;
}
