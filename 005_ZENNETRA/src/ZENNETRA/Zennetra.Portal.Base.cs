/*
 * Watchdog base for portal requests: construction starts a 300000u timer, and Finished cancels it
 * if it is still running. If the timer expires first, a message box on the UI thread reports that
 * this portal, identified by its hash code, is taking too long.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace ZENNETRA
{
namespace Portal
{
  class Base : ITimers
  {
    private object _systemReferenceTimer;
    internal Base()
    {
      using (CLogTrace.FunctionEntry(0, this))
      {
         cynotor.ng.timersv2.Start(300000u, this, null, out _systemReferenceTimer);
      }
    }

    protected void Finished()
    {
      using (CLogTrace.FunctionEntry(0, this))
      {
        if (_systemReferenceTimer != null)
        {
          cynotor.ng.timersv2.Cancel(ref _systemReferenceTimer);
        }
      }
    }

    void ITimers.Expired(object systemReference, object clientReference)
    {
      using (CLogTrace.FunctionEntry(0, this))
      {
        // Cleared so a later Finished does not cancel a timer that has already fired.
        _systemReferenceTimer = null;
        App.ExecuteOrInvoke(() => System.Windows.MessageBox.Show(string.Format("Portal {0} is taking too long. Please warn JohnD/JaneS", GetHashCode())));
      }
    }
   
  }
}
}
