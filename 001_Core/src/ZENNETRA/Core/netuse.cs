/*
 * Connects to a host's shares by running "net use" on a worker thread, with credentials when both
 * are given, and reports the outcome through an INetUse callback. Start on the singleton builds a
 * NetUseInstance, starts its thread and returns the instance as the opaque systemReference that
 * Cancel later flags. The worker waits up to 30 seconds. Then, under the shared synchronization
 * lock and only if not cancelled, it reports success for exit code 0, or an error for a nonzero
 * code or a timeout.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA.Core {
  public interface NetUse {
    void Start(INetUse interFace, object clientReference, out object systemReference, 
	  string hostnameOrAddress, string userName, string passWord);
    void Cancel(object systemReference);
  }

  public interface INetUse {
    void INetUseSuccess();
    void INetUseError(string error);
  }

  class NetUseImplementation: NetUse {
    private NetUseImplementation() {}
    void NetUse.Start(INetUse interFace, object clientReference, out object systemReference, 
	  string hostnameOrAddress, string userName, string passWord) {

      using(CLogTrace.FunctionEntry()) {
        NetUseInstance instance = new NetUseInstance();
        instance.Start(hostnameOrAddress, userName, passWord, interFace);
        systemReference = instance;
      }
    }
    void NetUse.Cancel(object systemReference) {
      using(CLogTrace.FunctionEntry()) {
        (systemReference as NetUseInstance).Cancel();
      }
    }
    internal static readonly NetUseImplementation Instance =
      new NetUseImplementation();
  }

  class NetUseInstance{
    bool Cancelled;
    public	void Start(string HostnameOrAddress, string UserName, string PassWord,
	  INetUse iNetUse) {
      using(CLogTrace.FunctionEntry()) {
        new System.Threading.Thread(
          new System.Threading.ThreadStart(delegate{DoWork(HostnameOrAddress, UserName, 
            PassWord, iNetUse);})).Start();
      }
    }
    public void Cancel() {
      Cancelled = true;
    }
    /// <summary>
    /// Wraps a value in quotes as a single command-line argument. Backslashes before a quote are
    /// doubled and the quote itself is escaped. Trailing backslashes are doubled so they don't
    /// escape the closing quote. A null value becomes an empty quoted string. For example, the
    /// input \\srv\ becomes "\\srv\\".
    /// </summary>
    internal static string QuoteArgument(string value) {
      string escaped = Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
      escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
      return "\"" + escaped + "\"";
    }
    void DoWork(string HostnameOrAddress, string UserName, string PassWord, 
	  INetUse iNetUse) {
      ProcessStartInfo netproc_inf = new ProcessStartInfo();
      netproc_inf.FileName = "net.exe";
      // Credentials are passed only when both are non-null; otherwise net.exe gets the share path
      // alone.
      if ((PassWord != null) && (UserName != null)) {
        netproc_inf.Arguments = String.Format("use {0} /user:{1} {2}", QuoteArgument("\\\\" + HostnameOrAddress), QuoteArgument(UserName), QuoteArgument(PassWord));
      }else{
        netproc_inf.Arguments = String.Format("use {0}", QuoteArgument("\\\\" + HostnameOrAddress));
      }
      netproc_inf.WindowStyle = ProcessWindowStyle.Hidden;
      Process netproc = Process.Start(netproc_inf);

      // WaitForExit(30000) returns false if net.exe is still running after 30 seconds, which
      // selects the timeout branch.
      if (netproc.WaitForExit(30000)) {
        lock (cynotor.ng.synchronization) {
          using(CLogTrace.FunctionEntry()) {
            if (!Cancelled) {
              int exit = netproc.ExitCode;

              if (exit == 0) {
                iNetUse.INetUseSuccess();
              }else{
                iNetUse.INetUseError(String.Format("Create net.exe exited with exitcode {0}", netproc.ExitCode));
              }
            }
          }
        }
      }else{
        lock (cynotor.ng.synchronization) {
          using(CLogTrace.FunctionEntry()) {
            if (!Cancelled) {
              iNetUse.INetUseError(String.Format("Net use process timed out"));
            }
          }
        }
      }
    }
  }
}
