using Cynotor.Ng.Messaging;
namespace Cynotor.Ng.Portal.Server.Private
{
    /// <summary>
    /// Interface for one server registration
    /// </summary>
    internal class dataServerRegistration
    {
        /// <summary>
        /// The message references to check if the just imported message is of the correct type.
        /// </summary>
        private CMessage _RxMes;
        /// <summary>
        /// The interface to give news about connections and disconnections of the new Client
        /// </summary>
        private IPortalServerStatus _ItfStatus;
        /// <summary>
        /// The interface to forward  messages received
        /// </summary>
        private IPortalServerMessages _ItfMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ItfStatus">The interface to give news about connections and disconnections of the new Client</param>
        /// <param name="ItfMessages">The interface to forward  messages received</param>
        /// <param name="msgForDecoding">A message for decoding purpously, non relevant properties must be NULL</param>
        internal dataServerRegistration(IPortalServerStatus ItfStatus, IPortalServerMessages ItfMessages, CMessage msgForDecoding)
        {
            _RxMes = msgForDecoding;
            _ItfStatus = ItfStatus;
            _ItfMessage = ItfMessages;
        }

        /// <summary>
        /// Readonly property for the status interface
        /// </summary>
        public IPortalServerStatus ItfStatus { get { return _ItfStatus; } }

        /// <summary>
        /// Readonly property for the message interface
        /// </summary>
        public IPortalServerMessages ItfMessages { get { return _ItfMessage; } }

        /// <summary>
        /// Readonly property for the message decoder
        /// </summary>
        public CMessage DecodeClass { get { return _RxMes; } }
    }
}
