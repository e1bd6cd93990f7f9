/*
 * Internal callbacks after crash protection starts, split by whether an existing crash entry was
 * found or not.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface IStepControlCrashProtectionStart
    {
        void IStepControlCrashProtectionStart_NoCrashEntryFound  (object systemRefCrashProtection, object clientReference);
        void IStepControlCrashProtectionStart_WithCrashEntryFound(object systemRefCrashProtection, object clientReference);
    }
}
