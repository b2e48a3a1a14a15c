using System;
using System.Runtime.InteropServices;

namespace OscNode.Rpi
{
    /// <summary>
    /// Holds the device handle, the memory mapping and graphics mode from construction until
    /// Dispose.
    /// </summary>
    public class NativeFrameBuffer : IDisposable
    {
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern int AquireGraphicsMode();
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern IntPtr CreateFramebufferHandle();
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern int GetBitsPerPixel( IntPtr handle);
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern int GetHeight( IntPtr handle);
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern int GetLineLength( IntPtr handle);
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern int GetWidth( IntPtr handle);
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern IntPtr Map( IntPtr handle, int length);
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern void ReleaseFramebufferHandle(IntPtr handle);
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern int ReleaseGraphicsMode();
        [DllImport("native/linuxx64/libframebuffer.so")]
        private static extern void Unmap(IntPtr map, int length);
        /// <summary>
        /// The pointer to the frame buffer memory
        /// </summary>
        public readonly IntPtr Pointer;
        /// <summary>
        /// The current <see cref="FrameBufferFormat"/>
        /// </summary>
        public readonly FrameBufferFormat Format;
        /// <summary>
        /// The width of the current frame buffer
        /// </summary>
        public readonly Int32 Width;
        /// <summary>
        /// The height of the current frame buffer
        /// </summary>
        public readonly Int32 Height;
        /// <summary>
        /// The number of bits per pixel of the current frame buffer
        /// </summary>
        public readonly Int32 BitsPerPixel;
        /// <summary>
        /// The number of bytes per pixel of the current frame buffer
        /// </summary>
        public readonly Int32 PixelStride;
        /// <summary>
        /// The number of bytes per line of the current frame buffer
        /// </summary>
        public readonly Int32 LineLength;
        /// <summary>
        /// The size of the current frame buffer in bytes
        /// </summary>
        public readonly Int32 Size;
        private readonly IntPtr handle;
        /// <summary>
        /// Initialize a new instance of <see cref="NativeFrameBuffer"/>
        /// </summary>
        public NativeFrameBuffer()
        {
            handle = CreateFramebufferHandle();
            Width = GetWidth(handle);
            Height = GetHeight(handle);
            BitsPerPixel = GetBitsPerPixel(handle);
            LineLength = GetLineLength(handle);
            // Any query returning -1 aborts before Map, so no memory is mapped and no graphics
            // mode is taken.
            if (Width == -1 || Height == -1 || BitsPerPixel == -1 || LineLength == -1)
            {
                throw new Exception("Could not aquire framebuffer");
            }
            // Integer division: 24 bits gives 3, 32 gives 4, 16 gives 2.
            PixelStride = (BitsPerPixel / 8);
            // The cast makes each FrameBufferFormat value its bytes per pixel; a stride with no
            // matching value, such as 2 from 16 bits, becomes Unknown.
            Format = Enum.IsDefined(typeof(FrameBufferFormat), PixelStride) ? (FrameBufferFormat)PixelStride : FrameBufferFormat.Unknown;
            // Counts whole lines, including any padding, e.g. LineLength 8 and Height 1 give 8
            // bytes.
            Size = LineLength * Height;
            Pointer = Map(handle, Size);
            // Taken last, so a failed geometry query leaves the console mode untouched.
            if (AquireGraphicsMode() == -1)
            {
                throw new Exception("Could not aquire graphics mode");
            }
        }
        /// <summary>
        /// Dispose of this frame buffer
        /// </summary>
        public void Dispose()
        {
            // Releases in reverse order of acquisition: graphics mode, mapping, then handle.
            ReleaseGraphicsMode();
            Unmap(Pointer, Size);
            ReleaseFramebufferHandle(handle);
        }
    }
}
