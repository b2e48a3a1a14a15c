using System.Runtime.InteropServices;

namespace OscNode.Rgb
{
    /// <summary>
    /// A colour as 4 bytes R, G, B, A
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorRgba
    {
        public byte R, G, B, A;
    }
}
