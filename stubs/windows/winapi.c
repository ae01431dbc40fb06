/* STAND-IN for the Windows host calls the code makes, which don't exist under Mono:
 * shell32 ShellExecuteEx, user32 SetForegroundWindow and kernel32 AttachConsole. Each prints
 * what it was asked ("winapi: ..." on standard output, and appended to the file named by
 * WINAPI_STUB_LOG when set) and answers success. stubs/build.sh builds it as libwinapi.so with
 * the names libshell32.so and libuser32.so beside it, which Mono finds for shell32.dll and
 * user32.dll on LD_LIBRARY_PATH; ElveTec.WinForm.dll.config maps kernel32's AttachConsole here. */
#include <stdio.h>
#include <stdlib.h>

/* SHELLEXECUTEINFO as FileProperties marshals it (strings as UTF-8 under Mono). */
struct shell_execute_info {
	int cbSize;
	unsigned int fMask;
	void *hwnd;
	const char *lpVerb;
	const char *lpFile;
	const char *lpParameters;
	const char *lpDirectory;
	int nShow;
	/* the rest is not read */
};

static void say(const char *format, const char *text, long number)
{
	const char *log_name = getenv("WINAPI_STUB_LOG");
	printf("winapi: ");
	printf(format, text, number);
	printf("\n");
	fflush(stdout);
	if (log_name) {
		FILE *log = fopen(log_name, "a");
		if (log) {
			fprintf(log, format, text, number);
			fprintf(log, "\n");
			fclose(log);
		}
	}
}

int ShellExecuteEx(struct shell_execute_info *info)
{
	say("ShellExecuteEx %s", info->lpVerb, 0);
	say("  file %s", info->lpFile, 0);
	return 1;
}

int SetForegroundWindow(int window)
{
	say("SetForegroundWindow%s %ld", "", window);
	return 1;
}

int AttachConsole(int process)
{
	say("AttachConsole%s %ld", "", process);
	return 1;
}
