using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZENNETRA.Data
{
    /// <summary>
    /// Told when no session is busy any more.
    /// </summary>
    public interface IThreadsThatAreBusy
    {
        void Empty();
    }

    /// <summary>
    /// The sessions started in this process and the hosts with a net use opened, for cancelling and
    /// unmapping at close.
    /// </summary>
    public static class ThreadsThatAreBusy
    {
        public static List<Cynotor.Ng.Zennetra.Session.Session> BusyThreads { get; set; } = new List<Cynotor.Ng.Zennetra.Session.Session>();
        public static List<string> OpenendNetuseList = new List<string>();
        public static MainWindow ZENNETRAMainWindow { get; set; }

        /// <summary>
        /// True when every session has finished.
        /// </summary>
        public static bool IsReady()
        {
            lock (cynotor.ng.synchronization)
                return BusyThreads.All(x => x.finished);
        }

        /// <summary>
        /// Polls every half second on a thread of its own and calls Empty once all sessions have
        /// finished.
        /// </summary>
        public static void PollForEmpty(IThreadsThatAreBusy t)
        {
            new Thread(() =>
            {
                while (!IsReady())
                    Thread.Sleep(500);
                t.Empty();
            }) { IsBackground = true }.Start();
        }
    }
}
