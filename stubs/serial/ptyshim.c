/* STAND-IN help for a serial port: lets Mono's SerialPort open a pseudo-terminal as if it were
 * a COM port. Mono sets the DTR/RTS modem lines on open; a pty refuses those ioctls with
 * ENOTTY ("Inappropriate ioctl for device"). Loaded with LD_PRELOAD, this answers TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC with success (no lines set) on a terminal that refuses them,
 * and passes every other call on. Built by stubs/build.sh into stubs/serial/libptyshim.so. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY && isatty(fd) &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
