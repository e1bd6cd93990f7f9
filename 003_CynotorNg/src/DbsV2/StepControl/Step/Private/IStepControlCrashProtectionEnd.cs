/*
 * Internal callback reporting that crash protection ended, with a flag named commitWork.
 */
using Cynotor.Ng.LogTrace;
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface IStepControlCrashProtectionEnd
    {
        void IStepControlCrashProtectionEnd_Completed  (object systemRefCrashProtection, object clientReference, bool commitWork);
    }
}
