/*
 * Stand-in for the Windows session and process API that the gateway's ProcessStartManager calls
 * (wtsapi32, advapi32, userenv and kernel32). It is built as libwtsapi32.so, libadvapi32.so,
 * libuserenv.so and libkernel32.so beside the gateway, where Mono looks for DllImport("<name>.dll").
 * It stands in for a machine with one active user session: tokens are plain non-zero numbers,
 * impersonation and the environment block always succeed, and CreateProcessAsUser starts the
 * command line as a child of this process (a .exe through mono, as Windows would run it).
 */
#include <errno.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

typedef struct {
    int SessionId;
    const char *pWinStationName;
    int State;
} WTS_SESSION_INFO;

typedef struct {
    void *hProcess;
    void *hThread;
    uint32_t dwProcessId;
    uint32_t dwThreadId;
} PROCESS_INFORMATION;

static intptr_t last_handle = 0;

int WTSEnumerateSessions(void *server, int reserved, int version, WTS_SESSION_INFO **sessions, int *count)
{
    WTS_SESSION_INFO *info = calloc(1, sizeof(WTS_SESSION_INFO));
    if (info == NULL)
        return 0;
    info->SessionId = 1;
    info->pWinStationName = "Console\0\0\0";
    info->State = 0; /* WTSActive */
    *sessions = info;
    *count = 1;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}

int WTSQueryUserToken(int session, void **token)
{
    *token = (void *)++last_handle;
    return 1;
}

int DuplicateTokenEx(void *existing, int access, void *attributes, int level, int type, void **token)
{
    *token = (void *)++last_handle;
    return 1;
}

int ImpersonateLoggedOnUser(void *token)
{
    return 1;
}

int RevertToSelf(void)
{
    return 1;
}

int CreateEnvironmentBlock(void **environment, void *token, unsigned inherit)
{
    *environment = NULL; /* the child inherits this process's environment */
    return 1;
}

int DestroyEnvironmentBlock(void *environment)
{
    return 1;
}

int CloseHandle(void *handle)
{
    return 1;
}

int FormatMessage(int flags, void *source, int id, int language, char **buffer, int size, void *arguments)
{
    *buffer = strdup(strerror(id));
    return (int)strlen(*buffer);
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}

/* Converts a UTF-16 string to a new UTF-8 string. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length] != 0)
        length++;
    char *result = malloc(length * 3 + 1), *out = result;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

/* Splits a Windows command line into arguments, in place: blanks part them outside quotes, a
 * quote opens or closes a quoted part, and \" stands for a quote. Leaves argv[0] free for mono. */
static char **split_command_line(char *line)
{
    char **argv = calloc(strlen(line) + 2, sizeof(char *));
    int argc = 1, quoted = 0;
    char *in = line, *out = line;
    while (*in != 0) {
        while (*in == ' ' || *in == '\t')
            in++;
        if (*in == 0)
            break;
        argv[argc++] = out;
        while (*in != 0 && (quoted || (*in != ' ' && *in != '\t'))) {
            if (in[0] == '\\' && in[1] == '"') {
                *out++ = '"';
                in += 2;
            } else if (*in == '"') {
                quoted = !quoted;
                in++;
            } else {
                *out++ = *in++;
            }
        }
        if (*in != 0)
            in++;
        *out++ = 0;
    }
    return argv;
}

static int start_process(char **argv, pid_t *pid)
{
    size_t length = strlen(argv[1]);
    if (length > 4 && strcmp(argv[1] + length - 4, ".exe") == 0) {
        if (access(argv[1], R_OK) != 0)
            return errno;
        argv[0] = "mono";
    } else {
        argv++;
    }

    /* A child starts the program and reports its id, so the program is not this process's child
     * and nothing here has to wait for it. */
    int report[2];
    struct { pid_t pid; int error; } result = { 0, 0 };
    if (pipe(report) != 0)
        return errno;
    pid_t child = fork();
    if (child == 0) {
        result.error = posix_spawnp(&result.pid, argv[0], NULL, NULL, argv, environ);
        write(report[1], &result, sizeof result);
        _exit(0);
    }
    close(report[1]);
    if (child < 0)
        result.error = errno;
    else if (read(report[0], &result, sizeof result) != sizeof result)
        result.error = ECHILD;
    close(report[0]);
    if (child > 0)
        waitpid(child, NULL, 0);
    *pid = result.pid;
    return result.error;
}

int CreateProcessAsUserW(void *token, const uint16_t *application, const uint16_t *command_line,
                         void *process_attributes, void *thread_attributes, int inherit_handles,
                         unsigned flags, void *environment, const uint16_t *directory,
                         void *startup_info, PROCESS_INFORMATION *process_information)
{
    char *line = to_utf8(command_line);
    char **argv = split_command_line(line);
    pid_t pid = 0;
    int error = (argv[1] == NULL) ? EINVAL : start_process(argv, &pid);
    free(argv);
    free(line);

    memset(process_information, 0, sizeof(PROCESS_INFORMATION));
    if (error != 0) {
        errno = error;
        return 0;
    }
    process_information->dwProcessId = (uint32_t)pid;
    return 1;
}

int CreateProcessAsUser(void *token, const uint16_t *application, const uint16_t *command_line,
                        void *process_attributes, void *thread_attributes, int inherit_handles,
                        unsigned flags, void *environment, const uint16_t *directory,
                        void *startup_info, PROCESS_INFORMATION *process_information)
{
    return CreateProcessAsUserW(token, application, command_line, process_attributes, thread_attributes,
                                inherit_handles, flags, environment, directory, startup_info, process_information);
}
