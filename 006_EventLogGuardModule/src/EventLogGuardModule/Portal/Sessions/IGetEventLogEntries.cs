/*
 * Receives the results of fetching event log entries: entries arrive as sequences of
 * GetEventLogEntries.EventLogEntry, and the outcome arrives as success or as a failure
 * description.
 */
namespace EventLogGuardModule.Portal.Sessions
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;

    public interface IGetEventLogEntries
    {
        void IGetEventLogEntriesSuccess();
        void IGetEventLogEntriesEntries(IEnumerable<GetEventLogEntries.EventLogEntry> Entries);
        void IGetEventLogEntriesFailed(string Description);
    }
}
