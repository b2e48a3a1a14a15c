/*
 * Maps a frame buffer's bytes per pixel to a pixel layout.
 */
namespace OscNode.Rpi
{
    public enum FrameBufferFormat
    {
        Unknown = 0,
        RGB24 = 3,
        RGBA32 = 4
    }
}
