using System;
using System.Diagnostics;
using System.Threading;
using Rug.Loading;
using Rug.Osc.Reflection;

namespace OscNode
{
    /// <summary>
    /// A timing source that pulses 60 times a second while bound
    /// </summary>
    [Name("Clock")]
    public class Clock : ObjectBase, IPulse
    {
        /// <summary>
        /// Integer division gives 16 ms, so pulses come about 62.5 times a second rather than
        /// exactly 60.
        /// </summary>
        private const int Interval = 1000 / 60;
        private readonly object sync = new object();
        private readonly Stopwatch stopwatch = new Stopwatch();
        private Action<float> pulse;
        private Timer timer;
        /// <summary>
        /// Once a handler is removed it is not running and will not run again
        /// </summary>
        public event Action<float> Pulse
        {
            add { lock (sync) { pulse += value; } }
            remove { lock (sync) { pulse -= value; } }
        }
        [OscMethod]
        public override void Bind()
        {
            base.Bind();
            stopwatch.Restart();
            timer = new Timer(Tick, null, Interval, Interval);
        }
        [OscMethod]
        public override void Unbind()
        {
            base.Unbind();
            timer?.Dispose();
            timer = null;
        }
        private void Tick(object state)
        {
            // Handlers run inside the lock that add and remove take, so a remove waits until a
            // running pulse has ended.
            lock (sync)
            {
                var deltaTime = (float)stopwatch.Elapsed.TotalSeconds;
                stopwatch.Restart();
                pulse?.Invoke(deltaTime);
            }
        }
    }
}
