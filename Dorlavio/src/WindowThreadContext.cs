using System.Threading;
using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// The window thread's synchronization context: it posts and sends to the window thread as
    /// WindowsFormsSynchronizationContext does, but a copy taken along to another thread posts to
    /// the thread pool. Mono's HttpWebRequest takes the caller's context along to the tasks that
    /// make a request, so a synchronous request made on the window thread (the program's
    /// downloads, the server check) would otherwise wait for work queued to that same blocked
    /// thread, until it timed out.
    /// </summary>
    public sealed class WindowThreadContext : SynchronizationContext
    {
        private readonly WindowsFormsSynchronizationContext window = new WindowsFormsSynchronizationContext();

        public override void Post(SendOrPostCallback d, object state)
        {
            window.Post(d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            window.Send(d, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return new SynchronizationContext();
        }

        /// <summary>
        /// Makes it the context of the calling thread, the window thread, in place of the
        /// WindowsFormsSynchronizationContext that windows would install.
        /// </summary>
        public static void Install()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SetSynchronizationContext(new WindowThreadContext());
        }
    }
}
