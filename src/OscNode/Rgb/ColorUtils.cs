/*
 * Converts arrays of the colour structs pixel by pixel, and copies byte colours into unmanaged
 * memory. Float channels go through ToByte. Converting to RGBA from a type without alpha sets A to
 * 255, and converting to RGB drops A. Each Copy loops over source.Length, so a shorter destination
 * throws IndexOutOfRangeException and a longer one keeps its later items.
 */
using System;
using System.Runtime.InteropServices;

namespace OscNode.Rgb
{
    public static class ColorUtils
    {
        public static void Copy(ColorRgbF[] source, ColorRgb[] destination)
        {
            for (int i = 0; i < source.Length; i++)
            {
                destination[i] = new ColorRgb { R = ToByte(source[i].R), G = ToByte(source[i].G), B = ToByte(source[i].B) };
            }
        }
        public static void Copy(ColorRgbF[] source, ColorRgba[] destination)
        {
            for (int i = 0; i < source.Length; i++)
            {
                destination[i] = new ColorRgba { R = ToByte(source[i].R), G = ToByte(source[i].G), B = ToByte(source[i].B), A = 255 };
            }
        }
        public static void Copy(ColorRgbaF[] source, ColorRgb[] destination)
        {
            for (int i = 0; i < source.Length; i++)
            {
                destination[i] = new ColorRgb { R = ToByte(source[i].R), G = ToByte(source[i].G), B = ToByte(source[i].B) };
            }
        }
        public static void Copy(ColorRgbaF[] source, ColorRgba[] destination)
        {
            for (int i = 0; i < source.Length; i++)
            {
                destination[i] = new ColorRgba { R = ToByte(source[i].R), G = ToByte(source[i].G), B = ToByte(source[i].B), A = ToByte(source[i].A) };
            }
        }
        public static void Copy(ColorRgb[] source, ColorRgba[] destination)
        {
            for (int i = 0; i < source.Length; i++)
            {
                destination[i] = new ColorRgba { R = source[i].R, G = source[i].G, B = source[i].B, A = 255 };
            }
        }
        public static void Copy(ColorRgba[] source, ColorRgb[] destination)
        {
            for (int i = 0; i < source.Length; i++)
            {
                destination[i] = new ColorRgb { R = source[i].R, G = source[i].G, B = source[i].B };
            }
        }
        public static void CopyToPointer(ColorRgb[] source, int count, IntPtr destination)
        {
            CopyToPointer<ColorRgb>(source, count, destination);
        }
        public static void CopyToPointer(ColorRgba[] source, int count, IntPtr destination)
        {
            CopyToPointer<ColorRgba>(source, count, destination);
        }
        /// <summary>
        /// Reinterprets the first count items as raw bytes. ReadOnlySpan throws if count exceeds
        /// source.Length, but destination is unchecked and must hold count×sizeof(T) bytes: 3 per
        /// ColorRgb and 4 per ColorRgba, so two ColorRgb pixels copy as R,G,B,R,G,B in 6 bytes.
        /// </summary>
        private static unsafe void CopyToPointer<T>(T[] source, int count, IntPtr destination) where T : unmanaged
        {
            MemoryMarshal.AsBytes(new ReadOnlySpan<T>(source, 0, count)).CopyTo(new Span<byte>((void*)destination, count * sizeof(T)));
        }
        /// <summary>
        /// Scales by 255, clamps to 0..255 and truncates: 0.5 gives 127.5 then 127, 1.5 clamps to
        /// 255, and -0.5 clamps to 0.
        /// </summary>
        private static byte ToByte(float value)
        {
            return (byte)Math.Clamp(value * 255f, 0f, 255f);
        }
    }
}
