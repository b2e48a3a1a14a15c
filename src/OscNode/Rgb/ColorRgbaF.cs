namespace OscNode.Rgb
{
    /// <summary>
    /// A colour as floats R, G, B, A from 0 to 1
    /// </summary>
    public struct ColorRgbaF
    {
        /// <summary>
        /// A is dropped when copied to ColorRgb; values outside 0 to 1 clamp.
        /// </summary>
        public float R, G, B, A;
    }
}
