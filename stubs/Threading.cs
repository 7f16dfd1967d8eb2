// Stand-in for the Xbox 360's Thread.SetProcessorAffinity (XNA 4.0 on Xbox only), which pins a thread to one of
// the console's hardware threads. On other machines the operating system places threads, so it does nothing.
using System.Threading;

namespace AvatarGrandPrix2
{
    public static class ThreadExtensions
    {
        /// <summary>
        /// Both arguments go unread here; no thread is placed anywhere.
        /// </summary>
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
