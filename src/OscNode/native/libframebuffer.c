/* libframebuffer: the Linux framebuffer and console calls behind OscNode.Rpi.NativeFrameBuffer */
#include <fcntl.h>
#include <linux/fb.h>
#include <linux/kd.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <sys/mman.h>
#include <unistd.h>

typedef struct
{
    int fd;
    struct fb_var_screeninfo var;
    struct fb_fix_screeninfo fix;
} FramebufferHandle;

static int console = -1;

FramebufferHandle *CreateFramebufferHandle(void)
{
    FramebufferHandle *handle = calloc(1, sizeof(FramebufferHandle));

    handle->fd = open("/dev/fb0", O_RDWR);
    if (handle->fd != -1 &&
        (ioctl(handle->fd, FBIOGET_VSCREENINFO, &handle->var) == -1 ||
         ioctl(handle->fd, FBIOGET_FSCREENINFO, &handle->fix) == -1))
    {
        close(handle->fd);
        handle->fd = -1;
    }
    return handle;
}

int GetWidth(FramebufferHandle *handle)
{
    return handle->fd == -1 ? -1 : (int)handle->var.xres;
}

int GetHeight(FramebufferHandle *handle)
{
    return handle->fd == -1 ? -1 : (int)handle->var.yres;
}

int GetBitsPerPixel(FramebufferHandle *handle)
{
    return handle->fd == -1 ? -1 : (int)handle->var.bits_per_pixel;
}

int GetLineLength(FramebufferHandle *handle)
{
    return handle->fd == -1 ? -1 : (int)handle->fix.line_length;
}

void *Map(FramebufferHandle *handle, int length)
{
    return mmap(NULL, length, PROT_READ | PROT_WRITE, MAP_SHARED, handle->fd, 0);
}

void Unmap(void *map, int length)
{
    munmap(map, length);
}

void ReleaseFramebufferHandle(FramebufferHandle *handle)
{
    if (handle->fd != -1)
    {
        close(handle->fd);
    }
    free(handle);
}

int AquireGraphicsMode(void)
{
    console = open("/dev/tty0", O_RDWR);
    if (console != -1 && ioctl(console, KDSETMODE, KD_GRAPHICS) == -1)
    {
        close(console);
        console = -1;
    }
    return console == -1 ? -1 : 0;
}

int ReleaseGraphicsMode(void)
{
    int result = ioctl(console, KDSETMODE, KD_TEXT);

    close(console);
    console = -1;
    return result;
}
