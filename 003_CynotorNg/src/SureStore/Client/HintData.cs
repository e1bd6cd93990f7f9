/*
 * Hint record holding a number, a name and an IP address as message fields, plus a sending or done
 * state.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.SureStore.Client
{
    public enum EHintState
    {
        HINT_STATE_SENDING              = 1,
        HINT_STATE_DONE                 = 2
    };

    public class HintData
    {
        private CNumberField Nr;
        private CStringField Name;
        private CStringField IPAddress;
        /// <summary>
        /// Not set in the constructor, so it starts at 0, which is neither HINT_STATE_SENDING (1)
        /// nor HINT_STATE_DONE (2).
        /// </summary>
        private EHintState m_eHintState;

        public HintData()
        {
            Nr = new CNumberField((uint)0xF400, 2, 0, "Nr");
            Name = new CStringField((uint)0xF402, 0, 127, "Name");
            IPAddress = new CStringField((uint)0xF403, 0, 15, "IP Address");
        }
    }
}
