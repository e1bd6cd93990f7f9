/*
 * Keeps one process-wide object that forwards status messages, maintenance, correlation, delete
 * and server-action requests to an LSR connection. Init or ReInit builds an LsrConnector that
 * calls back into this object through ILsrConnector, wraps it in an FcrSender, and only then
 * starts the connector. The connector's connect, disconnect and received-data callbacks are passed
 * straight on to the current sender. Each public sending method takes the shared
 * cynotor.ng.synchronization lock before using the sender, so calls from several threads run one
 * after another. Exit stops the sender and drops both objects; apart from Send, the sending
 * methods use _sender without a null check and so need Init to have run.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Fcr.Private;

namespace Cynotor.Ng.Fcr
{
	/// <summary>
	/// Interface to add messages to the LSR/FCR DB
	/// </summary>
	public class FcrControl : ILsrConnector
	{
		/// <summary>
		/// Byte-backed, so values start at 0 and follow declaration order; the chosen value is
		/// handed unchanged to FcrSender.SendSrAction.
		/// </summary>
		public enum SRAction : byte
		{
			eForceReadGisInfo = 0,
			eForceReadUserInfo,
			eForceReadCdrConfig,
			eForceReadFrdConfig,
			eForceReadCorrelatorconfig,
			eForceReadVersionServer,
			eForceCheckBouncingPorts,
			eResetDnsCache,
		};

		/// <summary>
		/// Values are fixed explicitly, so reordering the members does not change their numbers.
		/// </summary>
		public enum CorrelateAction : byte
		{
			eCorrelateDeleteFCR = 0,
			eCorrelateToNewCCR = 1,
			eCorrelateDelFCRfromCCR = 2,
			
		};

		internal static FcrControl Instance
		{
			get
			{
				return FcrControl._instance;
			}
		}

		/// <summary>
		/// Created eagerly when the type is first used, but the connector and sender exist only
		/// after Init.
		/// </summary>
		private static FcrControl _instance = new FcrControl();
		private LsrConnector _connector;
		private FcrSender _sender;
		/// <summary>
		/// Resolved from the application name in Init; StatusMessage.Process falls back to this
		/// value until a message sets its own process.
		/// </summary>
		private StatusInterfaceData.EProcess _eProcess;
		private bool _Inited;

		internal FcrControl()
		{
		}

		/// <summary>
		/// The sender is created before Start so that the Connected, Disconnected and RxdData
		/// callbacks, which all go to _sender, already have a target once the connector runs.
		/// </summary>
		internal void Init()
		{
			_eProcess = StatusInterfaceData.GetProcessEnumerator(cynotor.ng.ApplicationName );
			_connector = new LsrConnector(this);
			_sender = new FcrSender(_connector);
			_connector.Start();
			_Inited = true;
		}

        /// <summary>
        /// Stops and discards the current sender and connector, resolves the given host name, and
        /// then rebuilds both in the same order as Init. If the lookup throws, the method exits
        /// with both fields left null.
        /// </summary>
        public void ReInit(string RemoteLSRAddress)
        {
            _sender.Stop();
            _connector.Cancel();

            _sender = null;
            _connector = null;

            IPAddress[] lsrAddresses = System.Net.Dns.GetHostAddresses(RemoteLSRAddress);
            // When the name resolves to several addresses, only the first is used; when it
            // resolves to none, the previously stored address stays in place.
            if (lsrAddresses.Length > 0)
            {
                cynotor.InitParameters.RemoteLSRAddress = lsrAddresses[0];
            }

            _connector = new LsrConnector(this);
            _sender = new FcrSender(_connector);
            _connector.Start();
            _Inited = true;
        }

		/// <summary>
		/// Does nothing unless Init or ReInit has run. The sender is stopped inside the shared
		/// lock, so it cannot stop partway through a Send; because _sender is then null, later Send
		/// calls skip the sending step.
		/// </summary>
		internal void Exit()
		{
			if (_Inited == true)
			{
				lock (cynotor.ng.synchronization)
				{
					_sender.Stop();
				}
				_sender = null;
				_connector = null;
				_Inited = false;
			}
		}

		public StatusInterfaceData.EProcess GetProcess
		{
			get
			{
				return _eProcess;
			}
		}

        /// <summary>
        /// Send a message to the FCRDB
        /// </summary>
        /// <param name="messageIn">The message to be send</param>
		public void Send(StatusMessage messageIn)
		{
			lock (cynotor.ng.synchronization)
			{
                // We clone the message of we can update/change it internally.
				StatusMessage message = messageIn.Clone();

                // Messages that pass the filter are handed to the sender only when the framework
                // is configured to connect to the LSR and a sender exists. Messages whose type is
                // not eInfo are traced in both the passed and the filtered case.
                if (FcrFilter.Instance.SendOk(message) == true)
                {
                    if ((CCynotor.Instance._InitCynotorFrameworkParams.ConnectToLSR == true) && (_sender != null))
                    {
                        _sender.Send(message);
                    }

                    if (message.ErrorType != StatusInterfaceData.EErrorType.eInfo)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.Fcr))
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Fcr, message.ToString());
                        }
                    }
                }
                else if (message.ErrorType != StatusInterfaceData.EErrorType.eInfo)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.Fcr))
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Fcr, "<FILTERED on fcrfilters in NGConfig so not send message : {0}>", message.ToString());
                    }
                }
			}
		}
		
		public void SendMaintenance(string User, string Description, string StartTime, string EndTime, string Machine, int Site, int Process, int Instance)
		{
			lock (cynotor.ng.synchronization)
			{
				// Each text argument passes through Truncate with its own length limit before the
				// sender sees it; the numeric arguments and the trailing false are passed on
				// unchanged.
				_sender.SetMaintenance(User.Truncate(15),
										 Description.Truncate(500),
										 StartTime.Truncate(19),
										 EndTime.Truncate(19),
										 Machine.Truncate(40),
										 Site,
										 Process,
										 Instance,
										 false);
			}
		}

		public void SendMaintenanceChange(int ID, string Description, string EndTime, string ExtraInfo)
		{
			lock (cynotor.ng.synchronization)
			{
				_sender.SendMaintenanceChange(ID,
										Description.Truncate(500),
										EndTime.Truncate(19),
										ExtraInfo.Truncate(500));
			}
		}

		public void SendCorrelation(List<int> Ccrs, int NewPriority, string HelpdeskId, string AffectedSystem, 
									string Description, string User, string Remark, string Reason)
		{
			lock (cynotor.ng.synchronization)
			{
				_sender.SendCorrelation(Ccrs,
									NewPriority,
									HelpdeskId.Truncate(20),
									AffectedSystem.Truncate(40),
									Description.Truncate(100),
									User.Truncate(15),
									Remark.Truncate(500),
									Reason.Truncate(400));
			}
		}

		public void SendDeleteFcrs(List<int> Fcrs)
		{
			lock (cynotor.ng.synchronization)
			{
				// Same sender call as SendDeleteFcrFromCcr; the two differ only in the boolean
				// flag, false here and true there.
				_sender.SendDeleteFcrs(Fcrs, false);
			}
		}

		public void SendDeleteFcrFromCcr(List<int> Fcrs)
		{
			lock (cynotor.ng.synchronization)
			{
				_sender.SendDeleteFcrs(Fcrs, true);
			}
		}

		public void SendDeleteFcr(int Fcr)
		{
			lock (cynotor.ng.synchronization)
			{
				// A single id is wrapped in a one-element list so that it goes through the same
				// list-based sender call.
				List<int> aFcrs = new List<int>();
				aFcrs.Add(Fcr);

				_sender.SendDeleteFcrs(aFcrs, false);
			}
		}
		
		public void SendSrAction(SRAction eAction)
		{
			lock (cynotor.ng.synchronization)
			{
                _sender.SendSrAction(eAction);
			}
		}

        #region ILsrConnector Members

        /// <summary>
        /// The interface members are implemented explicitly, so they can be reached only through an
        /// ILsrConnector reference, such as the one the connector holds.
        /// </summary>
        void ILsrConnector.Connected()
        {
            _sender.SetConnectStatus(true);
        }

        void ILsrConnector.Disconnected()
        {
            _sender.SetConnectStatus(false);
        }

        void ILsrConnector.RxdData(byte[] buf, int offset, int iRxLen)
        {
            _sender.RxdData(buf, offset, iRxLen);
        }
        #endregion

    }
}
