/*
 * Holds the default command timeout shared by step control queries.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class TimerValues
    {
        public const int QueryCommandTimeout_StepcontrolDefault = 16;
    }
}
