/*
 * Stand-in for the modem lines of a serial port, for the serial devices the tests and the host
 * example make with socat (pseudo-terminals). Mono 6.8's SerialPort.Open sets DTR and RTS
 * (TIOCMGET/TIOCMSET) and fails when the port has no modem lines; Linux 5.13 and later answer
 * ENOTTY for a pseudo-terminal, which that Mono does not accept (later Monos do). Preloaded
 * (LD_PRELOAD=libptymodem.so), this library answers those calls on a pseudo-terminal as a port
 * whose modem lines are all low; every other call goes to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Unix98 pseudo-terminal slaves have the major numbers 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    int modem_lines = request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) && modem_lines && is_pty(fd)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
