namespace OscNode
{
    /// <summary>
    /// Binds its owner to the node that the host names as <see cref="Target"/>
    /// </summary>
    public class ObjectBinding<T> where T : class
    {
        public ObjectBase Owner { get; }
        /// <summary>
        /// The node that the host names
        /// </summary>
        public T Target { get; set; }
        /// <summary>
        /// The bound node, from <see cref="Bind"/> until <see cref="Unbind"/>
        /// </summary>
        public T Value { get; private set; }
        public ObjectBinding(ObjectBase owner)
        {
            Owner = owner;
        }
        public void Bind()
        {
            Value = Target;
        }
        public void Unbind()
        {
            Value = null;
        }
    }
}
