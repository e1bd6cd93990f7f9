/*
 * Plain holder of four public fields for a step's result values. It has no logic, and State is
 * null until it is set.
 */
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Private;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
	internal class UpdateStepResult
	{
		public UpdateStepResult(){}

        public short FromSub;
        public int Sequence;
        public byte[] State;
        public long UserInfo;
	}
}
