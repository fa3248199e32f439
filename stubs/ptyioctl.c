/* Stand-in for the modem lines of a real serial port, loaded with LD_PRELOAD into mono: a pty has no
 * modem lines, so TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC fail and Mono's SerialPort.Open() gives
 * up. When the real call fails, these four succeed (TIOCMGET reads 0); every other call passes
 * through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    __builtin_va_list ap;
    __builtin_va_start(ap, request);
    void *arg = __builtin_va_arg(ap, void *);
    __builtin_va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        result = 0;
    }
    return result;
}
