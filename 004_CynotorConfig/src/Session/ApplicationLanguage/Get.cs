/*
 * Asks a named management server for the language of an application. Start fills a
 * get-application-language message with the application name and hands it to Base.Start, together
 * with a fresh Get carrying the caller's callback and reference. The static Instance is only the
 * entry point and has neither. Base later calls Success or Failed on that fresh Get, which
 * forwards to the caller with itself as the system reference.
 */
using Cynotor.Config.Portal.ManagementService;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Config.Session.ApplicationLanguage
{
    public class Get : IBase
    {
        internal static readonly Get Instance = new Get();

        private IGet _Interface;
        private object _ClientReference;

        #region public functions

        public bool Start(string managementServerName, string applicationName, IGet Interface, object ClientReference,
            out object SystemReference)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                var Message = new ManagementServiceMessage();
                Message.CMessageType.Present = true;
                Message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_GET_APPLICATION_LANGUAGE;
                Message.CApplicationInfo.Present = true;
                Message.CApplicationInfo.sApplicationName.Value = applicationName;

                var IBase = new Get {_Interface = Interface, _ClientReference = ClientReference};
                return Base.Start(managementServerName, Message, IBase, out SystemReference);
            }
        }


        #endregion public functions

        #region internal classes (IBase)

        void IBase.Success(ManagementServiceMessage message)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // Base checks only that a message type is present, so the reply's type is compared
                // here; any other type becomes a failure.
                if (message.CMessageType.eMessageType.Value == ManagementServiceMessage.EMessageType.eMT_GET_APPLICATION_LANGUAGE)
                {
                    // Passes on the language value from the reply's application info element.
                    _Interface.Success(this, _ClientReference, message.CApplicationInfo.eApplicationLanguage.Value);
                }
                else
                {
                    _Interface.Failed(this, _ClientReference, "Received an incompatible messagetype");
                }
            }
        }

        void IBase.Failed(string Description)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                _Interface.Failed(this, _ClientReference, Description);
            }
        }
        #endregion
    }
}
