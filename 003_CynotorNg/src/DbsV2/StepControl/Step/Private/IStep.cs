/*
 * Internal callbacks a step makes to its controller to report completion with its step set and
 * hash, bracket a cancel timer, and queue synchronize jobs.
 */
using Cynotor.Ng.DbsV2.StepControl.Private;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface IStep
    {
        void IStep_Done(object systemReferenceStep, HandlerInstance handlerInstance, ushort stepSetId, long hashOfFinishedStep);
        void IStep_StepCancelTimerBegin();
        void IStep_StepCancelTimerEnd();
        void IStep_AddSynchronizeJob(SynchronizeJob job);
    }
}
