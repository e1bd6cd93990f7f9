/*
 * Asks the portal for the configuration XML itself, rather than its path, and passes the reply to
 * the module. The session pattern matches the location request: Start fills the shared transmit
 * message with GetConfigurationXML and opens the session, and ISessionStopped decodes the reply.
 * Event log sources are parsed only when present, whether or not XML came with them. The XML data
 * goes to Module.ReadConfig, and any failure or a missing XML falls back to Module.NewConfig.
 */
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;

namespace EventLogGuardModule.Portal.Sessions
{
	using S = EventLogGuard.EventLogGuardMessage.MessageTypeIE;

	public class GetConfigXML : Session
	{
		internal GetConfigXML(EventLogGuardModule Module)
			: base(Module)
		{
		}

		public override bool Start()
		{
			using (CLogTrace.FunctionEntry())
			{
				TxMessage.Clear();
				TxMessage.MessageType.Present = true;
				TxMessage.MessageType.Type = S.MessageType.GetConfigurationXML;
				if (!cynotor.ng.portalV2.StartSession(Module.Portal.SystemReferencePortal, TxMessage, this, null, out SystemReferenceSession))
				{
					Module.NewConfig();
					return false;
				}
				return true;
			}
		}

		public override void ISessionFailed(object SystemReference, object ClientReference, string sError)
		{
			using (CLogTrace.FunctionEntry())
			{
				Module.NewConfig();
			}
		}

		public override void ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FunctionEntry())
			{
				// Decode message
				if (RxMessage.Decode(Message))
				{
					cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Message", RxMessage.ToString());
				}
				else
				{
					Module.NewConfig();
					return;
				}

				// Parse event log sources
				if (RxMessage.EventLogSources.Present)
				{
					Module.ParseSources(RxMessage.EventLogSources);
				}

				// Check the XML is present
				if (RxMessage.XMLFile.Present)
				{
					// Read the XML
					Module.ReadConfig(RxMessage.XMLFile.Data);
				}
				else
				{
					Module.NewConfig();
				}
			}
		}

		public override void ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
		{
			// Do nothing
		}
	}
}
