/*
 * Sends one SetEvent request for an item to the velocity server and reports the reply to an
 * ISetVelocity client. Start fills the message shared by all VelocitySession objects and opens a
 * portalV2 session keyed by the item's hash text. The portal then calls back through ISession.
 * ISessionStopped decodes the reply and maps its result code to the success, condition-hit or
 * failed callback. Once the session is cancelled, the reply is dropped without notifying the
 * client. The session object itself is the caller's handle and the first argument of every
 * callback.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Velocity.Private;
using Messages = Cynotor.Ng.Velocity.Messages;


namespace Cynotor.Ng.Velocity.Private
{
	internal class SetVelocity : VelocitySession, ISession
	{
		private readonly ISetVelocity 							ISetVelocity;
		private readonly ulong									Value;
		private readonly uint									Count;
		private readonly DateTime?								Time;
		/// <summary>
		/// Both condition lists are optional; null or empty sends no conditions of that kind.
		/// </summary>
		private readonly IEnumerable<Condition>					CountConditions;
		private readonly IEnumerable<Condition>					ValueConditions;


		public SetVelocity(object ClientReference, ISetVelocity ISetVelocity, uint ItemType, string ItemInfo, uint? EventType, ulong Value, uint Count, DateTime? Time, IEnumerable<Condition> CountConditions, IEnumerable<Condition> ValueConditions, string SearchReference)
			: base(ClientReference, ItemType, ItemInfo, EventType, SearchReference)
		{
			this.ISetVelocity			= ISetVelocity;
			this.Value					= Value;
			this.Count					= Count;
			this.Time					= Time;
			this.CountConditions		= CountConditions;
			this.ValueConditions		= ValueConditions;
		}


		internal override void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				string Item;
				ulong Hash;
				// Item becomes the text "ItemType:ItemInfo" and serves as the routing key for
				// StartSession; Hash is carried inside the message.
				GetHash(ItemType, ItemInfo, out Item, out Hash);

				// The message object is shared by every session, so it is cleared before each
				// fill.
				Message.Clear();
				Message.m_ieMessageType.Present							= true;
				Message.m_ieMessageType.m_eMessageType					= Messages.VelocityMessage.MessageType.EMessageType.SetEvent;
				Message.m_ieItem.Present								= true;
				Message.m_ieItem.m_uiType								= ItemType;
				Message.m_ieItem.m_sInfo								= ItemInfo;
				Message.m_ieItem.m_ui64Hash								= Hash;
				Message.m_ieItem.m_sSearchReference						= SearchReference ?? string.Empty;
				Message.m_ieSetEvent.Present							= true;
				// EventType is not null on this path because VelocityImplementation.SetVelocity
				// always passes a uint. Casting a null uint? would throw.
				Message.m_ieSetEvent.m_uiType							= (uint)EventType;
				Message.m_ieSetEvent.m_uiCount							= Count;
				Message.m_ieSetEvent.m_ui64Value						= Value;
				if (Time != null)
				{
					Message.m_ieSetEvent.m_cTime						= (DateTime)Time;
				}
				else
				{
					// When no Time is given, the event is sent with an all-zero date.
					Message.m_ieSetEvent.m_cTime.Year					= 0;
					Message.m_ieSetEvent.m_cTime.Month					= 0;
					Message.m_ieSetEvent.m_cTime.Day					= 0;
					Message.m_ieSetEvent.m_cTime.Hour					= 0;
					Message.m_ieSetEvent.m_cTime.Minute					= 0;
					Message.m_ieSetEvent.m_cTime.Second					= 0;
				}
				if (CountConditions != null)
				{
					foreach (Condition Condition in CountConditions)
					{
						Message.m_ieSetEvent.m_ieMaxCountConditions.Add(new Messages.VelocityMessage.SetEvent.Condition
						{
							m_uiVeloType = Condition.VelocityType,
							m_ui64Max = Condition.MaxValue
						});
					}
				}
				if (ValueConditions != null)
				{
					foreach (Condition Condition in ValueConditions)
					{
						Message.m_ieSetEvent.m_ieMaxValueConditions.Add(new Messages.VelocityMessage.SetEvent.Condition
						{
							m_uiVeloType = Condition.VelocityType,
							m_ui64Max = Condition.MaxValue
						});
					}
				}

				cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Sending SetVelocity message:\r\n{0}", Message.ToString());
				// The out SystemReferenceSession is what Cancel uses to stop the portal session.
				// It is cleared again when the session fails or stops.
				if (!cynotor.ng.portalV2.StartSession(VelocityImplementation.Instance.SystemReferenceVelocityPortal, Item, EDistributionSpecifier.eMD5, Message, this, ClientReference, out SystemReferenceSession))
				{
					// Failure to open the session is reported from a pool thread under the shared
					// lock instead of from inside Start, so the client callback does not run on
					// the caller's stack.
					cynotor.ng.threadpool.StartThread("VelocityCallback", delegate
					{
						lock (cynotor.ng.synchronization)
						{
							using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
							{
								ISetVelocity.ISetVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, "Failed to send SetVelocity message to VelocityServer");
							}
						}
					});
				}
			}
		}


		void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// Cleared first so that a later Cancel does not target a session the portal has
				// already ended.
				SystemReferenceSession = null;
				if (!IsCancelled)
					ISetVelocity.ISetVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, sError);
			}
		}


		void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				SystemReferenceSession = null;
				if (!IsCancelled)
				{
					// The parameter Message shadows the shared static field, hence the qualified
					// name. The reply is decoded into the shared object, which GetVelocities then
					// reads.
					if (VelocitySession.Message.Decode(Message) == true)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Received SetVelocity response:\r\n{0}", VelocitySession.Message.ToString());
						if (VelocitySession.Message.m_ieResult.Present)
						{
							switch (VelocitySession.Message.m_ieResult.m_eCode.Value)
							{
								case Messages.VelocityMessage.Result.ECode.Success:
									ISetVelocity.ISetVelocitySuccess(this, ClientReference, GetVelocities(VelocitySession.Message));
									break;
								case Messages.VelocityMessage.Result.ECode.ConditionHit:
									ISetVelocity.ISetVelocityConditionHit(this, ClientReference, GetVelocities(VelocitySession.Message));
									break;
								default:
									// The failure text is the first inner error's description when
									// there is one, otherwise the code's name. For example, a
									// reply carrying InnerError with no inner errors yields
									// "InnerError".
									ISetVelocity.ISetVelocityFailed(this, ClientReference, VelocitySession.Message.m_ieResult.m_eCode.Value, VelocitySession.Message.m_ieResult.m_ieInnerErrors.Count > 0 ? VelocitySession.Message.m_ieResult.m_ieInnerErrors[0].m_sDescription.Value : VelocitySession.Message.m_ieResult.m_eCode.Value.ToString());
									break;
							}
						}
						else
							ISetVelocity.ISetVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, "Missing IE: Result");
					}
					else
						ISetVelocity.ISetVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, "Failed to decode message");
				}
			}
		}


		void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// Messages that arrive while the session is open are only logged. The client hears
				// only about the final reply handled in ISessionStopped.
				if (VelocitySession.Message.Decode(Message) == true)
					cynotor.ng.logtrace.Log("Received unexpected SetVelocity message:\r\n{0}", VelocitySession.Message.ToString());
				else
					cynotor.ng.logtrace.Log("Received unexpected (undecodable) SetVelocity message");
			}
		}
	}
}
