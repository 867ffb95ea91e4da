/*
 * Stand-in for the native RS485 driver librs485_windows_amd64.dll, on Linux.
 * Port n is the serial device named by the environment variable RS485_PORT<n>, else /dev/ttyS<n>.
 */
#include <fcntl.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <termios.h>
#include <unistd.h>

struct Port
{
    int cport_nr; /* port number */
    int bdrate;   /* baud rate */
};

static int fds[64]; /* open descriptor + 1 for each port number, 0 while closed */

static int fd_of(const struct Port *pPort)
{
    return pPort->cport_nr >= 0 && pPort->cport_nr < 64 ? fds[pPort->cport_nr] - 1 : -1;
}

static speed_t speed_of(int bdrate)
{
    switch (bdrate)
    {
    case 9600: return B9600;
    case 19200: return B19200;
    case 38400: return B38400;
    case 57600: return B57600;
    case 115200: return B115200;
    case 230400: return B230400;
    case 460800: return B460800;
    case 921600: return B921600;
    default: return B0;
    }
}

/* Opens the device raw, 8N1, no flow control; 0 on success, 1 on failure. */
int rs485OpenPort(struct Port *pPort)
{
    char name[32], device[32];
    const char *path;
    struct termios options;
    int fd;

    if (pPort->cport_nr < 0 || pPort->cport_nr >= 64 || speed_of(pPort->bdrate) == B0)
        return 1;
    snprintf(name, sizeof name, "RS485_PORT%d", pPort->cport_nr);
    snprintf(device, sizeof device, "/dev/ttyS%d", pPort->cport_nr);
    path = getenv(name) ? getenv(name) : device;
    if ((fd = open(path, O_RDWR | O_NOCTTY)) < 0)
        return 1;
    tcgetattr(fd, &options);
    cfmakeraw(&options);
    options.c_cflag = (options.c_cflag & ~(CSTOPB | CRTSCTS)) | CLOCAL | CREAD;
    options.c_iflag &= ~(IXOFF | IXANY);
    options.c_cc[VMIN] = 0;
    options.c_cc[VTIME] = 0;
    cfsetspeed(&options, speed_of(pPort->bdrate));
    if (tcsetattr(fd, TCSANOW, &options) != 0)
    {
        close(fd);
        return 1;
    }
    fds[pPort->cport_nr] = fd + 1;
    return 0;
}

int rs485SendPacket(struct Port *pPort, const unsigned char *buff, int size)
{
    ssize_t written = write(fd_of(pPort), buff, size);
    return written < 0 ? 0 : (int)written;
}

/* The bytes already waiting, without waiting; 0 when none. */
int rs485Receive(struct Port *pPort, unsigned char *bufferRx, int size)
{
    ssize_t received = read(fd_of(pPort), bufferRx, size);
    return received < 0 ? 0 : (int)received;
}

int rs485ReceiveWithTimeout(struct Port *pPort, unsigned char *bufferRx, int size, int timeout)
{
    struct pollfd waiting = { fd_of(pPort), POLLIN, 0 };
    return poll(&waiting, 1, timeout) > 0 ? rs485Receive(pPort, bufferRx, size) : 0;
}

/* Harmless for a port that never opened. */
void rs485ClosePort(struct Port *pPort)
{
    if (fd_of(pPort) < 0)
        return;
    close(fd_of(pPort));
    fds[pPort->cport_nr] = 0;
}
