// Stand-in for WindowsBase's Dispatcher, whose Invoke(Action) Mono lacks: only the members that MainForm calls.
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// Runs callbacks on the thread that made the dispatcher.
    /// </summary>
    public sealed class Dispatcher
    {
        /// <summary>
        /// The thread that made this dispatcher.
        /// </summary>
        private readonly Thread thread = Thread.CurrentThread;

        /// <summary>
        /// That thread's synchronization context, which Windows Forms installs with the form.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <summary>
        /// Gets a dispatcher for the current thread.
        /// </summary>
        public static Dispatcher CurrentDispatcher => new Dispatcher();

        /// <summary>
        /// Runs the callback on the dispatcher's thread and waits for it.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void Invoke(Action callback)
        {
            if (Thread.CurrentThread == this.thread)
            {
                callback();
            }
            else
            {
                this.context.Send(state => callback(), null);
            }
        }
    }
}
