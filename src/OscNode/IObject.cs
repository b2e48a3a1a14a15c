/*
 * Empty marker interface; ObjectBase implements it.
 */
namespace OscNode
{
    public interface IObject
    {
    }
}
