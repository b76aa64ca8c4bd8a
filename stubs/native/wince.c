/*
 * Stand-in for the Windows CE device's native libraries (Btdrt.dll, BthUtil.dll, coredll.dll)
 * under Mono: the local radio, its mode, the power notification queue and DeregisterDevice.
 * The radio's address and the power pipe come from the air file named by BLUETOOTH_AIR:
 *   local ADDRESS      twelve hex digits, most significant first
 *   power PATH         a named pipe; each line written to it ("suspend" or "on") is a power event
 * Preloaded (LD_PRELOAD) it also answers the modem-line ioctls on a pseudo-terminal, which Linux
 * refuses and Mono's SerialPort sends when it opens the virtual COM port.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

#define POWER_STATE_ON 0x00010000u
#define POWER_STATE_SUSPEND 0x00200000u
#define PBT_TRANSITION 0x00000001u
#define QUEUES 8
#define MESSAGES 20

static int radio_mode;

/* Copies the value of the air file's line "KEY value" into value; 0 when there is none. */
static int air_setting(const char *key, char *value, size_t size)
{
    const char *path = getenv("BLUETOOTH_AIR");
    FILE *air = path ? fopen(path, "r") : NULL;
    char line[512], word[32], rest[512];
    int found = 0;
    if (!air)
        return 0;
    while (!found && fgets(line, sizeof line, air))
        if (sscanf(line, "%31s %511[^\r\n]", word, rest) == 2 && strcmp(word, key) == 0) {
            snprintf(value, size, "%s", rest);
            found = 1;
        }
    fclose(air);
    return found;
}

/* Writes a BT_ADDR: 64 bits, least significant byte first, the top two bytes zero. */
int BthReadLocalAddr(unsigned char *address)
{
    char text[64];
    unsigned int byte;
    memset(address, 0, 8);
    if (air_setting("local", text, sizeof text) && strlen(text) >= 12)
        for (int i = 0; i < 6; i++) {
            sscanf(text + 10 - 2 * i, "%2x", &byte);
            address[i] = (unsigned char)byte;
        }
    return 0;
}

int BthGetMode(int *mode)
{
    *mode = radio_mode;
    return 0;
}

int BthSetMode(int mode)
{
    radio_mode = mode;
    return 0;
}

/* Power notification queues; a handle is the queue's index plus one. */
static struct {
    int open, count;
    unsigned int flags[MESSAGES];
} queues[QUEUES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted = PTHREAD_COND_INITIALIZER;
static int listening;

static void post(unsigned int flags)
{
    pthread_mutex_lock(&lock);
    for (int q = 0; q < QUEUES; q++)
        if (queues[q].open && queues[q].count < MESSAGES)
            queues[q].flags[queues[q].count++] = flags;
    pthread_cond_broadcast(&posted);
    pthread_mutex_unlock(&lock);
}

static void *listen_power(void *pipe_path)
{
    char line[64];
    /* Opened for writing too, so the pipe stays open between writers. */
    int fd = open((char *)pipe_path, O_RDWR);
    FILE *pipe = fd < 0 ? NULL : fdopen(fd, "r");
    while (pipe && fgets(line, sizeof line, pipe)) {
        if (strncmp(line, "suspend", 7) == 0)
            post(POWER_STATE_SUSPEND);
        else if (strncmp(line, "on", 2) == 0)
            post(POWER_STATE_ON);
    }
    return NULL;
}

void *CreateMsgQueue(const char *name, void *options)
{
    static char pipe_path[512];
    pthread_t thread;
    long handle = 0;
    pthread_mutex_lock(&lock);
    if (!listening && air_setting("power", pipe_path, sizeof pipe_path)) {
        mkfifo(pipe_path, 0600);
        listening = pthread_create(&thread, NULL, listen_power, pipe_path) == 0;
    }
    for (int q = 0; q < QUEUES && !handle; q++)
        if (!queues[q].open) {
            queues[q].open = 1;
            queues[q].count = 0;
            handle = q + 1;
        }
    pthread_mutex_unlock(&lock);
    return (void *)handle;
}

void *RequestPowerNotifications(void *queue, unsigned int flags)
{
    return queue;
}

int StopPowerNotifications(void *notifications)
{
    return 1;
}

/* Waits until the queue holds a message (0), or fails (0xFFFFFFFF) once it is closed. */
unsigned int WaitForSingleObject(void *handle, int milliseconds)
{
    long q = (long)handle - 1;
    unsigned int result;
    if (q < 0 || q >= QUEUES)
        return 0xFFFFFFFFu;
    pthread_mutex_lock(&lock);
    while (queues[q].open && queues[q].count == 0)
        pthread_cond_wait(&posted, &lock);
    result = queues[q].open ? 0 : 0xFFFFFFFFu;
    pthread_mutex_unlock(&lock);
    return result;
}

/* Takes the oldest message as a POWER_BROADCAST: Message, Flags, Length (no name). */
int ReadMsgQueue(void *handle, unsigned char *buffer, unsigned int size, unsigned int *read,
                 int milliseconds, unsigned int *flags)
{
    long q = (long)handle - 1;
    unsigned int message[3] = { PBT_TRANSITION, 0, 0 };
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (q >= 0 && q < QUEUES && queues[q].open && queues[q].count > 0 && size >= sizeof message) {
        message[1] = queues[q].flags[0];
        memmove(queues[q].flags, queues[q].flags + 1, --queues[q].count * sizeof(unsigned int));
        memcpy(buffer, message, sizeof message);
        *read = sizeof message;
        *flags = 0;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int CloseMsgQueue(void *handle)
{
    long q = (long)handle - 1;
    if (q < 0 || q >= QUEUES)
        return 0;
    pthread_mutex_lock(&lock);
    queues[q].open = 0;
    pthread_cond_broadcast(&posted);
    pthread_mutex_unlock(&lock);
    return 1;
}

int DeregisterDevice(void *handle)
{
    return 1;
}

/* Modem lines of a pseudo-terminal: kept here, since Linux has none to set. */
int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    static int lines = TIOCM_DTR | TIOCM_RTS;
    va_list args;
    void *arg;
    int result, saved;
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    saved = errno;
    if (result < 0 && (request == TIOCMGET || request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET)) {
        char *terminal = ttyname(fd);
        if (terminal && strncmp(terminal, "/dev/pts/", 9) == 0) {
            if (request == TIOCMGET)
                *(int *)arg = lines;
            else if (request == TIOCMBIS)
                lines |= *(int *)arg;
            else if (request == TIOCMBIC)
                lines &= ~*(int *)arg;
            else
                lines = *(int *)arg;
            return 0;
        }
    }
    errno = saved;
    return result;
}
