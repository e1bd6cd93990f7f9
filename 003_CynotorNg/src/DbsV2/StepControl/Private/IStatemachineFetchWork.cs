/*
 * Commands a work-fetch state machine issues: fetch crashed steps, start or cancel a search, and
 * start a short or long timer, or stop it.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IStatemachineFetchWork
    {
        void IStatemachineFetchWork_FetchCrashedSteps();
        void IStatemachineFetchWork_StartSearch();
        void IStatemachineFetchWork_StartTimer_short();
        void IStatemachineFetchWork_StartTimer_long()    ;
        void IStatemachineFetchWork_StopTimer()          ;
        void IStatemachineFetchWork_CancelSearch()       ;
    }
}
