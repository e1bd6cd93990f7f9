/*
 * Adapts a two-argument delegate to ITimers. Expired forwards both references to the stored action
 * unchanged.
 */
using System;

namespace Cynotor.Ng.TimersV2
{
    public class ExpiredAction : ITimers
    {
        private Action<object, object> expiredAction;

        public ExpiredAction(Action<object, object> expiredAction)
        {
            this.expiredAction = expiredAction;
        }

        public void Expired(object systemReference, object clientReference)
        {
            expiredAction(systemReference, clientReference);
        }
    }
}
