/*
 * Internal callback signalling that a crash-protection load has completed.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private.CrashProtection
{
    internal interface ICrashProtectionCheck
    {
        void ICrashProtectionCheck_LoadCompleted();
    }
}
