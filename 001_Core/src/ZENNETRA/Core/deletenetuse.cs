/*
 * Runs "net use \\host /delete /y" on a background thread and reports completion through an
 * IDeleteNetUse callback. Start on the singleton creates a DeleteNetUseInstance, launches its
 * worker thread and hands the instance back as an opaque systemReference. Passing that reference
 * to Cancel sets a flag that suppresses the success callback after net.exe exits.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA.Core {
  public interface DeleteNetUse {
    void Start(IDeleteNetUse interFace, object clientReference, out object systemReference, 
	  string hostnameOrAddress);
    void Cancel(object systemReference);
  }

  public interface IDeleteNetUse {
    void IDeleteNetUseSuccess();
    void IDeleteNetUseError(string error);
  }

  class DeleteNetUseImplementation: DeleteNetUse {
    private DeleteNetUseImplementation() {}
    void DeleteNetUse.Start(IDeleteNetUse interFace, object clientReference, 
	  out object systemReference, string hostnameOrAddress) {

      using(CLogTrace.FunctionEntry()) {
        DeleteNetUseInstance instance = new DeleteNetUseInstance();
        instance.Start(hostnameOrAddress, interFace);
        // The instance goes back as an opaque handle, and Cancel casts it back, so callers must
        // pass it unchanged.
        systemReference = instance;
      }
    }
    void DeleteNetUse.Cancel(object systemReference) {
      using(CLogTrace.FunctionEntry()) {
        (systemReference as DeleteNetUseInstance).Cancel();
      }
    }
    internal static readonly DeleteNetUseImplementation Instance =
      new DeleteNetUseImplementation();
  }

  class DeleteNetUseInstance{
    /// <summary>
    /// Set by Cancel on the caller's thread and read by the worker after net.exe exits.
    /// </summary>
    bool Cancelled;
    public	void Start(string HostnameOrAddress, IDeleteNetUse iNetUse) {
      using(CLogTrace.FunctionEntry()) {
        new System.Threading.Thread(
          new System.Threading.ThreadStart(delegate{DoWork(HostnameOrAddress, iNetUse);})).Start();
      }
    }
    public void Cancel() {
      Cancelled = true;
    }
    void DoWork(string HostnameOrAddress, IDeleteNetUse iNetUse) {
      using(CLogTrace.FunctionEntry()) {
        ProcessStartInfo startInfo = new ProcessStartInfo("net.exe");
        // A host "srv" becomes the quoted argument "\\srv", so "use "\\srv" /delete /y".
        startInfo.Arguments = String.Format("use {0} /delete /y", NetUseInstance.QuoteArgument("\\\\" + HostnameOrAddress));
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        Process netproc = Process.Start(startInfo);
        // The wait has no timeout, and cancelling does not stop net.exe; it only skips the
        // callback below.
        netproc.WaitForExit();
        if (!Cancelled) {
          // The callback runs under the shared synchronization lock, so it cannot run at the same
          // time as other code holding that lock.
          lock (cynotor.ng.synchronization) {
            iNetUse.IDeleteNetUseSuccess();
          }
        }
      }     
    }
  }
}
