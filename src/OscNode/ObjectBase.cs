/*
 * Gives nodes an Enabled flag, true by default, and empty overridable Bind and Unbind.
 */
namespace OscNode
{
    public abstract class ObjectBase : IObject
    {
        public bool Enabled { get; set; } = true;

        public virtual void Bind()
        {
        }

        public virtual void Unbind()
        {
        }
    }
}
