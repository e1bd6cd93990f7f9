/*
 * Keeps status messages for one link reached through an LsrConnector and decides when to encode
 * them with StatusMessageCoder and write them. Send routes each message by ErrorType: info
 * messages go straight out, errors and OKs live in two dictionaries that a key moves between, and
 * repeating messages are counted in a third dictionary and flushed by a timer.
 * SetConnectStatus(true) writes a logon and then replays the cached errors and OKs, while RxdData
 * answers clear requests and cache requests from the other side. Every timer started through
 * timersv2 calls back into ITimers.Expired with its CacheData, which either drops the entry or
 * starts another timer. Stop sends a terminate notice and releases the connector, so it comes
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Fcr.Private
{
	/// <summary>
	/// Acts as its own timer client: each timer it starts passes itself and the CacheData, so
	/// Expired receives the entry the timer belongs to.
	/// </summary>
	class FcrSender : ITimers
	{
		private LsrConnector 		_connector;
		/// <summary>
		/// Gates most writes and changes only in SetConnectStatus. RxdData, SendRepeatingFcr and
		/// SendCachedInfo write without checking it and rely on the bool that Write returns.
		/// </summary>
		private bool 				_bConnected;
		/// <summary>
		/// Read once at construction; the same value goes into both the logon and the terminate
		/// message.
		/// </summary>
		private StatusInterfaceData.EProcess _eMyProcess;
		/// <summary>
		/// Keys whose latest state is OK. Each entry has a removal timer, and Expired drops the
		/// entry once it has been written.
		/// </summary>
		private Dictionary<CacheKey, CacheData>	_dbsOk;
		/// <summary>
		/// Keys currently in error. These entries get no timer. They leave when an OK or a clear
		/// request for the key arrives, or when a changed error replaces them, and they are
		/// replayed on every reconnect and every cache request.
		/// </summary>
		private Dictionary<CacheKey, CacheData>	_dbsError;
		/// <summary>
		/// Repeating messages inside their current RepeatWindow; Repeats counts the arrivals since
		/// the last successful write.
		/// </summary>
		private Dictionary<CacheKey, CacheData> _dbsRepeats;

		/// <summary>
		/// Milliseconds: 30000 gives a 30 second window in which repeats are only counted.
		/// </summary>
		private const int RepeatWindow = 30000;
		/// <summary>
		/// Milliseconds: 7200000 / 1000 = 7200 seconds, which is two hours, as the trace lines
		/// print.
		/// </summary>
		private const int RemoveOkWindow = 7200000;

		public FcrSender(LsrConnector connector)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				_connector = connector;
				_bConnected = false;
				_eMyProcess = FcrControl.Instance.GetProcess;

				// All three dictionaries use CacheKeyComparer, so a key built fresh from each
				// incoming message is matched against stored keys by that comparer.
				_dbsOk = new Dictionary<CacheKey, CacheData>(new CacheKeyComparer());
				_dbsError = new Dictionary<CacheKey, CacheData>(new CacheKeyComparer());
				_dbsRepeats = new Dictionary<CacheKey, CacheData>(new CacheKeyComparer());
			}
		}

		public void Stop()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				// The terminate notice is written only while connected, but the connector is
				// cancelled either way.
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eProcessMessage;
					encoder.ProcessGeneral.Present = true;
					encoder.ProcessGeneral.eAction = StatusMessageCoder.CProcessGeneralV1.EAction.eProcessTerminate;
					encoder.ProcessGeneral.eProcess = _eMyProcess;
					encoder.ProcessGeneral.Hostname = System.Environment.MachineName;
					encoder.ProcessGeneral.Instance = cynotor.ng.ApplicationInstanceNumber;
					encoder.ProcessGeneral.Site = StatusMessageCoder.ESite.eUnknownSite;
					encoder.ProcessTerminate.Present = true;
					encoder.ProcessTerminate.Timeout = 10000;
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "{0}: Send we are terminating", cynotor.ng.logtrace.ClassDotFunction);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "{0}: Failed send we are terminating", cynotor.ng.logtrace.ClassDotFunction);
					}
				}
				else
				{
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "{0}: Not connected", cynotor.ng.logtrace.ClassDotFunction);
				}

				// We can always cancel
				_connector.Cancel();
				// _connector is null from here on, so Stop has to be the last call on this
				// instance.
				_connector = null;
			}
		}

		public void Send(StatusMessage mes)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				// Only the four listed ErrorType values are handled; any other value falls through
				// the switch and the message is dropped without a trace.
				switch (mes.ErrorType)
				{
					case StatusInterfaceData.EErrorType.eInfo:
						{
							HandleInfo(mes);
							break;
						}
					case StatusInterfaceData.EErrorType.eError:
						{
							HandleError(mes);
							break;
						}
					case StatusInterfaceData.EErrorType.eOk:
						{
							HandleOk(mes);
							break;
						}
					case StatusInterfaceData.EErrorType.eRepeating:
						{
							HandleRepeating(mes);
							break;
						}
				}
			}
		}

		/// <summary>
		/// Builds a maintenance apply message for one subject given by Machine, Site, Process and
		/// Instance. Nothing is cached, so a call made while disconnected is only logged and is
		/// lost.
		/// </summary>
		public void SetMaintenance(string User, string Description, string StartTime, string EndTime, 
								   string Machine, int Site, int Process, int Instance, Boolean MaintenanceOff = false)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eMaintenanceMessage;

					encoder.MaintenanceMessage.Present = true;
					encoder.MaintenanceMessage.tGeneralV1.Present = true;
					encoder.MaintenanceMessage.tGeneralV1.eAction = StatusMessageCoder.TMaintenanceGeneralV1.Action.eMaintenanceApply;
					// Apply always sends ID -1, whereas SendMaintenanceChange sends an ID supplied
					// by the caller.
					encoder.MaintenanceMessage.tGeneralV1.ID = -1;
					encoder.MaintenanceMessage.tSubjectV1.Present = true;
					encoder.MaintenanceMessage.tSubjectV1.Hostname = Machine;
					encoder.MaintenanceMessage.tSubjectV1.Instance = Instance;
					encoder.MaintenanceMessage.tSubjectV1.Site = Site;
					encoder.MaintenanceMessage.tSubjectV1.Process = Process;
					encoder.MaintenanceMessage.tInfoV1.Present = true;
					encoder.MaintenanceMessage.tInfoV1.StartTime = StartTime;
					encoder.MaintenanceMessage.tInfoV1.EndTime = EndTime;
					encoder.MaintenanceMessage.tInfoV1.User = User;
					encoder.MaintenanceMessage.tInfoV1.Description = Description;
					encoder.MaintenanceMessage.tInfoV1.FromMachine = cynotor.ng.HostName;
					// MaintenanceOff defaults to false, so a call that leaves it out switches
					// maintenance on.
					encoder.MaintenanceMessage.tInfoV1.eMode = MaintenanceOff ? 
							StatusMessageCoder.TMaintenanceInfoV1.EMode.eMaintenanceOff : StatusMessageCoder.TMaintenanceInfoV1.EMode.eMaintenanceOn;

					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent Maintenance for {0}, starttime {1}, endtime {2}",User,StartTime,EndTime);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending Maintenance for {0}, starttime {1}, endtime {2}",User,StartTime,EndTime);
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Failed sending info messages because no LSR present, Maintenance for {0}, starttime {1}, endtime {2}",User,StartTime,EndTime);
				}
			}
			
		}
		/// <summary>
		/// Changes a maintenance entry chosen by ID. No subject section is set, StartTime and User
		/// go out empty, and ExtraInfo travels in the extended section.
		/// </summary>
		public void SendMaintenanceChange(int ID, string Description, string EndTime, string ExtraInfo)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eMaintenanceMessage;

					encoder.MaintenanceMessage.Present = true;
					encoder.MaintenanceMessage.tGeneralV1.Present = true;
					encoder.MaintenanceMessage.tGeneralV1.eAction = StatusMessageCoder.TMaintenanceGeneralV1.Action.eMaintenanceChange;
					encoder.MaintenanceMessage.tGeneralV1.ID = ID;
					encoder.MaintenanceMessage.tInfoV1.Present = true;
					encoder.MaintenanceMessage.tInfoV1.StartTime = "";
					encoder.MaintenanceMessage.tInfoV1.EndTime = EndTime;
					encoder.MaintenanceMessage.tInfoV1.User = "";
					encoder.MaintenanceMessage.tInfoV1.Description = Description;
					encoder.MaintenanceMessage.tInfoV1.FromMachine = cynotor.ng.HostName;
					encoder.MaintenanceMessage.tExtendedV1.Present = true;
					encoder.MaintenanceMessage.tExtendedV1.ExtraInfo = ExtraInfo;

					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent Maintenance change for id {0}, endtime {1}",ID, EndTime);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending Maintenanc changee for id {0}, endtime {1}", ID, EndTime);
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Failed sending info messages because no LSR present, Maintenance change for id {0}, eendtime {1}",ID, EndTime);
				}
			}

		}
		public void SendCorrelation(List<int> Ccrs, int NewPriority,
									string HelpdeskId, string AffectedSystem, string Description, 
									string User, string Remark, string Reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eCorrelateMessage;

					encoder.CorrelateMessage.Present = true;
					encoder.CorrelateMessage.tGeneralV1.Present = true;
					// The action is fixed to correlate-to-new-CCR for every call.
					encoder.CorrelateMessage.tGeneralV1.eAction = FcrControl.CorrelateAction.eCorrelateToNewCCR;
					// The CCR list section is marked present only for a non-empty list; with zero
					// entries the message carries the info section alone.
					if (Ccrs.Count > 0)
					{
						encoder.CorrelateMessage.tCCRListV1.Present = true;
						foreach (int ccr in Ccrs)
						{
							encoder.CorrelateMessage.tCCRListV1.Add(ccr);
						}
					}
					encoder.CorrelateMessage.tCCRInfoV1.Present = true;
					encoder.CorrelateMessage.tCCRInfoV1.NewPriority = NewPriority;
					// Each text field passes through MyExtensions.Truncate with its own limit: 20,
					// 40, 100, 15, 500 and 400.
					encoder.CorrelateMessage.tCCRInfoV1.HelpdeskID = MyExtensions.Truncate(HelpdeskId,20);
					encoder.CorrelateMessage.tCCRInfoV1.AffectedSystem = MyExtensions.Truncate(AffectedSystem,40);
					encoder.CorrelateMessage.tCCRInfoV1.Description = MyExtensions.Truncate(Description,100);
					encoder.CorrelateMessage.tCCRInfoV1.User = MyExtensions.Truncate(User,15);
					encoder.CorrelateMessage.tCCRInfoV1.Remark = MyExtensions.Truncate(Remark,500);
					encoder.CorrelateMessage.tCCRInfoV1.Reason = MyExtensions.Truncate(Reason,400);

					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent Correlation for {0}, Description {1}", User, Description);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending Correlation for {0}, Description {1}", User, Description);
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Failed sending info messages because no LSR present, Correlation for {0}, Description {1}", User, Description);
				}
			}
		}
		public void SendDeleteFcrs(List<int> Fcrs, bool FromCcr = false)
		{
			// This method has no function-entry trace scope. An empty list is only traced and
			// nothing is written, even when connected.
			if (Fcrs.Count > 0)
			{
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eCorrelateMessage;

					encoder.CorrelateMessage.Present = true;
					encoder.CorrelateMessage.tFCRListV1.Present = true;
					foreach (int fcr in Fcrs)
					{
						encoder.CorrelateMessage.tFCRListV1.Add(fcr);
					}

					encoder.CorrelateMessage.tGeneralV1.Present = true;
					// FromCcr true picks the delete-from-CCR action; the default false picks the
					// plain delete action.
					encoder.CorrelateMessage.tGeneralV1.eAction = FromCcr?FcrControl.CorrelateAction.eCorrelateDelFCRfromCCR:FcrControl.CorrelateAction.eCorrelateDeleteFCR;

					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent Correlation DeleteFCR for {0} Fcrs",Fcrs.Count);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending Correlation DeleteFCR for {0} Fcrs", Fcrs.Count);
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Failed sending info messages because no LSR present, Correlation DeleteFCR for {0} Fcrs", Fcrs.Count);
				}
			}
			else
			{
				cynotor.ng.logtrace.FwTrace(Activity.Fcr,"Not sending Correlation DeleteFcr Fcr list empty");
			}
		}
		public void SendSrAction(FcrControl.SRAction eAction)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eSrAction;

					encoder.SrActionGeneral.Present = true;
					encoder.SrActionGeneral.eAction = eAction;

					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent SendSrAction {0}",eAction.ToString());
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending SendSrAction {0}",eAction.ToString());
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Failed sending info messages because no LSR/SR present,  SendSrAction {0}", eAction.ToString());
				}

			}
		}

		/// <summary>
		/// Handles one message from the other side: a clear request for an error, or a request to
		/// resend the cache. A decode failure, a missing type or any other type is only traced.
		/// </summary>
		public void RxdData(byte[] buf, int offset, int iLen)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				StatusMessageCoder decoder = new StatusMessageCoder();
				if (decoder.Decode(buf, offset, iLen))
				{
					if ((decoder.MessageType.Present) && (decoder.MessageType.eMessageType == StatusMessageCoder.EMessageType.eClearMessage))
					{
						// Only clear requests that carry an error-typed status are acted on; any
						// other clear request is ignored without a trace.
						if ((decoder.StatusMes.Present) && (decoder.StatusMes.Message.ErrorType == StatusInterfaceData.EErrorType.eError))
						{
							CacheKey key = new CacheKey(decoder.StatusMes);
							CacheData data;
							if (_dbsError.TryGetValue(key, out data))
							{
								_dbsError.Remove(key);
								cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Error cleared {{{0}}}", data.Status.Message);

								// Set message to OK
								data.Status.Message.ErrorType = StatusInterfaceData.EErrorType.eOk;
								_dbsOk.Add(key, data);

								// Send it to LSR
								data.MarkSend();
								// The decoder object is reused as the encoder: its type and status
								// are replaced before Encode.
								decoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
								decoder.StatusMes = data.Status;
								decoder.ApplicationName.Present = true;
								decoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
								decoder.Encode();
								if (_connector.Write(decoder.EncodedBuffer, decoder.EncodedBufferSize))
								{
									// SendOk true lets the removal timer drop the entry when it
									// expires; after a failed write the timer starts again
									// instead.
									data.SendOk = true;
									cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent message with length {{{0}}} {{{1}}}", decoder.EncodedBufferSize, data.Status.Message);
								}
								else
								{
									cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending message with length {{{0}}} {{{1}}}", decoder.EncodedBufferSize, data.Status.Message);
								}

								// Start a timer of 2 hours to delete this cache entry
								cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Start Timer for {0} seconds OK fcr message {1}", RemoveOkWindow/1000, data.ToString());
								object timerReference;
								// This is the same two-hour removal timer HandleOk uses, so a
								// cleared error ends like any other OK.
								cynotor.ng.timersv2.Start((uint)RemoveOkWindow, this, data, out timerReference);
								data.TimerReference = timerReference;
							}
							else
							{
								cynotor.ng.logtrace.FwTrace(Activity.Fcr, "No error data found for {{{0}}}", decoder.StatusMes.Message);
							}
						}
					}
					else if ((decoder.MessageType.Present) && (decoder.MessageType.eMessageType == StatusMessageCoder.EMessageType.eSendCache))
					{
						// Cache request: every error entry and every repeat entry goes back as a
						// cache response, and OK entries are not included. A failed write is
						// logged and the loop carries on.
						foreach (CacheData csData in _dbsError.Values)
						{
							StatusMessageCoder encoder = new StatusMessageCoder();
							encoder.MessageType.Present = true;
							encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eSendCacheResponse;
							encoder.StatusMes = csData.Status;
							encoder.ApplicationName.Present = true;
							encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
							encoder.Encode();
							if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
							{
								cynotor.ng.logtrace.FwTrace(Activity.Fcr,"Successfully sent message with length {{{0}}} {{{1}}}", encoder.EncodedBufferSize, csData);
							}
							else
							{
								cynotor.ng.logtrace.Log("{0} - Failed sending FCR message with length {{{1}}} {{{2}}}", cynotor.ng.logtrace.ClassDotFunction, encoder.EncodedBufferSize, csData);
							}
						}
						foreach (CacheData csData in _dbsRepeats.Values)
						{
							StatusMessageCoder encoder = new StatusMessageCoder();
							encoder.MessageType.Present = true;
							encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eSendCacheResponse;
							encoder.StatusMes = csData.Status;
							encoder.ApplicationName.Present = true;
							encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
							encoder.Encode();
							if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
							{
								cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent message with length {{{0}}} {{{1}}}", encoder.EncodedBufferSize, csData);
							}
							else
							{
								cynotor.ng.logtrace.Log("{0} - Failed sending FCR message with length {{{1}}} {{{2}}}", cynotor.ng.logtrace.ClassDotFunction, encoder.EncodedBufferSize, csData);
							}
						}
					}
					else if (!decoder.MessageType.Present)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Message type not present");
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Unsuported message type {{{0}}}", decoder.MessageType.eMessageType);
					}
				}
				else
				{
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Decode failure");
				}
			}
		}

		public void SetConnectStatus(bool bConnected)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				// A false value only clears the flag. On true the logon is written first and the
				// cached errors and OKs follow, so the receiver sees the logon before any replayed
				// status.
				_bConnected = bConnected;
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eLogonMessage;
					encoder.LogonMessage.Present = true;
					encoder.LogonMessage.eSite = StatusMessageCoder.ESite.eUnknownSite;
					encoder.LogonMessage.eProcess = _eMyProcess;
					encoder.LogonMessage.ComputerName = System.Environment.MachineName;
					encoder.LogonMessage.eCountry = StatusMessageCoder.ECountry.eUnknownCountry;
					encoder.LogonMessage.Instance = cynotor.ng.ApplicationInstanceNumber;
					// The logon announces interface version 1.1 and message version 2.0.
					encoder.LogonMessage.ItfMajorVersion = 1;
					encoder.LogonMessage.ItfMinorVersion = 1;
					encoder.LogonMessage.MessageMajorVersion = 2;
					encoder.LogonMessage.MessageMinorVersion = 0;
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "FCR Logon message is send");
					}
					else
					{
						cynotor.ng.logtrace.Log("FCR Logon message failed to send");
					}

					// Send previous cached info
					SendCachedInfo();
				}
			}
		}
		/// <summary>
		/// Info messages are not cached. While disconnected they are logged and lost, and the same
		/// info arriving again is written again each time.
		/// </summary>
		private void HandleInfo(StatusMessage mes)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				if (_bConnected)
				{
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
					encoder.StatusMes.Present = true;
					encoder.StatusMes.Message = mes;
					encoder.StatusMes.eProcess = mes.Process;
					encoder.StatusMes.eConcerningProcess = mes.ConcerningProcess;
					encoder.StatusMes.ConcerningInstance = mes.ConcerningInstance;
					encoder.StatusMes.ComputerName = System.Environment.MachineName;
					encoder.StatusMes.ConcerningComputerName = mes.ConcerningHostname;
					encoder.StatusMes.Instance = cynotor.ng.ApplicationInstanceNumber;
					encoder.StatusMes.Repeats = 0;
					// SendTime is whole seconds since sTime in UTC. A TotalSeconds of 100.6
					// becomes 101, because Convert.ToUInt64 rounds to the nearest value rather
					// than cutting off.
					DateTime sTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
					TimeSpan utcTime = System.DateTime.Now.ToUniversalTime() - sTime;
					encoder.StatusMes.SendTime = System.Convert.ToUInt64(Math.Abs(utcTime.TotalSeconds));
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent Info message {0}",mes);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Failed sending info message {0}", mes);
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Failed sending info messages because no LSR present, message {0}",mes);
				}
			}
		}
		private void HandleError(StatusMessage mes)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				// Keeps at most one entry per key across the OK and error dictionaries: an OK
				// entry is removed and its removal timer cancelled before the error is stored.
				CacheKey key = new CacheKey(mes);

				CacheData data;
				if (_dbsOk.TryGetValue(key, out data))
				{
					// If we were marked as OK, remove from list
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Removed OK fcr from dbs on ERROR {0}",mes.ToString());
					// Cancel timer
					if (data.TimerReference != null)
					{
						// Without the cancel, the timer would still call Expired later with this
						// old CacheData.
						cynotor.ng.timersv2.Cancel(data.TimerReference);
						data.TimerReference = null;
					}
					_dbsOk.Remove(key);
				}
				if (_dbsError.TryGetValue(key, out data))
				{
					// Oh, we are already marked as an error, so maybe we already send it
					// Only resend if ANY field is changed
					if (CompareNonKey(data.Status.Message.Fields, mes.Fields))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Already marked as ERROR and nothing changed {0}", mes.ToString());
						return;
					}
					// Remove entry
					_dbsError.Remove(key);
					// The new message replaces the cached one instead of updating it, so the entry
					// always holds the latest fields.
					data = new CacheData(mes);
				}
				else
				{
					data = new CacheData(mes);
				}
				_dbsError.Add(key, data);

				cynotor.ng.logtrace.Log("{0}: {1}", cynotor.ng.logtrace.ClassDotFunction, mes.ToString());
				// When disconnected, the entry stays in _dbsError and goes out later through
				// SendCachedInfo on the next connect.
				if (_bConnected)
				{
					data.MarkSend();
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
					encoder.StatusMes = data.Status;
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent ERROR statusmessage : {0}", data.ToString());
					}
					else
					{
						cynotor.ng.logtrace.Log("{0} - Failed sending ERROR FCR message {1}", cynotor.ng.logtrace.ClassDotFunction, data.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Returns true when both arrays have the same length and the same non-key values. Each
		/// side is sorted by Name, key fields are skipped, and the Int, Enum and String values are
		/// joined with a backslash before the two strings are compared. Example: Code=5,
		/// Text="disk" and one key field give "5\disk"; if Text changes to "cpu" the other side
		/// gives "5\cpu" and the result is false.
		/// </summary>
		private bool CompareNonKey(StatusMessage.Field[] check1, StatusMessage.Field[] check2)
		{

			// Arrays of different lengths, key fields included, count as changed without building
			// the strings.
			if (check1.Length != check2.Length)
				return false;

			string str1 = string.Empty;
			string str2 = string.Empty;

			foreach (StatusMessage.Field supply in check1.OrderBy(x => x.Name))
			{
				if (supply.Key)
					continue;

				// The separator is added before the type test, so a field of any other type still
				// adds an empty segment and the positions stay aligned.
				if (str1.Length > 0)
					str1 += "\\";

				Type t = supply.GetType();
				if (t == typeof(StatusMessage.IntField))
				{
					StatusMessage.IntField check = (StatusMessage.IntField)supply;
					str1 += check.IntValue.ToString();
				}
				else if (t == typeof(StatusMessage.EnumField))
				{
					StatusMessage.EnumField check = (StatusMessage.EnumField)supply;
					str1 += check.EnumValue.ToString();
				}
				else if (t == typeof(StatusMessage.StringField))
				{
					StatusMessage.StringField check = (StatusMessage.StringField)supply;
					str1 += check.StringValue;
				}
			}

			foreach (StatusMessage.Field supply in check2.OrderBy(x => x.Name))
			{
				if (supply.Key)
					continue;

				if (str2.Length > 0)
					str2 += "\\";

				Type t = supply.GetType();
				if (t == typeof(StatusMessage.IntField))
				{
					StatusMessage.IntField check = (StatusMessage.IntField)supply;
					str2 += check.IntValue.ToString();
				}
				else if (t == typeof(StatusMessage.EnumField))
				{
					StatusMessage.EnumField check = (StatusMessage.EnumField)supply;
					str2 += check.EnumValue.ToString();
				}
				else if (t == typeof(StatusMessage.StringField))
				{
					StatusMessage.StringField check = (StatusMessage.StringField)supply;
					str2 += check.StringValue;
				}
			}

			return str1 == str2;
		}

		/// <summary>
		/// An OK that is already cached is not written again; only its removal timer restarts, so
		/// an OK reported over and over keeps the entry alive.
		/// </summary>
		private void HandleOk(StatusMessage mes)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				CacheKey key = new CacheKey(mes);

				CacheData data;
				if (_dbsOk.TryGetValue(key, out data))
				{
					// Oh, we are already marked as OK, so maybe we already send it
					// Just start the timer again !!
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Already marked as OK message not sending (just restart timer) {0}",  mes.ToString());
					if (data.TimerReference != null)
					{
						cynotor.ng.timersv2.Restart(data.TimerReference);
					}
					return;
				}
				else if (_dbsError.TryGetValue(key, out data))
				{
					// Remove entry
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Removed ERROR fcr from dbs on OK {0}",mes.ToString());
					_dbsError.Remove(key);
					// The stored error message is turned into the OK, so the fields written are
					// those of the cached error rather than those of mes.
					data.Status.Message.ErrorType = StatusInterfaceData.EErrorType.eOk;
					// With SendOk false, the removal timer restarts instead of dropping the entry
					// until a write succeeds.
					data.SendOk = false;
				}
				else
				{
					data = new CacheData(mes);
				}
				_dbsOk.Add(key, data);

				cynotor.ng.logtrace.Log("{0}: {1}", cynotor.ng.logtrace.ClassDotFunction, mes.ToString());

				if (_bConnected)
				{
					data.MarkSend();
					StatusMessageCoder encoder = new StatusMessageCoder();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
					encoder.StatusMes = data.Status;
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent OK statusmessage : {0}", data.ToString());
						data.SendOk = true;
					}
					else
					{
						cynotor.ng.logtrace.Log("{0} - Failed sending OK FCR message {1}", cynotor.ng.logtrace.ClassDotFunction, data.ToString());
					}
				}

				// Start a timer of 2 hours to delete this cache entry
				cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Start Timer for {0} seconds OK fcr message {1}", RemoveOkWindow/1000, data.ToString());
				object timerReference;
				// The removal timer starts whether or not a write happened. At expiry, Expired
				// removes the entry only if SendOk is true and otherwise starts another
				// RemoveOkWindow.
				cynotor.ng.timersv2.Start((uint)RemoveOkWindow, this, data, out timerReference);
				data.TimerReference = timerReference;
			}
		}
		/// <summary>
		/// The first arrival of a key opens a RepeatWindow and is written at once. Later arrivals
		/// inside the window only raise Repeats, and Expired writes the count when the window ends.
		/// </summary>
		private void HandleRepeating(StatusMessage mes)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				CacheKey key = new CacheKey(mes);

				CacheData data;
				if (_dbsRepeats.TryGetValue(key, out data))
				{
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Repeated REPEATING, increment count (not send) message {0}",mes);
					data.IncrementRepeat();
					return;
				}
				else
				{
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "First time REPEATING statusmessage {0}",mes);
					data = new CacheData(mes);
					_dbsRepeats.Add(key, data);

					// Start a timer of RepeatWindow to check for repeatings
					object timerReference;
					cynotor.ng.timersv2.Start((uint)RepeatWindow, this, data, out timerReference);
					data.TimerReference = timerReference;

					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Start Timer for {0} seconds REPEATING fcr message {1}", RepeatWindow/1000, data.ToString());

					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Try send REPEATING statusmessage Repeats {0} message {1}", data.Repeats, mes);

					data.MarkSend();
					// SendRepeatingFcr does not test _bConnected. A failed Write leaves SendOk
					// false, and the timer path then tries again.
					SendRepeatingFcr(data);
				}
			}
		}

		/// <summary>
		/// One encoder is reused and cleared before each message. Errors go out before OKs, and
		/// repeats are not replayed. SendOk is set on each entry that is written, which lets
		/// pending OK timers remove those entries.
		/// </summary>
		private void SendCachedInfo()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				StatusMessageCoder encoder = new StatusMessageCoder();
				// Send Errors
				foreach (CacheData data in _dbsError.Values)
				{
					encoder.Clear();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
					encoder.StatusMes = data.Status;
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						data.SendOk = true;
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent ERROR statusmessage : {0}", data.ToString());
					}
					else
					{
						cynotor.ng.logtrace.Log("{0} - Failed sent ERROR statusmessage : {1}", cynotor.ng.logtrace.ClassDotFunction, data.ToString());
					}
				}
				// Send OK
				foreach (CacheData data in _dbsOk.Values)
				{
					encoder.Clear();
					encoder.MessageType.Present = true;
					encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
					encoder.StatusMes = data.Status;
					encoder.ApplicationName.Present = true;
					encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
					encoder.Encode();
					if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
					{
						data.SendOk = true;
						cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent OK statusmessage : {0}", data.ToString());
					}
					else
					{
						cynotor.ng.logtrace.Log("{0} - Failed sent OK statusmessage : {1}", cynotor.ng.logtrace.ClassDotFunction, data.ToString());
					}
				}
			}
		}
		/// <summary>
		/// On success, Repeats is cleared only after the trace, so the trace shows the count that
		/// was sent. On failure the count is kept, and SendOk false makes Expired start another
		/// window.
		/// </summary>
		private void SendRepeatingFcr(CacheData data)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				StatusMessageCoder encoder = new StatusMessageCoder();
				encoder.MessageType.Present = true;
				encoder.MessageType.eMessageType = StatusMessageCoder.EMessageType.eStatusMessage;
				encoder.StatusMes = data.Status;
				encoder.ApplicationName.Present = true;
				encoder.ApplicationName.ApplicationName = cynotor.ng.ApplicationName;
				encoder.Encode();
				cynotor.ng.logtrace.Log("{0}: {1}", cynotor.ng.logtrace.ClassDotFunction, data.ToString());
				if (_connector.Write(encoder.EncodedBuffer, encoder.EncodedBufferSize))
				{
					data.SendOk = true;
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully sent REPEATING statusmessage with repeatcount {0} message {1}", data.Repeats, data.ToString());
					data.ClearRepeat();
				}
				else
				{
					data.SendOk = false;
					cynotor.ng.logtrace.Log("{0} - Failed sending REPEATING statusmessage with repeatcount {1} message {2}", cynotor.ng.logtrace.ClassDotFunction, data.Repeats, data.ToString());
				}
			}
		}
		/// <summary>
		/// ClientReference is the CacheData handed to timersv2.Start, so the key is rebuilt from
		/// its status. Example: a repeating key is written at once and then arrives three more
		/// times, giving Repeats 3. At expiry that count is written, ClearRepeat runs, SendOk
		/// becomes true and the entry leaves _dbsRepeats, so the next arrival opens a new window.
		/// </summary>
		void ITimers.Expired(object SystemReference, object ClientReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
			{
				DateTime sTime = System.DateTime.Now;
				CacheData data = ClientReference as CacheData;
				CacheKey key = new CacheKey(data.Status);
				// The reference is cleared first because this timer has fired; if the entry is
				// kept, a new reference is stored below.
				data.TimerReference = null;
				// if we have a repeating message we need to send it.
				if ((data.ErrorType == StatusInterfaceData.EErrorType.eRepeating) &&
					(data.Repeats > 0))
				{
					cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Repeat count at timer end {0} message {1}", data.Repeats, data.ToString());
					// SendOk is forced to false so that the outcome of this write alone decides
					// between removal and another window.
					data.SendOk = false;
					SendRepeatingFcr(data);
				}

				if (data.SendOk)
				{
					switch (data.ErrorType)
					{
						case StatusInterfaceData.EErrorType.eOk:
							{
								// Remove returns false when the key is no longer in _dbsOk, for
								// example after HandleError took it out.
								if (_dbsOk.Remove(key))
								{
									cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Removed OK fcr from dbs on Timer message {0}", data.ToString());
								}
								else
								{
									cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Not removed OK fcr from dbs, problay a Error before the timer expired message {0}",data.ToString());
								}
								break;
							}
						case StatusInterfaceData.EErrorType.eRepeating:
							{
								if (_dbsRepeats.Remove(key))
								{
									cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Removed REPEATING fcr from dbs on Timer message {0}",data.ToString());
								}
								else
								{
									cynotor.ng.logtrace.Log("{0} - Not removed REPEATING fcr from dbs this can't happen ?? {1}",cynotor.ng.logtrace.ClassDotFunction,  data.ToString());
								}
								break;
							}
						default:
							{
								// Any other ErrorType with SendOk true is reported by mail through
								// guard, and the entry is left as it is.
								cynotor.ng.guard.SendMailToProgrammer("Timer Expired but ErrorType {0} not supported message {1}",data.ErrorType, data.ToString());
								break;
							}
					}
				}
				else
				{
					// Not yet written: the entry stays and a fresh timer for its window starts.
					// Any other ErrorType gets no new timer.
					switch (data.ErrorType)
					{
						case StatusInterfaceData.EErrorType.eOk:
							{
								cynotor.ng.logtrace.FwTrace(Activity.Fcr, "(Re)Start Timer for {0} seconds OK fcr message {1}", RemoveOkWindow/1000, data.ToString());
								object timerReference;
								cynotor.ng.timersv2.Start((uint)RemoveOkWindow, this, data, out timerReference);
								data.TimerReference = timerReference;

								break;
							}
						case StatusInterfaceData.EErrorType.eRepeating:
							{
								cynotor.ng.logtrace.FwTrace(Activity.Fcr, "(Re)Start Timer for {0} seconds REPEATING fcr message {1}", RepeatWindow/1000, data.ToString());
								object timerReference;
								cynotor.ng.timersv2.Start((uint)RepeatWindow, this, data, out timerReference);
								data.TimerReference = timerReference;
								break;
							}
						default:
							{
								break;
							}
					}
				}

				// Measures the whole callback from sTime, which is taken on entry.
				cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Processing took {0} mSec. REPEATING fcr message {1}", (DateTime.Now - sTime).TotalMilliseconds, data.ToString());
			}
		}
	}
}
