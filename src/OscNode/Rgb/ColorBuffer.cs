/*
 * Holds width×height pixels of one colour struct in a flat array, so BufferSize is that product,
 * e.g. 2×1 gives 2.
 */
namespace OscNode.Rgb
{
    public class ColorBuffer<T> : IColorBuffer where T : struct
    {
        public int Width { get; }
        public int Height { get; }
        public int BufferSize => Buffer.Length;
        public T[] Buffer { get; }
        public ColorBuffer(int width, int height)
        {
            Width = width;
            Height = height;
            Buffer = new T[width * height];
        }
    }
}
