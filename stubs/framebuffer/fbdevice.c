/* Stand-in for the Linux framebuffer device /dev/fb0 and the console /dev/tty0, preloaded with LD_PRELOAD
 * so that the real libframebuffer runs unchanged on a machine without a framebuffer.
 * FRAMEBUFFER_STUB names a folder: its file "geometry" holds "width height bits_per_pixel" and is read at each open
 * (without it /dev/fb0 is missing); "fb0" is the framebuffer memory, line_length x height bytes;
 * "tty0" holds the console mode last set with KDSETMODE (0 text, 1 graphics).
 * Without FRAMEBUFFER_STUB every call passes through to the real system. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <linux/fb.h>
#include <linux/kd.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <unistd.h>

/* Puts the path of name in the configured folder into path; 0 when no folder is configured. */
static int stub_path(const char *name, char *path)
{
    const char *folder = getenv("FRAMEBUFFER_STUB");

    return folder != NULL && snprintf(path, PATH_MAX, "%s/%s", folder, name) < PATH_MAX;
}

static int read_geometry(int *width, int *height, int *bits_per_pixel)
{
    char path[PATH_MAX];
    FILE *file;
    int count;

    if (!stub_path("geometry", path) || (file = fopen(path, "r")) == NULL)
    {
        return 0;
    }
    count = fscanf(file, "%d %d %d", width, height, bits_per_pixel);
    fclose(file);
    return count == 3;
}

/* Whether fd is the file name in the configured folder. */
static int is_stub_file(int fd, const char *name)
{
    char path[PATH_MAX];
    struct stat opened, named;

    return stub_path(name, path) && fstat(fd, &opened) == 0 && stat(path, &named) == 0 &&
           opened.st_dev == named.st_dev && opened.st_ino == named.st_ino;
}

static int stub_open(const char *path, int flags, mode_t mode)
{
    static int (*real_open)(const char *, int, ...);
    char file[PATH_MAX];
    int width, height, bits_per_pixel, fd;

    if (real_open == NULL)
    {
        real_open = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open");
    }
    if (strcmp(path, "/dev/fb0") == 0 && stub_path("fb0", file))
    {
        if (!read_geometry(&width, &height, &bits_per_pixel))
        {
            errno = ENOENT;
            return -1;
        }
        fd = real_open(file, O_RDWR | O_CREAT, 0644);
        if (fd != -1 && ftruncate(fd, (off_t)width * (bits_per_pixel / 8) * height) == -1)
        {
            close(fd);
            fd = -1;
        }
        return fd;
    }
    if (strcmp(path, "/dev/tty0") == 0 && stub_path("tty0", file))
    {
        return real_open(file, O_RDWR | O_CREAT, 0644);
    }
    return real_open(path, flags, mode);
}

int open(const char *path, int flags, ...)
{
    va_list args;
    mode_t mode = 0;

    va_start(args, flags);
    if ((flags & O_CREAT) || (flags & O_TMPFILE) == O_TMPFILE)
    {
        mode = va_arg(args, mode_t);
    }
    va_end(args);
    return stub_open(path, flags, mode);
}

int open64(const char *path, int flags, ...) __attribute__((alias("open")));

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argument;
    int width, height, bits_per_pixel;
    char mode[16];

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    if ((request == FBIOGET_VSCREENINFO || request == FBIOGET_FSCREENINFO) && is_stub_file(fd, "fb0") &&
        read_geometry(&width, &height, &bits_per_pixel))
    {
        if (request == FBIOGET_VSCREENINFO)
        {
            struct fb_var_screeninfo *var = argument;

            memset(var, 0, sizeof(*var));
            var->xres = var->xres_virtual = width;
            var->yres = var->yres_virtual = height;
            var->bits_per_pixel = bits_per_pixel;
        }
        else
        {
            struct fb_fix_screeninfo *fix = argument;

            memset(fix, 0, sizeof(*fix));
            fix->line_length = width * (bits_per_pixel / 8);
            fix->smem_len = fix->line_length * height;
        }
        return 0;
    }
    if (request == KDSETMODE && is_stub_file(fd, "tty0"))
    {
        snprintf(mode, sizeof(mode), "%d\n", (int)(long)argument);
        return ftruncate(fd, 0) == -1 || pwrite(fd, mode, strlen(mode), 0) == -1 ? -1 : 0;
    }
    return real_ioctl(fd, request, argument);
}
