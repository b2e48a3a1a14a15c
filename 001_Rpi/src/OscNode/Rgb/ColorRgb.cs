using System.Runtime.InteropServices;

namespace OscNode.Rgb
{
    /// <summary>
    /// A colour as 3 bytes R, G, B
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorRgb
    {
        public byte R, G, B;
    }
}
