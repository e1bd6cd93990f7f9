/*
 * Holds one unit of work read from the step control tables, handed from a work-selecting task to
 * StepControlInstance. FromSub decides which of StepSetId or SubStepSetId the receiver uses as the
 * handler key. The remaining fields, including the byte-array states, the calling-step data and
 * the opaque Transaction, are passed on unchanged to the step that runs the work. ToString renders
 * every field except Transaction for tracing.
 */
using System;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class SelectedWorkSet
    {
        public UInt16 StepSetId;
        public Int64 Hash1;
        public Int64 Hash2;
        public Int64 Step;
        public Int64 UserInfo;
        public Byte[] State;
        public DateTime UtcTime = DateTime.Now;
        /// <summary>
        /// When this is 1, StepControlInstance looks up the handler by SubStepSetId; any other
        /// value uses StepSetId.
        /// </summary>
        public Int16 FromSub;            // 0/1
        public Byte[] SubState;          // nullable!
        public UInt16 CallingStepId;     // nullable!
        public Int64 CallingStep;        // nullable!
        public UInt16 SubStepSetId;      // nullable!
        public Int32 Sequence;
        /// <summary>
        /// Opaque database transaction. If the work set is not run, StepControlInstance passes it
        /// to CancelAndRollback when it is not null.
        /// </summary>
        public Object Transaction;

        public override string ToString()
        {
            // Byte arrays are shown as Base64, or as "(null)" when absent. Transaction is left out
            // of the text.
            return String.Format("UtcTime:{0} StepSetid:{1} Hash1:{2} Hash2:{3} Step:{4} UserInfo:{5} State(Base64):{6} FromSub:{7} SubState(Base64):{8} CallingStepId:{9} CallingStep:{10} SubStepSetId:{11} Sequence:{12}",
                                 UtcTime.ToString(),
                                 StepSetId,
                                 Hash1,
                                 Hash2,
                                 Step,
                                 UserInfo,
                                 (State == null) ? "(null)" : Convert.ToBase64String(State),
                                 FromSub,
                                 (SubState == null) ? "(null)" : Convert.ToBase64String(SubState),
                                 CallingStepId,
                                 CallingStep,
                                 SubStepSetId,
                                 Sequence
                                     );

        }
    }
}
