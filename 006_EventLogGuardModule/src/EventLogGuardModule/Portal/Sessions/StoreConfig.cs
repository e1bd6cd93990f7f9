/*
 * Portal session that sends configuration XML as a SendConfigurationXML message. If the session
 * can't start, or it fails later, Module.NewConfig is called. A reply that decodes is only traced,
 * and intermediate messages are ignored.
 */
using System;
using EventLogGuard;

namespace EventLogGuardModule.Portal.Sessions
{
	public class StoreConfig : Session
	{
		readonly string Data;

		internal StoreConfig(EventLogGuardModule Module, string Data)
			:
			base(Module)
		{
			this.Data = Data;
		}

		public override bool Start()
		{
			using (cynotor.ng.logtrace.entry())
			{
				TxMessage.Clear();
 
				TxMessage.MessageType.Present = true;
				TxMessage.MessageType.Type = EventLogGuard.EventLogGuardMessage.MessageTypeIE.MessageType.SendConfigurationXML;
				
				TxMessage.XMLFile.Present = true;
				TxMessage.XMLFile.Data = Data;

				if (cynotor.ng.portalV2.StartSession(Module.Portal.SystemReferencePortal, TxMessage, this, null, out SystemReferenceSession) == false)
				{
					// Start failure takes the same recovery path as ISessionFailed, so callers see
					// the module reset either way.
					Module.NewConfig();

					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public override void ISessionFailed(object SystemReference, object ClientReference, string sError)
		{
			using (cynotor.ng.logtrace.entry())
			{
				Module.NewConfig();
			}
		}

		public override void ISessionStopped(object SystemReference, object ClientReference, Cynotor.Ng.Messaging.CBinaryField Message)
		{
			using (cynotor.ng.logtrace.entry())
			{
				if (RxMessage.Decode(Message) == true)
				{
					// The decoded reply is written to the trace log and not acted on otherwise.
					cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, nameof(Message), RxMessage.ToString());
				}
			}
		}

		public override void ISessionMessage(object SystemReference, object ClientReference, Cynotor.Ng.Messaging.CBinaryField Message)
		{
		}
	}
}
