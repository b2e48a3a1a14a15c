namespace OscNode.Rgb
{
    /// <summary>
    /// A colour as floats R, G, B from 0 to 1
    /// </summary>
    public struct ColorRgbF
    {
        /// <summary>
        /// Values outside 0 to 1 are clamped when converted to bytes.
        /// </summary>
        public float R, G, B;
    }
}
