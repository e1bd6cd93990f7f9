using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace EventLogGuardModule
{
  /// <summary>
  /// What the module needs of its window; GUI.ModuleWindow under WPF, NoWindow where no WPF application runs.
  /// </summary>
  internal interface IModuleWindow
  {
    string Title { get; set; }

    void Enable(bool Enabled);

    void Show();

    void Close();

    event EventHandler Closed;
  }

  /// <summary>
  /// The module's window where no WPF application runs (Mono, tests): keeps the title, reports Close as Closed.
  /// </summary>
  internal class NoWindow : IModuleWindow
  {
    public string Title { get; set; }

    public void Enable(bool Enabled)
    {
    }

    public void Show()
    {
    }

    public void Close()
    {
      if (Closed != null)
      {
        Closed(this, EventArgs.Empty);
      }
    }

    public event EventHandler Closed;
  }

  /// <summary>
  /// The module's calls into WPF (dispatcher thread, message boxes), kept here so that EventLogGuardModule, SrConfigStore and
  /// the sessions load and run where no WPF application runs (Mono, tests): there every call stays on the calling thread and
  /// a message goes to the trace. Only the NoInlining methods name WPF types.
  /// </summary>
  internal static class Ui
  {
    static readonly bool WpfPresent = Type.GetType("System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;

    /// <summary>
    /// True when a WPF application runs in this process.
    /// </summary>
    internal static bool Running
    {
      get { return WpfPresent && ApplicationRuns(); }
    }

    /// <summary>
    /// True when the call was posted to the WPF dispatcher thread because the caller runs on another one; the caller then
    /// returns at once.
    /// </summary>
    internal static bool Elsewhere(Delegate Method, params object[] Args)
    {
      return Running && Post(Method, Args);
    }

    /// <summary>
    /// Runs the call on the WPF dispatcher thread and waits for it; without WPF right here.
    /// </summary>
    internal static void Invoke(Delegate Method, params object[] Args)
    {
      if (Running)
      {
        InvokeOnDispatcher(Method, Args);
        return;
      }

      Method.DynamicInvoke(Args);
    }

    internal static void ShowMessage(string Message, string Caption, IModuleWindow Owner)
    {
      if (Running)
      {
        ShowMessageBox(Message, Caption, Owner);
        return;
      }

      cynotor.ng.logtrace.Log(string.Format("{0}: {1}", Caption, Message));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool ApplicationRuns()
    {
      return System.Windows.Application.Current != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool Post(Delegate Method, object[] Args)
    {
      System.Windows.Threading.Dispatcher Dispatcher = System.Windows.Application.Current.Dispatcher;

      if (Dispatcher.Thread == Thread.CurrentThread)
      {
        return false;
      }

      Dispatcher.BeginInvoke(Method, Args);
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void InvokeOnDispatcher(Delegate Method, object[] Args)
    {
      System.Windows.Application.Current.Dispatcher.Invoke(Method, Args);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void ShowMessageBox(string Message, string Caption, IModuleWindow Owner)
    {
      CYNOTOR.CustomControls.MessageBox.Show(Message, Caption, CYNOTOR.CustomControls.MessageBoxButtons.Ok, Owner as System.Windows.Window);
    }
  }
}
