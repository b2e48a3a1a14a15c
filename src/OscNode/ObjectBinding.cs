namespace OscNode
{
    /// <summary>
    /// Binds its owner to the node that the host names as <see cref="Target"/>
    /// </summary>
    public class ObjectBinding<T> where T : class
    {
        /// <summary>
        /// The node that the host names
        /// </summary>
        public T Target { get; set; }
        /// <summary>
        /// The bound node, from <see cref="Bind"/> until <see cref="Unbind"/>
        /// </summary>
        public T Value { get; private set; }
        /// <param name="owner">The node that this binding belongs to</param>
        public ObjectBinding(ObjectBase owner)
        {
        }
        public void Bind()
        {
            // Value stays null if Target was never set, so callers check it after Bind.
            Value = Target;
        }
        public void Unbind()
        {
            // Target is kept, so a later Bind restores the same node.
            Value = null;
        }
    }
}
