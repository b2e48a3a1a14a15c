using System;

namespace OscNode
{
    /// <summary>
    /// Clock raises this from a timer thread, not the binding thread.
    /// </summary>
    public interface IPulse
    {
        /// <summary>
        /// Raised at each pulse with the seconds since the last one
        /// </summary>
        event Action<float> Pulse;
    }
}
