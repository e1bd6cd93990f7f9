namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    /// <summary>
    /// The remove task reuses the ITaskStopAndCommit method names, so one class can serve both
    /// interfaces.
    /// </summary>
    internal interface ITaskStopAndRemove
    {
        // Just use the ITaskStopAndCommit to simplify it
        void ITaskStopAndCommit_Error(object systemRefTask, object clientReference, string description)   ;
        /// <summary>
        /// The step was removed from step control processing.
        /// </summary>
        void ITaskStopAndCommit_Ok(object systemRefTask, object clientReference);

    }
}
