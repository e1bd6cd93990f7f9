/*
 * Portal session that asks for the entries of one event log, optionally narrowed to a single
 * source. Start builds and sends the request. Batches of entries may arrive through
 * ISessionMessage, and a final reply through ISessionStopped, which forwards any entries it holds
 * and then reports success. Every outcome is passed to the IGetEventLogEntries callback.
 * SystemReferenceSession is cleared on stop, failure and cancel, so Cancel does nothing once the
 * session has ended.
 */
using System;
using System.Collections.Generic;
using EventLogGuard;

namespace EventLogGuardModule.Portal.Sessions
{
	public class GetEventLogEntries : Session
	{
		readonly string EventLog;
		readonly string Source;
		readonly IGetEventLogEntries IGetEventLogEntries;

		internal GetEventLogEntries(EventLogGuardModule Module, IGetEventLogEntries IGetEventLogEntries, string EventLog, string Source = null)
			:
			base(Module)
		{
			this.EventLog = EventLog;
			this.Source = Source;
			this.IGetEventLogEntries = IGetEventLogEntries;
		}

		public override bool Start()
		{
			using (cynotor.ng.logtrace.entry())
			{
				TxMessage.Clear();

				TxMessage.MessageType.Present = true;
				TxMessage.MessageType.Type = EventLogGuard.EventLogGuardMessage.MessageTypeIE.MessageType.GetEventLogEntries;

				TxMessage.EventLog.Present = true;
				TxMessage.EventLog.Name = EventLog;

				// Both branches start the session the same way; the only difference is whether the
				// Source element is present in the request.
				if (Source != null)
				{
					TxMessage.Source.Present = true;
					TxMessage.Source.Name = Source;

					return cynotor.ng.portalV2.StartSession(Module.Portal.SystemReferencePortal, TxMessage, this, null, out SystemReferenceSession);
				}
				else
				{
					return cynotor.ng.portalV2.StartSession(Module.Portal.SystemReferencePortal, TxMessage, this, null, out SystemReferenceSession);
				}
			}
		}

		public void Cancel()
		{
			using (cynotor.ng.logtrace.entry())
			{
				// A null reference means the session has already ended or was never started.
				if (SystemReferenceSession == null)
				{
					return;
				}

				cynotor.ng.portalV2.session.Cancel(SystemReferenceSession);

				SystemReferenceSession = null;
			}
		}

		public override void ISessionFailed(object SystemReference, object ClientReference, string sError)
		{
			using (cynotor.ng.logtrace.entry())
			{
				SystemReferenceSession = null;

				IGetEventLogEntries.IGetEventLogEntriesFailed(sError);
			}
		}

		public override void ISessionStopped(object SystemReference, object ClientReference, Cynotor.Ng.Messaging.CBinaryField Message)
		{
			using (cynotor.ng.logtrace.entry())
			{
				SystemReferenceSession = null;

				// The entries callback runs before the success callback, and only when the final
				// reply holds at least one entry.
				if (RxMessage.Decode(Message))
				{
					if (RxMessage.EventLogEntries.Count > 0)
					{
						var Entries = new List<EventLogEntry>(RxMessage.EventLogEntries.Count);

						foreach (var Entry in RxMessage.EventLogEntries)
						{
							Entries.Add(new EventLogEntry()
							{
								EntryType = Entry.EntryType,
								SourceName = Entry.SourceName,
								Message = Entry.Message,
								EventID = Entry.EventID,
								UtcGenerationTime = Entry.UtcGenerationTime
							});
						}

						IGetEventLogEntries.IGetEventLogEntriesEntries(Entries);
					}

					IGetEventLogEntries.IGetEventLogEntriesSuccess();
				}
				else
				{
					IGetEventLogEntries.IGetEventLogEntriesFailed("Failed to decode message");
				}
			}
		}

		public override void ISessionMessage(object SystemReference, object ClientReference, Cynotor.Ng.Messaging.CBinaryField Message)
		{
			using (cynotor.ng.logtrace.entry())
			{
				// A batch that fails to decode is dropped without telling the callback.
				if (RxMessage.Decode(Message) == false)
				{
					return;
				}

				var Entries = new List<EventLogEntry>(RxMessage.EventLogEntries.Count);

				foreach (var Entry in RxMessage.EventLogEntries)
				{
					Entries.Add(new EventLogEntry()
					{
						EntryType = Entry.EntryType,
						SourceName = Entry.SourceName,
						Message = Entry.Message,
						EventID = Entry.EventID,
						UtcGenerationTime = Entry.UtcGenerationTime
					});
				}

				IGetEventLogEntries.IGetEventLogEntriesEntries(Entries);
			}
		}

		/// <summary>
		/// Plain copy of one decoded entry, handed to the callback.
		/// </summary>
		public class EventLogEntry
		{
			public string EntryType { get; set; }
			public string SourceName { get; set; }
			public int EventID { get; set; }
			public string Message { get; set; }
			public DateTime UtcGenerationTime { get; set; }
		}
	}
}
