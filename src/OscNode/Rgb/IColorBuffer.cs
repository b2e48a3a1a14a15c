namespace OscNode.Rgb
{
    public interface IColorBuffer
    {
        int Width { get; }
        int Height { get; }
        /// <summary>
        /// The number of pixels in the buffer
        /// </summary>
        int BufferSize { get; }
    }
}
