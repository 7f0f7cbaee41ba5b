/*
 * Stand-in for the controller's serial cable: lets Mono's SerialPort open a pseudo-terminal.
 * A pty refuses the modem-control requests (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) that
 * SerialPort.Open makes for DTR and RTS; where the real call fails with ENOTTY they are answered
 * as done, TIOCMGET with no lines set. Every other call goes to the real ioctl.
 * Loaded with LD_PRELOAD; built by stubs/start and tests/run.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result < 0 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
