/*
 * Progress callbacks during a stop: an instance reports that it began, a checked status and
 * completion, identified by instance name and hash. Done is raised with only the stop and client
 * references and no instance details.
 */
using Cynotor.Ng.Stoppable;
using Cynotor.Ng.Timers;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Stoppable.Private
{
    internal interface IStopping
    {
        void IStopping_StopBegin(object systemReferenceStop, object clientReference, string instanceName, int Hash);
        void IStopping_StopChecked(object systemReferenceStop, object clientReference, string instanceName, string status, int Hash);
        void IStopping_StopComplete(object systemReferenceStop, object clientReference, string instanceName, int Hash);
        void IStopping_Done(object systemReferenceStop, object clientReference);
    }
}
