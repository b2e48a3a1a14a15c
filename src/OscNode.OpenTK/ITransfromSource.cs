/*
 * Declares an object that exposes its transform as an OpenTK Matrix4.
 */
using OpenTK;

namespace OscNode.OpenTK
{
    public interface ITransfromSource : IObject
    {
        Matrix4 Matrix { get; }
    }
}
