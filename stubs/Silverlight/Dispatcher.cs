// Stand-in for Silverlight's System.Windows.Threading.Dispatcher: one per thread, holding the actions queued
// with BeginInvoke in order. In place of Silverlight's message loop, the host (the plug-in stand-in, or a test)
// runs them on the owning thread with RunUntil.
namespace System.Windows.Threading
{
    using System.Collections.Concurrent;

    public class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        internal static Dispatcher CurrentDispatcher
        {
            get { return current ?? (current = new Dispatcher()); }
        }

        public void BeginInvoke(Action a)
        {
            this.queue.Add(a);
        }

        /// <summary>
        /// Runs every queued action, then waits for more, until the condition holds or the timeout has passed.
        /// </summary>
        /// <returns>Whether the condition holds.</returns>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            Action action;
            while (true)
            {
                while (this.queue.TryTake(out action))
                    action();
                if (condition())
                    return true;
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !this.queue.TryTake(out action, left))
                    return condition();
                action();
            }
        }
    }
}
