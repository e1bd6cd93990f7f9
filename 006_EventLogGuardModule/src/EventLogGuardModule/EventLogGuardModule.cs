/*
 * Runs an EventLogGuard configuration editor window for one machine and drives its startup chain.
 * Start asks the host for a network share, starts the SR configuration store and a watchdog timer.
 * When the store loads, that timer is cancelled and the portal starts under a second watchdog, and
 * the first PortalUp fetches the configuration. Loads, reads, saves and window calls are moved
 * onto the WPF dispatcher thread, and most shared state is guarded by the common synchronization
 * lock. The window stays disabled until a configuration is created, loaded or read, and the host
 * hears of the stop only once stop, window close and thread stop have all happened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EventLogGuardModule.GUI;
using EventLogGuardModule.GUI.ViewObjects;
using EventLogGuardModule.Portal;
using EventLogGuardModule.Portal.Sessions;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace EventLogGuardModule
{
  public class EventLogGuardModule : ITimers
  {
    /// <summary>
    /// Host callback target: asked to create the network share at Start and told when the module
    /// has fully stopped.
    /// </summary>
    private readonly IEventLogGuardModule IEventLogGuardModule;

    internal readonly string MachineName;

    internal readonly string IpAddress;

    /// <summary>
    /// Configuration being edited in the window; replaced whole on new, load and read.
    /// </summary>
    internal ViewConfiguration Config;

    /// <summary>
    /// Baseline built from the same source as Config at new, load and read, and rebuilt after
    /// SaveConfig().
    /// </summary>
    internal ViewConfiguration OriginalConfig;

    internal SrConfigStore SrConfigStore;

    internal readonly EventLogGuardPortal Portal;

    private ModuleWindow Window;

    /// <summary>
    /// Path of the file last loaded or saved; null for a new configuration and left unchanged by
    /// ReadConfig.
    /// </summary>
    internal string CurrentFile;

    /// <summary>
    /// Path from a LoadConfig call that came before the network share result; replayed by
    /// NetUseCreateSuccess or NetUseCreateFailed and discarded by ReadConfig.
    /// </summary>
    private string TmpFilePath;

    private bool EventLogsFetched;

    /// <summary>
    /// Ensures the configuration is fetched over the portal only on the first PortalUp.
    /// </summary>
    private bool ConfigLocationReceived;

    /// <summary>
    /// Distinct event log names from ParseSources, in first-seen order.
    /// </summary>
    private readonly List<string> EventLogs;

    /// <summary>
    /// Source names for each event log name.
    /// </summary>
    private readonly Dictionary<string, List<string>> Sources;

    internal event EventHandler ConfigLoaded;

    internal event EventHandler<SourcesLoadedEventArgs> SourcesLoaded;

    public EventLogGuardModule(IEventLogGuardModule IEventLogGuardModule, string MachineName, string IpAddress)
    {
      this.IEventLogGuardModule = IEventLogGuardModule;
      this.MachineName = MachineName;
      this.IpAddress = IpAddress;
      SrConfigStore = new SrConfigStore();
      SrConfigStore.StoreLoaded += SrConfigStore_StoreLoaded;
      EventLogsFetched = false;
      EventLogs = new List<string>();
      Sources = new Dictionary<string, List<string>>();
      ConfigLocationReceived = false;
      Portal = new EventLogGuardPortal(MachineName, IpAddress);
      Portal.PortalUp += Portal_PortalUp;
      // Every successful new, load or read raises ConfigLoaded, which enables the window that
      // ShowWindow disabled.
      ConfigLoaded += EventLogGuardModule_ConfigLoaded;
    }

    private void EventLogGuardModule_ConfigLoaded(object sender, EventArgs e)
    {
      EnableWindow(true);
    }

    /// <summary>
    /// Watchdog started when the SR store has loaded; cleared on PortalUp or on expiry.
    /// </summary>
    private Object PortalTimerSystemReference;

    private void Portal_PortalUp(object sender, EventArgs e)
    {
      using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
      {
        // Cancelling on every PortalUp, repeated ones included, keeps the connection error from
        // showing once the portal has answered.
        if (PortalTimerSystemReference != null)
        {
          cynotor.ng.timersv2.Cancel(PortalTimerSystemReference);
          PortalTimerSystemReference = null;
        }

        if (ConfigLocationReceived)
        {
          return;
        }

        ConfigLocationReceived = true;

        new GetConfigXML(this).Start();
      }
    }

    private void EnableWindow(bool Enabled)
    {
      // Calls from other threads are posted again to the dispatcher thread, because the window may
      // only be touched there.
      if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
      {
        Application.Current.Dispatcher.BeginInvoke(new Action<bool>(EnableWindow), Enabled);
        return;
      }

      Window.Enable(Enabled);
    }

    /// <summary>
    /// Watchdog from Start for the SR store load; cleared on StoreLoaded or on expiry.
    /// </summary>
    private Object DbsTimerSystemReference;

    private void SrConfigStore_StoreLoaded(object sender, EventArgs e)
    {
      using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
      {
        if (DbsTimerSystemReference != null)
        {
          cynotor.ng.timersv2.Cancel(DbsTimerSystemReference);
          DbsTimerSystemReference = null;
        }

        // The portal starts only after the SR store has loaded, so the order is store, then
        // portal, then configuration.
        Portal.Start();

        // If PortalUp does not arrive before this timer expires, Expired shows a connection error;
        // the store watchdog from Start works the same way.
        cynotor.ng.timersv2.Start(5000, this, null, out PortalTimerSystemReference);
      }
    }

    public void Start()
    {
      lock (cynotor.ng.synchronization)
      {
        using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
        {
          // The share result comes back through NetUseCreateSuccess or NetUseCreateFailed; until
          // then LoadConfig defers any file load.
          IEventLogGuardModule.IEventLogGuardModuleCreateNetUse(this, MachineName);

          SrConfigStore.Start();

          cynotor.ng.timersv2.Start(5000, this, null, out DbsTimerSystemReference);
        }
      }

      // Outside the lock: ShowWindow posts itself to the dispatcher when called from another
      // thread and takes the lock there.
      ShowWindow();
    }

    private bool Stopping;

    public void Stop()
    {
      using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
      {
        // Repeat calls return here, which matters because closing the window calls Stop again
        // through Window_Closed.
        if (Stopping)
        {
          return;
        }

        Stopping = true;
        ThreadStopped = true;

        SrConfigStore.Stop();

        Portal.Stop();

        if (Window != null)
        {
          // Close raises Closed, whose handler sets WindowClosed and reports the stop once all
          // three flags are set.
          Window.Close();
        }
      }
    }

    private bool WindowClosed;

    private bool ThreadStopped;

    /// <summary>
    /// Null while the share request is pending; true or false once answered. Either answer lets
    /// loading go ahead.
    /// </summary>
    private bool? NetUseCreatedSuccess = null;

    private ManualResetEvent WaitHandle;

    public void NetUseCreateSuccess()
    {
      using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
      {
        NetUseCreatedSuccess = true;

        // Replays a load that LoadConfig deferred while the answer was pending.
        if (TmpFilePath != null)
        {
          LoadConfig(TmpFilePath);
        }
      }
    }

    public void NetUseCreateFailed()
    {
      using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
      {
        NetUseCreatedSuccess = false;

        if (TmpFilePath != null)
        {
          LoadConfig(TmpFilePath);
        }
      }
    }

    private void CheckStoppedCallback()
    {
      lock (cynotor.ng.synchronization)
      {
        // All three flags are required, so the host is told once both Stop has run and the window
        // has closed, in either order.
        if (Stopping && WindowClosed && ThreadStopped)
        {
          IEventLogGuardModule.IEventLogGuardModuleStopped(this);
        }
      }
    }

    private void ShowWindow()
    {
      if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
      {
        Application.Current.Dispatcher.BeginInvoke(new Action(ShowWindow));
        return;
      }

      lock (cynotor.ng.synchronization)
      {
        // The working directory is fixed before the window is created, so relative paths used by
        // the window resolve against it. A machine without that drive keeps its own.
        if (Directory.Exists(@"D:\"))
        {
          Environment.CurrentDirectory = @"D:\";
        }

        Window = new ModuleWindow(this);
        Window.Closed += Window_Closed;

        // The window starts disabled and is enabled by ConfigLoaded after a new, loaded or read
        // configuration.
        EnableWindow(false);

        Window.Show();
      }
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      lock (cynotor.ng.synchronization)
      {
        WindowClosed = true;
        // Cleared so a later Stop does not try to close this window again.
        Window = null;

        // Covers the user closing the window before Stop was called; if Stop is already running it
        // returns at once.
        Stop();

        CheckStoppedCallback();
      }
    }

    internal void NewConfig()
    {
      if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
      {
        Application.Current.Dispatcher.BeginInvoke(new Action(NewConfig));
        return;
      }

      // A null CurrentFile marks the configuration as never saved to a file.
      CurrentFile = null;

      Config = new ViewConfiguration();
      OriginalConfig = new ViewConfiguration();

      Window.Title = string.Format("EventLogGuard Configuration - {0}", "New Configuration");

      if (ConfigLoaded != null)
      {
        ConfigLoaded(this, EventArgs.Empty);
      }
    }

    internal void SaveConfig()
    {
      // The view model is turned into a Configuration and serialized; the text goes to StoreConfig
      // instead of a file.
      var Config = new EventLogGuard.Config.Configuration(this.Config);

      new StoreConfig(this, Config.Save()).Start();

      // The original is built from the saved copy, as after a load, so later edits to Config
      // show as unsaved.
      OriginalConfig = new ViewConfiguration(SrConfigStore, Config);
    }

    internal void SaveConfig(string FilePath)
    {
      if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
      {
        Application.Current.Dispatcher.BeginInvoke(new Action<string>(SaveConfig), FilePath);
        return;
      }

      try
      {
        // CurrentFile and the title change before the write, so they show the new path even if
        // writing fails.
        CurrentFile = FilePath;

        var Config = new EventLogGuard.Config.Configuration(this.Config);

        Window.Title = string.Format("EventLogGuard Configuration - {0}", FilePath);

        // FileMode.Create makes the file or truncates an existing one, and FileShare.None keeps
        // others out while writing.
        using (FileStream FileStream = File.Open(FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          using (var StreamWriter = new StreamWriter(FileStream))
          {
            StreamWriter.Write(Config.Save());
            StreamWriter.Flush();
          }

          FileStream.Close();
        }
      }
      catch (Exception Exception)
      {
        // Only the innermost exception's message is shown here, while the load paths show the
        // whole exception.
        CYNOTOR.CustomControls.MessageBox.Show(string.Format("Exception occured while saving: {0}", Exception.GetBaseException().Message), "Could not save configuration", CYNOTOR.CustomControls.MessageBoxButtons.Ok, Window);
      }
    }

    internal void LoadConfig(string FilePath)
    {
      lock (cynotor.ng.synchronization)
      {
        // Until the share request is answered only the latest path is kept; a second early call
        // replaces the first.
        if (NetUseCreatedSuccess == null)
        {
          TmpFilePath = FilePath;

          return;
        }

        // Cleared before dispatching, so a replay from the net-use callbacks does not load the
        // same path again.
        TmpFilePath = null;

        // The posted call enters this method again on the UI thread, where NetUseCreatedSuccess is
        // already set and the load runs.
        if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
        {
          Application.Current.Dispatcher.BeginInvoke(new Action<string>(LoadConfig), FilePath);
          return;
        }

        try
        {
          CurrentFile = FilePath;

          string Error = null;

          EventLogGuard.Config.Configuration Config = EventLogGuard.Config.Configuration.Load(FilePath, ref Error);

          // The title shows the path even when loading then fails.
          Window.Title = string.Format("EventLogGuard Configuration - {0}", FilePath);

          // A null result counts as failure, and Error is shown as its reason.
          if (Config == null)
          {
            CYNOTOR.CustomControls.MessageBox.Show(string.Format("Failed to load configuration: {0}", Error), "Could not load configuration", CYNOTOR.CustomControls.MessageBoxButtons.Ok, Window);

            return;
          }

          // Two view models are built from the same loaded Configuration, one to edit and one as
          // the baseline.
          this.Config = new ViewConfiguration(SrConfigStore, Config);
          this.OriginalConfig = new ViewConfiguration(SrConfigStore, Config);

          if (ConfigLoaded != null)
          {
            ConfigLoaded(this, EventArgs.Empty);
          }
        }
        catch (Exception Exception)
        {
          CYNOTOR.CustomControls.MessageBox.Show(string.Format("Exception occured while loading: {0}", Exception), "Could not load configuration", CYNOTOR.CustomControls.MessageBoxButtons.Ok, Window);

          Console.WriteLine(Exception.ToString());
        }
      }
    }

    internal void ReadConfig(string Data)
    {
      lock (cynotor.ng.synchronization)
      {
        // A file load still waiting on the share result is dropped in favour of this data.
        TmpFilePath = null;

        // Unlike LoadConfig, this does not wait for the share result.
        if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
        {
          Application.Current.Dispatcher.BeginInvoke(new Action<string>(ReadConfig), Data);
          return;
        }

        try
        {
          string Error = null;

          EventLogGuard.Config.Configuration Config = EventLogGuard.Config.Configuration.Read(Data, ref Error);

          Window.Title = "Config";

          if (Config == null)
          {
            CYNOTOR.CustomControls.MessageBox.Show(string.Format("Failed to load configuration: {0}", Error), "Could not load configuration", CYNOTOR.CustomControls.MessageBoxButtons.Ok, Window);

            return;
          }

          this.Config = new ViewConfiguration(SrConfigStore, Config);
          this.OriginalConfig = new ViewConfiguration(SrConfigStore, Config);

          if (ConfigLoaded != null)
          {
            ConfigLoaded(this, EventArgs.Empty);
          }
        }
        catch (Exception Exception)
        {
          CYNOTOR.CustomControls.MessageBox.Show(string.Format("Exception occured while loading: {0}", Exception), "Could not load configuration", CYNOTOR.CustomControls.MessageBoxButtons.Ok, Window);

          Console.WriteLine(Exception.ToString());
        }
      }
    }

    internal void ParseSources(Cynotor.Ng.Messaging.CIEArray<EventLogGuard.EventLogGuardMessage.EventLogSourceIE> Sources)
    {
      using (CLogTrace.FunctionEntry(CLogTrace.Level.Min))
      {
        // Example: entries (Application, A), (Application, B), (System, C) add Application and
        // System to EventLogs, map Application to [A, B] and System to [C], and raise
        // SourcesLoaded twice.
        foreach (var EventLog in Sources.Select(s => s.EventLog.Value).Distinct())
        {
          EventLogs.Add(EventLog);
        }

        EventLogsFetched = true;

        foreach (var Source in Sources)
        {
          List<string> AvailableSources;

          if (this.Sources.ContainsKey((string)Source.EventLog))
          {
            AvailableSources = this.Sources[(string)Source.EventLog];
          }
          else
          {
            AvailableSources = new List<string>();
            this.Sources.Add((string)Source.EventLog, AvailableSources);
          }

          AvailableSources.Add((string)Source.Source);
        }

        // SourcesLoaded is raised for every log in the dictionary, each carrying the stored list
        // itself.
        foreach (var EventLog in this.Sources.Keys)
        {
          if (SourcesLoaded != null)
          {
            SourcesLoaded(this, new SourcesLoadedEventArgs(EventLog, this.Sources[EventLog]));
          }
        }
      }
    }

    /// <summary>
    /// Returns false until ParseSources has run; afterwards the list may be empty if no sources
    /// came back.
    /// </summary>
    internal bool GetEventLogs(out IEnumerable<string> EventLogs)
    {
      if (EventLogsFetched)
      {
        EventLogs = this.EventLogs;
        return true;
      }

      EventLogs = null;
      return false;
    }

    internal bool SourcesAvailable(string EventLog)
    {
      lock (cynotor.ng.synchronization)
      {
        return Sources.ContainsKey(EventLog);
      }
    }

    /// <summary>
    /// True only for logs that got at least one source in ParseSources; the list returned is the
    /// stored one.
    /// </summary>
    internal bool GetSources(string EventLog, out IEnumerable<string> Sources)
    {
      if (SourcesAvailable(EventLog))
      {
        Sources = this.Sources[EventLog];
        return true;
      }

      Sources = null;
      return false;
    }

    void ITimers.Expired(object SystemReference, object ClientReference)
    {
      // Each watchdog is told apart by its system reference; references cleared by the success
      // handlers no longer match.
      if (SystemReference == DbsTimerSystemReference)
      {
        DbsTimerSystemReference = null;

        ShowErrorBox("Loading SR configuration from database does not seem to be possible.", "Database Error");

        return;
      }

      if (SystemReference == PortalTimerSystemReference)
      {
        PortalTimerSystemReference = null;

        ShowErrorBox("Connection to the EventLogGuard does not seem to be possible. Is it running?", "Connection Error");

        return;
      }
    }

    private void ShowErrorBox(string Message, string Caption)
    {
      if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
      {
        Application.Current.Dispatcher.BeginInvoke(new Action<string, string>(ShowErrorBox), Message, Caption);
        return;
      }

      CYNOTOR.CustomControls.MessageBox.Show(Message, Caption, CYNOTOR.CustomControls.MessageBoxButtons.Ok, Window);
    }
  }

  /// <summary>
  /// Carries one event log name and its source list to SourcesLoaded subscribers.
  /// </summary>
  class SourcesLoadedEventArgs : EventArgs
  {
    public string EventLog { get; private set; }

    public IEnumerable<string> Sources { get; private set; }

    public SourcesLoadedEventArgs(string EventLog, IEnumerable<string> Sources)
    {
      this.EventLog = EventLog;
      this.Sources = Sources;
    }
  }
}
