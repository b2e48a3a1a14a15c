namespace OscNode.Rgb
{
    /// <summary>
    /// A colour as 3 bytes R, G, B
    /// </summary>
    public struct ColorRgb
    {
        /// <summary>
        /// Field order R, G, B is the byte order CopyToPointer writes per pixel.
        /// </summary>
        public byte R, G, B;
    }
}
