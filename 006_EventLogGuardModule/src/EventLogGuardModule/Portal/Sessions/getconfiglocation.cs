/*
 * Asks the portal for the path of the configuration file and passes the reply to the module. Start
 * clears the shared transmit message, marks it as a GetConfigurationFilePath request and opens a
 * session. When the session stops, the reply is decoded into the shared receive message, the event
 * log sources are parsed, and then the config is loaded from the received path. If the session
 * cannot start, fails, returns an undecodable reply or returns no path, Module.NewConfig runs
 * instead.
 */
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;

namespace EventLogGuardModule.Portal.Sessions
{
	using S = EventLogGuard.EventLogGuardMessage.MessageTypeIE;

	public class GetConfigLocation : Session
	{
		internal GetConfigLocation(EventLogGuardModule Module)
			: base(Module)
		{
		}

		/// <summary>
		/// A false result means the portal refused the session and NewConfig has already run; true
		/// only means the request is under way.
		/// </summary>
		public override bool Start()
		{
			using (CLogTrace.FunctionEntry())
			{
				TxMessage.Clear();
				TxMessage.MessageType.Present = true;
				TxMessage.MessageType.Type = S.MessageType.GetConfigurationFilePath;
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

				// Check path is present
				if (RxMessage.ConfigFileLocation.Present)
				{
					// Parse event log sources
					Module.ParseSources(RxMessage.EventLogSources);

					// Load the information
					Module.LoadConfig(RxMessage.ConfigFileLocation.Path);
				}
				else
				{
					Module.NewConfig();
				}
			}
		}

		/// <summary>
		/// Only the final message, delivered to ISessionStopped, carries the reply.
		/// </summary>
		public override void ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
		{
			// Do nothing
		}
	}
}
