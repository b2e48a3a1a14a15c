namespace OscNode.Rgb
{
    /// <summary>
    /// A colour as 4 bytes R, G, B, A
    /// </summary>
    public struct ColorRgba
    {
        /// <summary>
        /// Field order is the 4-byte pixel order CopyToPointer writes.
        /// </summary>
        public byte R, G, B, A;
    }
}
