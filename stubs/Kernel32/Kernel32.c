/* Stand-in for the Windows console-control call of Kernel32: SetConsoleCtrlHandler keeps the
   handler and calls it with CTRL_C_EVENT, from a thread of its own, when the process gets SIGINT.
   The signal handler only writes to a pipe; the thread reads it. */
#include <pthread.h>
#include <signal.h>
#include <string.h>
#include <unistd.h>

#define CTRL_C_EVENT 0

typedef int (*handler_routine)(int ctrl_type);

static handler_routine handler;
static int signal_pipe[2];
static pthread_t watcher;
static int started;

static void on_sigint(int signal_number)
{
    char c = 0;
    (void)signal_number;
    if (write(signal_pipe[1], &c, 1) < 0) {
        /* nothing can be done inside a signal handler */
    }
}

static void *watch(void *unused)
{
    char c;
    (void)unused;
    while (read(signal_pipe[0], &c, 1) == 1) {
        if (handler) {
            handler(CTRL_C_EVENT);
        }
    }
    return NULL;
}

int SetConsoleCtrlHandler(handler_routine routine, int add)
{
    struct sigaction action;

    if (!add) {
        if (handler == routine) {
            handler = NULL;
        }
        return 1;
    }

    handler = routine;
    if (!started) {
        if (pipe(signal_pipe) != 0 || pthread_create(&watcher, NULL, watch, NULL) != 0) {
            return 0;
        }
        memset(&action, 0, sizeof(action));
        action.sa_handler = on_sigint;
        sigaction(SIGINT, &action, NULL);
        started = 1;
    }
    return 1;
}
