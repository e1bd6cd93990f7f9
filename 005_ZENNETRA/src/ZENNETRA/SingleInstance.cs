/*
 * Keeps one copy per machine with a named event. Make tries to open an event named from the
 * machine name plus the given name. If none exists, it creates one and keeps it in a static field.
 * If one exists, it signals that event and ends the process. GlobalZENNETRAMessage pairs an
 * Application with a version string.
 */
using System;
using System.Windows;
using System.Threading;
using System.Reflection;
using netoaster;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA
{
    public class GlobalZENNETRAMessage
    {
        public Application app { get; set; }
        public string Version { get; set; }
    }
    public static class SingleInstance
    {
        // The first copy's event, held open while the process runs so that later copies find it.
        private static EventWaitHandle firstInstanceEvent;

        internal static void Make(string name, Application app)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    EventWaitHandle eventWaitHandle = null;
                    // Example: on machine "PC01" with name "ZENNETRA_NEW_STYLE", the event is
                    // "PC01ZENNETRA_NEW_STYLE".
                    string eventName = System.Environment.MachineName + name;
                    
                    string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    CLogTrace.Instance.Trace("EventName: {0}, Version: {1}", eventName, version);
                    bool doesNotExist = false;
                    // OpenExisting throws when no event has that name; every exception is treated
                    // as "no other copy".
                    try
                    {
                        eventWaitHandle = EventWaitHandle.OpenExisting(eventName);
                    }
                    catch
                    {
                        doesNotExist = true;
                    }

                    if (doesNotExist)
                    {
                        // first app,
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                        GlobalZENNETRAMessage GlobalMsg = new GlobalZENNETRAMessage();
                        GlobalMsg.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        GlobalMsg.app = app;
                        // The handle stays open for the life of the process, so that OpenExisting in a
                        // later copy finds it.
                        firstInstanceEvent = eventWaitHandle;
                    }
                    else 
                    {
                        // Environment.Exit ends the process at once, so the rest of OnStartup
                        // never runs in this copy.
                        eventWaitHandle.Set(); 
                        Environment.Exit(0);
                    }
                }
        }

    }
}
