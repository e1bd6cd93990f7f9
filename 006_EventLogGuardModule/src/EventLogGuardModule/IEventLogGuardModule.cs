/*
 * Notifications that pass the EventLogGuardModule as their first argument, so one implementer can
 * tell several modules apart.
 */
namespace EventLogGuardModule
{
    using System.Collections.Concurrent;
    using Cynotor.Ng.LogTrace;
    using EventLogGuard;
    using Cynotor.Ng.Fcr;

    public interface IEventLogGuardModule 
    {
        void IEventLogGuardModuleCreateNetUse(EventLogGuardModule Module, string MachineName);
        void IEventLogGuardModuleStopped(EventLogGuardModule Module);
    }
}
