/*
 * Stand-in for the Windows API entry points (kernel32, advapi32, wtsapi32, userenv, user32) that the
 * server and the inspection program call through P/Invoke. Mono maps those DLL names to this library (<dllmap> in the exes'
 * .config files); each function does the plain local equivalent on Linux: one active console
 * session owned by the current user, a process handle or token is the process id, and
 * CreateProcessAsUser starts the command line as a new process (a .exe through mono).
 */
#include <ctype.h>
#include <pwd.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;

/* kernel32 */
static void *console_handler;

BOOL SetConsoleCtrlHandler(void *handler, BOOL add)
{
    console_handler = add ? handler : NULL;
    return 1;
}

void *OpenProcess(uint32_t access, BOOL inherit, uint32_t pid)
{
    return (void *)(intptr_t)pid;
}

BOOL CloseHandle(void *handle)
{
    return 1;
}

uint32_t WTSGetActiveConsoleSessionId(void)
{
    return 0;
}

/* wtsapi32 */
typedef struct
{
    uint32_t SessionID;
    const char *pWinStationName;
    int32_t State; /* 0 = WTSActive */
} WTS_SESSION_INFO;

BOOL WTSEnumerateSessions(void *server, int32_t reserved, int32_t version, WTS_SESSION_INFO **sessions, int32_t *count)
{
    WTS_SESSION_INFO *info = calloc(1, sizeof(WTS_SESSION_INFO));
    info->SessionID = 0;
    info->pWinStationName = "Console";
    info->State = 0;
    *sessions = info;
    *count = 1;
    return 1;
}

BOOL WTSQueryUserToken(uint32_t session, void **token)
{
    *token = (void *)(intptr_t)getpid();
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}

/* Only WTSUserName (5) is asked for: the name of the user running this process, as UTF-16. */
BOOL WTSQuerySessionInformationW(void *server, uint32_t session, int info_class, WCHAR **buffer, intptr_t *bytes)
{
    struct passwd *pw = getpwuid(getuid());
    const char *name = pw ? pw->pw_name : "";
    size_t len = strlen(name);
    WCHAR *text = calloc(len + 1, sizeof(WCHAR));
    for (size_t i = 0; i < len; i++)
        text[i] = (unsigned char)name[i];
    *buffer = text;
    *bytes = (intptr_t)((len + 1) * sizeof(WCHAR));
    return info_class == 5;
}

/* advapi32 */
BOOL OpenProcessToken(void *process, int access, void **token)
{
    *token = process;
    return process != NULL;
}

BOOL DuplicateTokenEx(void *token, uint32_t access, void *attributes, int32_t type, int32_t level, void **duplicate)
{
    *duplicate = token;
    return 1;
}

/* userenv: the new process inherits this environment, so the block is empty. */
BOOL CreateEnvironmentBlock(void **environment, void *token, BOOL inherit)
{
    *environment = calloc(2, sizeof(WCHAR));
    return 1;
}

BOOL DestroyEnvironmentBlock(void *environment)
{
    free(environment);
    return 1;
}

typedef struct
{
    void *process;
    void *thread;
    int32_t processId;
    int32_t threadId;
} PROCESS_INFORMATION;

static char *to_utf8(const WCHAR *text)
{
    size_t len = 0;
    while (text[len])
        len++;
    char *out = malloc(len * 3 + 1), *p = out;
    for (size_t i = 0; i < len; i++)
    {
        WCHAR c = text[i];
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Splits a Windows command line into arguments; double quotes group spaces. */
static int split_command_line(char *line, char **argv, int max)
{
    int argc = 0;
    char *out = line;
    while (*line && argc < max - 1)
    {
        while (isspace((unsigned char)*line))
            line++;
        if (!*line)
            break;
        argv[argc++] = out;
        int quoted = 0;
        while (*line && (quoted || !isspace((unsigned char)*line)))
        {
            if (*line == '"')
                quoted = !quoted;
            else
                *out++ = *line;
            line++;
        }
        if (*line)
            line++;
        *out++ = 0;
    }
    argv[argc] = NULL;
    return argc;
}

BOOL CreateProcessAsUser(void *token, const WCHAR *application, const WCHAR *command_line, void *process_attributes,
                         void *thread_attributes, BOOL inherit, uint32_t flags, void *environment,
                         const WCHAR *current_directory, void *startup_info, PROCESS_INFORMATION *info)
{
    char *line = to_utf8(command_line ? command_line : application);
    char *directory = current_directory ? to_utf8(current_directory) : NULL;
    char *argv[66];
    int argc = split_command_line(line, argv + 1, 65);
    char **args = argv + 1;
    size_t len = argc ? strlen(args[0]) : 0;
    if (len > 4 && strcasecmp(args[0] + len - 4, ".exe") == 0)
    {
        argv[0] = "mono";
        args = argv;
    }

    /* The new process is a grandchild, so it is not left as a zombie of this one. */
    int fds[2];
    if (argc == 0 || pipe(fds) != 0)
        return 0;
    pid_t child = fork();
    if (child == 0)
    {
        pid_t grandchild = fork();
        if (grandchild == 0)
        {
            close(fds[0]);
            close(fds[1]);
            setsid();
            if (directory && chdir(directory) != 0)
                _exit(127);
            execvp(args[0], args);
            _exit(127);
        }
        if (write(fds[1], &grandchild, sizeof grandchild) != sizeof grandchild)
            _exit(1);
        _exit(0);
    }
    close(fds[1]);
    pid_t pid = -1;
    if (read(fds[0], &pid, sizeof pid) != sizeof pid)
        pid = -1;
    close(fds[0]);
    waitpid(child, NULL, 0);
    free(line);
    free(directory);
    if (pid <= 0)
        return 0;
    info->process = (void *)(intptr_t)pid;
    info->thread = NULL;
    info->processId = pid;
    info->threadId = 0;
    return 1;
}

/* user32: Mono's windows take no Win32 messages, so a message sent to one is left unhandled (0). */
int32_t SendMessage(void *hwnd, int msg, void *wparam, const char *lparam)
{
    return 0;
}
