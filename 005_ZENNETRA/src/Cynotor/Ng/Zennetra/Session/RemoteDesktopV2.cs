/*
 * Runs a one-shot state machine that opens a remote desktop connection to one host. If someone is
 * already connected, it asks the local user whether to remove that session first. The host is
 * pinged first. On success, a terminal-server status query starts together with a timeout timer.
 * If that query fails or times out, a remote PowerShell runspace is opened instead to look up the
 * connected client's IP and then its name. When a connected client is found, a dialog asks the
 * user, and on consent the session is kicked over PowerShell or logged off through a portal call
 * before the RDP client starts. Every asynchronous operation calls back through an interface
 * method, which forwards to the current State singleton; that singleton works on the shared fields
 * of this instance and assigns the next state. Outcomes are reported through _iRemoteDesktop.Error
 * and Finished with the id given to Start.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ZENNETRA;
using Cynotor.Ng.Connections;
using ZENNETRA.Portal.PControl;
using System.Windows.Forms;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Zennetra.Session
{
	/// <summary>
	/// Implements one callback interface per asynchronous operation it starts. Most callbacks
	/// forward to _State. The terminal-server status Failed callback and the timer's Expired act
	/// directly and leave the state unchanged.
	/// </summary>
	class RemoteDesktopV2 : Session, IPingV2, Connections.IRemoteDesktop, IInitPowerShell, IGetRDPUserIP, IGetRDPUserName, IKickRDPUser, IRDPConnectionWindow, ITimers, IGetTerminalServerStatus, ILogoffTerminalServerSession
	{
		/// <summary>
		/// Opaque value handed back unchanged in every _iRemoteDesktop.Error call, so the caller
		/// can tell which request failed.
		/// </summary>
		private object _ClientReference;
		private IRemoteDesktop _iRemoteDesktop;
		/// <summary>
		/// _HostAddress is the target of the ping, the status query, the PowerShell session and the
		/// portal logoff. _HostName only reaches the RDP start and the SuccessRemoteSession dialog.
		/// </summary>
		private string _HostName;
		private string _HostAddress;
		private string _Username;
		private string _Password;
		/// <summary>
		/// Passed through unchanged to the RDP start.
		/// </summary>
		private Screen _Screen;
		
		/// <summary>
		/// Handle filled by GetTerminalServerStatus.Start; non-null means a status query may still
		/// be pending. Several paths test it to cancel the query, and PingFailed tests it to ignore
		/// a ping failure.
		/// </summary>
		private object _SystemReferenceGetTerminalServerStatus;
		/// <summary>
		/// Handle for the pending ping. Both StatePing handlers clear it, and Cancel stops it if it
		/// is still set.
		/// </summary>
		private object _SystemReferencePing;


		/// <summary>
		/// Id received in Start and passed back to every Finished call.
		/// </summary>
		private int _sessionId;

		/// <summary>
		/// Starts at StateNull through the field initializer, which bypasses the state setter. This
		/// matters because Convert has no case for StateNull.
		/// </summary>
		private State _State = StateNull.Instance;

		/// <summary>
		/// Created together with the instance. Every path that reaches StateStartRemoteDesktop
		/// calls its Start with the stored host, credentials and screen.
		/// </summary>
		private Connections.RemoteDesktop _RemoteDesktop = new Connections.RemoteDesktop();
		/// <summary>
		/// Handles to pending PowerShell operations. Each is set to null when its callback arrives
		/// or when it is cancelled, so non-null means it is still running.
		/// </summary>
		private InitPowerShell _InitPowerShell;
		private GetRDPUserIP _GetRDPUserIP;
		private GetRDPUserName _GetRDPUserName;
		private KickRDPUser _KickRDPUser;

		/// <summary>
		/// When true, a successful PowerShell setup in StateStartRDPTest goes straight to kicking
		/// the session instead of querying who is connected.
		/// </summary>
		private bool _UserMustBeKicked;


		private object _SystemReferenceLogoffTerminalServerSession;

		/// <summary>
		/// Details of the already-connected client. They are filled either by SuccessRemoteSession
		/// or by the PowerShell IP and name queries. The session id only comes from the status
		/// query and is what the portal logoff targets.
		/// </summary>
		private string _RemoteConnectedClientName;
		private string _RemoteConnectedClientAddress;
		private string _RemoteConnectedClientUsername;
		private uint _RemoteConnectedClientSessionID;

		/// <summary>
		/// Remote runspace delivered by InitPowerShell. Each path that stops using PowerShell
		/// closes it and sets it to null, logging rather than rethrowing a failed Close.
		/// </summary>
		private System.Management.Automation.Runspaces.Runspace _remoteRunspace;

		/// <summary>
		/// Span given to timersv2.Start next to the status query. If the timer fires first, Expired
		/// falls back to PowerShell.
		/// </summary>
		public const int portalTimeout = 5000;
		public object systemReferenceTimer;

		/// <summary>
		/// Numeric mirror of the state singletons, one member per state except StateNull.
		/// </summary>
		public enum StateEnum
		{
			Ping = 0x00,
			StateStartRDPTest,
			PShellGetUserIP,
			PShellGetUserName,
			ShowDialog,
			KickUser,
			StartRemoteDesktop
		}

		/// <summary>
		/// Written only by the state setter through Convert, so it always matches _State after the
		/// first transition.
		/// </summary>
		private StateEnum CurrentState { get; set; }

		/// <summary>
		/// Every transition logs the old and new state. Assigning the instance that is already
		/// current throws, so a handler must move to a different state or not assign at all. For
		/// example, setting StateKickUser while in StateKickUser throws.
		/// </summary>
		private State state
		{
			get { return _State; }

			set
			{
				cynotor.ng.logtrace.TraceFunctionParameter(0, "Old state   ", _State);
				cynotor.ng.logtrace.TraceFunctionParameter(0, "New state   ", value);

				if (!ReferenceEquals(_State, value))
				{
					_State = value;
					CurrentState = Convert(value);
				}
				else
				{
					throw new Exception("Huh, a statechange without a change...");
				}
			}
		}

		/// <summary>
		/// Matches by reference against the seven singletons. Any other instance, including
		/// StateNull, throws, so StateNull can never be assigned through the setter.
		/// </summary>
		private static StateEnum Convert(State state)
		{
			if (ReferenceEquals(state, StatePing.Instance))
			{
				return StateEnum.Ping;
			}
			if (ReferenceEquals(state, StateStartRDPTest.Instance))
			{
				return StateEnum.StateStartRDPTest;
			}
			if (ReferenceEquals(state, StateKickUser.Instance))
			{
				return StateEnum.KickUser;
			}
			if (ReferenceEquals(state, StatePShellGetUserIP.Instance))
			{
				return StateEnum.PShellGetUserIP;
			}
			if (ReferenceEquals(state, StatePShellGetUserName.Instance))
			{
				return StateEnum.PShellGetUserName;
			}
			if (ReferenceEquals(state, StateShowDialog.Instance))
			{
				return StateEnum.ShowDialog;
			}
			if (ReferenceEquals(state, StateStartRemoteDesktop.Instance))
			{
				return StateEnum.StartRemoteDesktop;
			}

			throw new Exception(string.Format("No conversion from state {0} to StateEnum", state));
		}

		/// <summary>
		/// Only stores its arguments; no network or UI work happens until Start.
		/// </summary>
		public RemoteDesktopV2(object ClientReference, IRemoteDesktop iRemoteDesktop, string hostName, string hostAddress, string username, string password, Screen screen)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _ClientReference = ClientReference;
                _iRemoteDesktop = iRemoteDesktop;
                _HostName = hostName;
                _HostAddress = hostAddress;
                _Username = username;
                _Password = password;
                _Screen = screen;
            }
		}

		/// <summary>
		/// The id is stored before dispatching because every later terminal path reports with it.
		/// Only StateNull overrides OnStart, so a second Start after the state has moved on throws
		/// NotImplementedException.
		/// </summary>
		protected override void Start(int id)
		{
		    using (CLogTrace.FunctionEntry(0))
		    {
		        _sessionId = id;
		        state.OnStart(this);
		    }
		}

		/// <summary>
		/// Stops whichever ping, status query, timer and PowerShell queries are still pending, then
		/// sets finished and reports Finished without calling _iRemoteDesktop.Error. Handlers in
		/// StatePShellGetUserIP, StatePShellGetUserName and StateKickUser check finished and then
		/// only call Finished again.
		/// </summary>
		public override void Cancel()
		{
            using (CLogTrace.FunctionEntry(0))
            {
                if (_SystemReferencePing != null)
                {
                    PingV2.Cancel(ref _SystemReferencePing);
                }

                if (_SystemReferenceGetTerminalServerStatus != null)
                {
                    GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                }

                if (systemReferenceTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(ref systemReferenceTimer);
                }

                if (_InitPowerShell != null)
                {
                    _InitPowerShell.Cancel();
                    _InitPowerShell = null;
                }

                if (_GetRDPUserIP != null)
                {
                    _GetRDPUserIP.Cancel();
                    _GetRDPUserIP = null;
                }

                if (_GetRDPUserName != null)
                {
                    _GetRDPUserName.Cancel();
                    _GetRDPUserName = null;
                }

                finished = true;
                Finished(_sessionId);
            }
		}

		#region cynotor.ng.connections.IPingV2

		/// <summary>
		/// Only StatePing overrides the ping handlers, so a ping result arriving in any other state
		/// throws NotImplementedException.
		/// </summary>
		void IPingV2.IPing_Success(object systemReference, object clientReference, System.Net.NetworkInformation.PingCompletedEventArgs e)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.PingSuccess(this);
            }
		}


		void IPingV2.IPing_Error(object systemReference, object clientReference)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.PingFailed(this);
            }
		}

		#endregion

		#region cynotor.ng.connections.IInitPowerShell

		/// <summary>
		/// Handled by StateStartRDPTest and StateShowDialog; the error text is dropped.
		/// </summary>
		void IInitPowerShell.IInitPowerShell_Done(Runspace remoteRunspace)
		{
		    using (CLogTrace.FunctionEntry(0, this))
		    {
		        _State.InitPowerShellDone(this, remoteRunspace);
		    }
		}

		void IInitPowerShell.IInitPowerShell_Error(string error)
		{
		    using (CLogTrace.FunctionEntry(0, this))
		    {
		        _State.InitPowerShellError(this);
		    }
		}

		#endregion

		#region IGetTerminalServerStatus

		/// <summary>
		/// Bypasses the state object. It stops the timeout timer when the callback carries a
		/// reference, then opens a PowerShell session as the fallback. Because the state stays
		/// StateStartRDPTest, that state's InitPowerShellDone handles the result.
		/// </summary>
		void IGetTerminalServerStatus.Failed(object systemReference, object clientReference)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                if (systemReference != null)
                {
                    cynotor.ng.timersv2.Cancel(ref systemReferenceTimer);
                }

                _InitPowerShell = new InitPowerShell();
                _InitPowerShell.Start(_HostAddress, _Username, _Password, this);
            }
		}

		/// <summary>
		/// Stops the timeout timer before the state starts RDP, so the fallback to PowerShell is
		/// not triggered.
		/// </summary>
		void IGetTerminalServerStatus.SuccessNoRemoteSession(object systemReference, object clientReference)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                if (systemReference != null)
                {
                    cynotor.ng.timersv2.Cancel(ref systemReferenceTimer);
                }

                _State.SuccessNoRemoteSession(this);
            }
		}

		/// <summary>
		/// Passes the configured _HostName rather than a name from the query, so the dialog shows
		/// the machine the user asked for.
		/// </summary>
		void IGetTerminalServerStatus.SuccessRemoteSession(object systemReference, object clientReference, string username, string clientname, string clientaddress, uint sessionID)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                if (systemReference != null)
                {
                    cynotor.ng.timersv2.Cancel(ref systemReferenceTimer);
                }

                _State.SuccessRemoteSession(this, _HostName, username, clientname, clientaddress, sessionID);
            }
		}


		#endregion

		#region vsnng.connections.IKickRDPUser

		/// <summary>
		/// The runspace argument is ignored; StateKickUser handles both outcomes.
		/// </summary>
		void IKickRDPUser.IKickRDPUser_Done(Runspace remoteRunspace)
		{
		    using (CLogTrace.FunctionEntry(0, this))
		    {
		        _State.KickUserDone(this);
		    }
		}


		void IKickRDPUser.IKickRDPUser_Error(Runspace remoteRunspace, string error)
		{
		    using (CLogTrace.FunctionEntry(0, this))
		    {
		        _State.KickUserError(this);
		    }
		}

		#endregion

		#region cynotor.ng.connections.IGetRDPUserIP

		/// <summary>
		/// StatePShellGetUserIP treats an empty string as "nobody connected".
		/// </summary>
		void IGetRDPUserIP.IGetRDPUserIP_Done(Runspace remoteRunspace, string IP)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.GetRDPUserIpDone(this, IP);
            }
		}


		void IGetRDPUserIP.IGetRDPUserIP_Error(Runspace remoteRunspace, string error)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.GetRDPUserIpFailed(this, error);
            }
		}

		#endregion

		#region cynotor.ng.zennetra.IRemoteDesktop

		/// <summary>
		/// Only StateStartRemoteDesktop overrides RemoteDesktopDone, where it ends the session.
		/// </summary>
		void Connections.IRemoteDesktop.IRemoteDesktop_Done(string status)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.RemoteDesktopDone(this, status);
            }
		}

		#endregion

		#region vsnng.connections.IGetRDPUserName

		/// <summary>
		/// The value passed on as IP is treated as the client name by StatePShellGetUserName and
		/// stored in _RemoteConnectedClientName.
		/// </summary>
		void IGetRDPUserName.IGetRDPUserName_Done(string IP)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.GetRDPUserNameDone(this, IP);
            }
		}


		void IGetRDPUserName.IGetRDPUserName_Error(string error)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.GetRDPUserNameError(this, error);
            }
		}

		#endregion

		#region zennetra.IRDPConnectionWindow

		/// <summary>
		/// In StateShowDialog, true means the user agreed to remove the existing session, and false
		/// ends the whole session without an error report.
		/// </summary>
		void IRDPConnectionWindow.IRDPConnectionWindow_Done(bool Success)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                _State.RDPConnectionWindowDone(this, Success);
            }
		}

		#endregion

		#region ZENNETRA.Portal.PControl.ILogoffTerminalServerSession

		/// <summary>
		/// Portal logoff results, handled only by StateKickUser.
		/// </summary>
		void ILogoffTerminalServerSession.Failed(object systemReference, object clientReference)
		{
		    using (CLogTrace.FunctionEntry(0, this))
		    {
		        _State.LogoffTerminalServerSessionFailed(this);
		    }
		}

		void ILogoffTerminalServerSession.Success(object systemReference, object clientReference)
		{
		    using (CLogTrace.FunctionEntry(0, this))
		    {
		        _State.LogoffTerminalServerSessionSuccess(this);
		    }
		}

		#endregion

		#region ITimers

		/// <summary>
		/// The timer fired before the status query answered. The still-pending query is cancelled
		/// and PowerShell is used instead, the same fallback as when the query fails.
		/// </summary>
		public void Expired(object systemReference, object clientReference)
		{
            using (CLogTrace.FunctionEntry(0, this))
            {
                if (_SystemReferenceGetTerminalServerStatus != null)
                {
                    GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                }

                _InitPowerShell = new InitPowerShell();
                _InitPowerShell.Start(_HostAddress, _Username, _Password, this);
            }
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Performs no check itself; callers reach it once they know nobody is connected or cannot
		/// find out. It cancels each pending status query and PowerShell operation before
		/// launching, because StateStartRemoteDesktop only overrides the RDP handlers and would
		/// throw on their callbacks.
		/// </summary>
		private static void StartRDPSessionIfNoOneIsConnected(RemoteDesktopV2 context)
		{
            using (CLogTrace.FunctionEntry(0))
            {
                if (context._SystemReferenceGetTerminalServerStatus != null)
                {
                    GetTerminalServerStatus.Cancel(ref context._SystemReferenceGetTerminalServerStatus);
                }

                if (context._GetRDPUserIP != null)
                {
                    context._GetRDPUserIP.Cancel();
                    context._GetRDPUserIP = null;
                }

                if (context._GetRDPUserName != null)
                {
                    context._GetRDPUserName.Cancel();
                    context._GetRDPUserName = null;
                }

                if (context._InitPowerShell != null)
                {
                    context._InitPowerShell.Cancel();
                    context._InitPowerShell = null;
                }

                // Launches before switching state. All callers are in a different state, so the
                // setter's same-state check does not fire.
                context._RemoteDesktop.Start(context._HostName, context._HostAddress, context._Username, context._Password, context._Screen, context);
                context.state = StateStartRemoteDesktop.Instance;
            }
		}

		/// <summary>
		/// Builds and shows the modal RDPConnectionWindow through App.ExecuteOrInvoke. The window
		/// receives the context, and its outcome returns through IRDPConnectionWindow_Done.
		/// </summary>
		private static void ShowDialogForUserDescision(RemoteDesktopV2 context, string hostname, string clientAddress, string clientName)
		{
            using (CLogTrace.FunctionEntry(0))
            {
                App.ExecuteOrInvoke(() =>
                {
                    var wnd = new RDPConnectionWindow(context);
                    wnd.MachineNameLabel.Content = hostname;
                    wnd.ClientLabel.Content = string.Format("{0}", clientName);
                    wnd.MachineIPLabel.Content = clientAddress;
                    // Shows the text before the first dot of the client name, e.g. "ws12.corp"
                    // gives "ws12"; a name without dots is shown whole. clientName must not be
                    // null, or Split throws.
                    wnd.UserNameLabel.Content = clientName.Split('.')[0];
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    wnd.ShowDialog();
                });
            }
		}
		#endregion


		#region States

		/// <summary>
		/// Every handler throws NotImplementedException by default. Each state overrides only the
		/// events it expects, and any other event arriving in that state throws inside the
		/// callback.
		/// </summary>
		abstract class State
		{
		    internal virtual void OnStart(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void PingSuccess(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void PingFailed(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void InitPowerShellDone(RemoteDesktopV2 context, Runspace remoteRunspace)
			{
				throw new NotImplementedException();
			}

			internal virtual void InitPowerShellError(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void SuccessNoRemoteSession(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void SuccessRemoteSession(RemoteDesktopV2 context, string hostname, string username, string clientname, string clientaddress, uint sessionID)
			{
				throw new NotImplementedException();
			}

			internal virtual void GetTerminalServerStatusFailed(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void GetRDPUserIpDone(RemoteDesktopV2 context, string IP)
			{
				throw new NotImplementedException();
			}

			internal virtual void GetRDPUserIpFailed(RemoteDesktopV2 context, string error)
			{
				throw new NotImplementedException();
			}

			internal virtual void GetRDPUserNameDone(RemoteDesktopV2 context, string clientname)
			{
				throw new NotImplementedException();
			}

			internal virtual void GetRDPUserNameError(RemoteDesktopV2 context, string error)
			{
				throw new NotImplementedException();
			}

			internal virtual void RDPConnectionWindowDone(RemoteDesktopV2 context, bool Success)
			{
				throw new NotImplementedException();
			}

			internal virtual void LogoffTerminalServerSessionFailed(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void LogoffTerminalServerSessionSuccess(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void KickUserDone(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void KickUserError(RemoteDesktopV2 context)
			{
				throw new NotImplementedException();
			}

			internal virtual void RemoteDesktopDone(RemoteDesktopV2 context, string result)
			{
				throw new NotImplementedException();
			}

			internal virtual void RemoteDesktopError(RemoteDesktopV2 context, string error)
			{
				throw new NotImplementedException();
			}
		}


		/// <summary>
		/// Initial state, used only until Start.
		/// </summary>
		class StateNull : State
		{
			private static StateNull _instance = new StateNull();   
			internal static StateNull Instance 
			{ 
				get { return _instance; } 
			}
			
			internal override void OnStart(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    // Stores the ping handle through out so Cancel can stop it, then moves to
                    // StatePing.
                    PingV2.Start(context, null, out context._SystemReferencePing, context._HostAddress, 5);
                    context.state = StatePing.Instance;
                }
			}
		}


		/// <summary>
		/// Waits for the single ping result.
		/// </summary>
		class StatePing : State
		{
			private static StatePing _instance = new StatePing();
			internal static StatePing Instance
			{
				get { return _instance; }
			}

			internal override void PingSuccess(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    // The ping has answered, so its handle is no longer cancellable.
                    context._SystemReferencePing = null;

                    // Starts the status query and its timer together. Whichever reports first
                    // wins: the status callbacks cancel the timer, and Expired cancels the query.
                    GetTerminalServerStatus.Start(context, null, out context._SystemReferenceGetTerminalServerStatus, context._HostAddress);
                    cynotor.ng.timersv2.Start(portalTimeout, context, null, out context.systemReferenceTimer);

                    context.state = StateStartRDPTest.Instance;
                }
			}

            internal override void PingFailed(RemoteDesktopV2 context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context._SystemReferencePing = null;

                    // A status query already running means the session is progressing, so the ping
                    // failure is ignored.
                    if (context._SystemReferenceGetTerminalServerStatus != null)
                    {
                        return;
                    }

                    // Otherwise the host is unreachable: the session ends and the error is
                    // reported.
                    context.finished = true;
                    context._iRemoteDesktop.Error(context._ClientReference);
                    context.Finished(context._sessionId);
                }
            }
		}


		/// <summary>
		/// Waits for the status query and, after its failure or timeout, for the PowerShell setup.
		/// A status success cancels any PowerShell setup in progress, and a PowerShell result
		/// starts the queries.
		/// </summary>
		class StateStartRDPTest : State
		{
			private static StateStartRDPTest _instance = new StateStartRDPTest();
			internal static StateStartRDPTest Instance
			{
				get { return _instance; }
			}

			internal override void InitPowerShellDone(RemoteDesktopV2 context, Runspace remoteRunspace)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._InitPowerShell = null;
                    context._remoteRunspace = remoteRunspace;

                    // A null runspace is treated like a failure: the error is reported and the
                    // session ends.
                    if (context._remoteRunspace != null)
                    {
                        if (context._UserMustBeKicked)
                        {
                            cynotor.ng.logtrace.Trace(0, "The user has indicated via the UI that the current session must be kicked");
                            context._KickRDPUser = new KickRDPUser();
                            context._KickRDPUser.Start(context._remoteRunspace, context);
                        }
                        else
                        {
                            // When the client name is already known, the method returns without
                            // changing state and keeps the runspace in _remoteRunspace.
                            if (!string.IsNullOrEmpty(context._RemoteConnectedClientName))
                            {
                                cynotor.ng.logtrace.Trace(0, "Clientname is not empty, probably already retrieved by the pControl portal");
                                return;
                            }

                            // Wait for the results of InitPowerShell and check if a user was logged in locally.
                            context._GetRDPUserIP = new GetRDPUserIP();
                            context._GetRDPUserIP.Start(context._remoteRunspace, context);
                            context.state = StatePShellGetUserIP.Instance;
                        }
                    }
                    else
                    {
                        context._iRemoteDesktop.Error(context._ClientReference);
                        context.finished = true;
                        context.Finished(context._sessionId);
                    }
                }
			}

			/// <summary>
			/// Without PowerShell there is no way to see who is connected, so RDP starts directly.
			/// </summary>
			internal override void InitPowerShellError(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._InitPowerShell = null;
                    StartRDPSessionIfNoOneIsConnected(context);
                }
			}

			/// <summary>
			/// Nobody is connected: any PowerShell fallback still starting is cancelled, and RDP
			/// launches.
			/// </summary>
			internal override void SuccessNoRemoteSession(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._SystemReferenceGetTerminalServerStatus = null;

                    if (context._InitPowerShell != null)
                    {
                        context._InitPowerShell.Cancel();
                        context._InitPowerShell = null;
                    }

                    StartRDPSessionIfNoOneIsConnected(context);
                }
			}

			/// <summary>
			/// Stores the connected client's details and asks the user. If _remoteRunspace is still
			/// null when the dialog answers, StateShowDialog uses the portal logoff with the
			/// session id stored here.
			/// </summary>
			internal override void SuccessRemoteSession(RemoteDesktopV2 context, string hostname, string username, string clientname, string clientaddress, uint sessionID)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._SystemReferenceGetTerminalServerStatus = null;

                    if (context._InitPowerShell != null)
                    {
                        context._InitPowerShell.Cancel();
                        context._InitPowerShell = null;
                    }

                    context._RemoteConnectedClientUsername = username;
                    context._RemoteConnectedClientAddress = clientaddress;
                    context._RemoteConnectedClientName = clientname;
                    context._RemoteConnectedClientSessionID = sessionID;
                    ShowDialogForUserDescision(context, hostname, context._RemoteConnectedClientAddress, context._RemoteConnectedClientName);
                    context.state = StateShowDialog.Instance;
                }
			}

			/// <summary>
			/// Clears the handle because the query has answered, then starts RDP.
			/// </summary>
			internal override void GetTerminalServerStatusFailed(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._SystemReferenceGetTerminalServerStatus = null;

                    StartRDPSessionIfNoOneIsConnected(context);
                }
			}

		}


		/// <summary>
		/// Waits for the PowerShell query that returns the connected client's IP.
		/// </summary>
		class StatePShellGetUserIP : State
		{
			private static StatePShellGetUserIP _instance = new StatePShellGetUserIP();
			internal static StatePShellGetUserIP Instance
			{
				get { return _instance; }
			}

			internal override void GetRDPUserIpDone(RemoteDesktopV2 context, string IP)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    // If Cancel already set finished, the result is dropped and only Finished is
                    // reported.
                    if (!context.finished)
                    {
                        context._GetRDPUserIP = null;

                        // An empty IP means nobody is connected. The runspace is closed because no
                        // kick will be needed.
                        if (IP == "")
                        {
                            cynotor.ng.logtrace.Trace(0, "It looks like there is nobody connected");

                            try
                            {
                                if (context._remoteRunspace != null)
                                {
                                    context._remoteRunspace.Close();
                                    context._remoteRunspace = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                cynotor.ng.logtrace.Log("Could not close the runspace: {0}", ex.ToString());
                            }

                            if (context._SystemReferenceGetTerminalServerStatus != null)
                            {
                                GetTerminalServerStatus.Cancel(ref context._SystemReferenceGetTerminalServerStatus);
                            }

                            // 4. none logged in => connect w/o module specific client configuration
                            StartRDPSessionIfNoOneIsConnected(context);

                        }
                        else
                        {
                            // 1. found client w/ ip address
                            context._RemoteConnectedClientAddress = IP;

                            // 2. get client name
                            context._GetRDPUserName = new GetRDPUserName();
                            context._GetRDPUserName.Start(context._remoteRunspace, IP, context);
                            // The name query reuses the runspace and receives the IP to look up.
                            context.state = StatePShellGetUserName.Instance;
                        }
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
			}

			/// <summary>
			/// On failure the request is dropped and, as there is no way to check who is
			/// connected, the runspace is closed and the client is started anyway.
			/// </summary>
			internal override void GetRDPUserIpFailed(RemoteDesktopV2 context, string error)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!context.finished)
                    {
                        context._GetRDPUserIP = null;
                        try
                        {
                            if (context._remoteRunspace != null)
                            {
                                context._remoteRunspace.Close();
                                context._remoteRunspace = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            cynotor.ng.logtrace.Log("Could not close the runspace: {0}", ex.ToString());
                        }

                        // The helper also cancels any status query or PowerShell operation still
                        // pending.
                        StartRDPSessionIfNoOneIsConnected(context);
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
			}
		}





		/// <summary>
		/// Waits for the PowerShell query that returns the connected client's name.
		/// </summary>
		class StatePShellGetUserName : State
		{
			private static StatePShellGetUserName _instance = new StatePShellGetUserName();
			internal static StatePShellGetUserName Instance
			{
				get { return _instance; }
			}

		    internal override void GetRDPUserNameDone(RemoteDesktopV2 context, string clientname)
		    {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!context.finished)
                    {
                        context._GetRDPUserName = null;
                        context._RemoteConnectedClientName = clientname;

                        cynotor.ng.logtrace.Trace("All info is present and a dialog will be shown");
                        // 4. continue w/ the RDP session => show the dialog and wait. It's also possible to setup rdp w/ module specific client config
                        if (context._SystemReferenceGetTerminalServerStatus != null)
                        {
                            // The name lookup has succeeded, so a status answer is no longer
                            // needed.
                            GetTerminalServerStatus.Cancel(ref context._SystemReferenceGetTerminalServerStatus);
                        }

                        // The dialog is dispatched while holding cynotor.ng.synchronization, and
                        // ShowDialogForUserDescision dispatches again through App.ExecuteOrInvoke.
                        // An empty hostname leaves the machine label blank.
                        App.ExecuteOrInvoke(() =>
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                ShowDialogForUserDescision(context, "", context._RemoteConnectedClientAddress, context._RemoteConnectedClientName);
                            }
                        });
                        context.state = StateShowDialog.Instance;
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
		    }

			/// <summary>
			/// The name could not be read. The runspace is closed, and RDP starts directly rather
			/// than through the helper.
			/// </summary>
			internal override void GetRDPUserNameError(RemoteDesktopV2 context, string error)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!context.finished)
                    {
                        // this can happen if we are able to query it from the remote machine but for somerason the name isn't readable. we don't care. 
                        cynotor.ng.logtrace.Log("Could not determine of other user is already logged in, trying to connect anyway");

                        context._KickRDPUser = null;
                        try
                        {
                            if (context._remoteRunspace != null)
                            {
                                context._remoteRunspace.Close();
                                context._remoteRunspace = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            cynotor.ng.logtrace.Log("Could not close the runspace: {0}", ex.ToString());
                        }

                        context._RemoteDesktop.Start(context._HostName, context._HostAddress, context._Username, context._Password, context._Screen, context);
                        context.state = StateStartRemoteDesktop.Instance;
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
			}
		}


		/// <summary>
		/// Waits for the user's answer in the dialog. It also absorbs late PowerShell results,
		/// because a status-query success can reach this state while PowerShell setup is still in
		/// flight.
		/// </summary>
		class StateShowDialog : State
		{
			private static StateShowDialog _instance = new StateShowDialog();
			internal static StateShowDialog Instance
			{
				get { return _instance; }
			}

			internal override void RDPConnectionWindowDone(RemoteDesktopV2 context, bool Success)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    if (Success)
                    {
                        // If PShell does work start kick otherwise use pControl
                        if (context._remoteRunspace != null)
                        {
                            cynotor.ng.logtrace.Trace(0, "Use Powershell to kick remote session");
                            // 3a. run kick command
                            context._KickRDPUser = new KickRDPUser();
                            context._KickRDPUser.Start(context._remoteRunspace, context);
                            context.state = StateKickUser.Instance;
                        }
                        else
                        {
                            cynotor.ng.logtrace.Trace(0, "Use PControll to kick remote session");
                            // 3b. Call portal remote call to logout session
                            LogoffTerminalServerSession.Start(context, null, out context._SystemReferenceLogoffTerminalServerSession, context._HostAddress, context._RemoteConnectedClientSessionID);
                            context.state = RemoteDesktopV2.StateKickUser.Instance;
                        }
                    }
                    else
                    {
                        // 3. cancel => start normal remote desktop
                        try
                        {
                            if (context._remoteRunspace != null)
                            {
                                context._remoteRunspace.Close();
                                context._remoteRunspace = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            cynotor.ng.logtrace.Log("Could not close the runspace: {0}", ex.ToString());
                        }

                        if (context._InitPowerShell != null)
                        {
                            context._InitPowerShell.Cancel();
                            context._InitPowerShell = null;
                        }

                        if (context._SystemReferenceGetTerminalServerStatus != null)
                        {
                            GetTerminalServerStatus.Cancel(ref context._SystemReferenceGetTerminalServerStatus);
                        }

                        context.finished = true;
                        context.Finished(context._sessionId);
                    }
                }
			}

			/// <summary>
			/// A PowerShell setup finished after the dialog was already shown. Its runspace is
			/// closed asynchronously and discarded, so a dialog answer arriving afterwards takes
			/// the portal logoff route.
			/// </summary>
			internal override void InitPowerShellDone(RemoteDesktopV2 context, Runspace remoteRunspace) // shows in only in case we are faster than the success of the initpowershell
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    remoteRunspace.CloseAsync();
                    context._InitPowerShell = null;
                    context._remoteRunspace = null;
                }
			}

			/// <summary>
			/// Only the handle is cleared; the dialog stays open and still decides the outcome.
			/// </summary>
			internal override void InitPowerShellError(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._InitPowerShell = null;
                }
			}
		}



		/// <summary>
		/// Waits for either the PowerShell kick or the portal logoff, depending on the route chosen
		/// in StateShowDialog.
		/// </summary>
		class StateKickUser : State
		{
			private static StateKickUser _instance = new StateKickUser();
			internal static StateKickUser Instance
			{
				get { return _instance; }
			}

			internal override void KickUserDone(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context._KickRDPUser = null;

                    // If the session was cancelled meanwhile, only Finished is reported and RDP is
                    // not started.
                    if (context.finished)
                    {
                        context.Finished(context._sessionId);
                        return;
                    }

                    // The runspace is no longer needed after the kick, so it is closed before RDP
                    // starts.
                    try
                    {
                        if (context._remoteRunspace != null)
                        {
                            context._remoteRunspace.Close();
                            context._remoteRunspace = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        cynotor.ng.logtrace.Log("Could not close the runspace: {0}", ex.ToString());
                    }

                    // 4. Start remote Desktop
                    context._RemoteDesktop.Start(context._HostName, context._HostAddress, context._Username, context._Password, context._Screen, context);
                    context.state = StateStartRemoteDesktop.Instance;
                }

			}

			/// <summary>
			/// A failed kick ends the session with an error instead of connecting over the existing
			/// session.
			/// </summary>
			internal override void KickUserError(RemoteDesktopV2 context)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!context.finished)
                    {
                        context._KickRDPUser = null;

                        context.finished = true;
                        context._iRemoteDesktop.Error(context._ClientReference);
                        context.Finished(context._sessionId);
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
			}


            /// <summary>
            /// The existing session was logged off through the portal, so RDP starts just as after
            /// a PowerShell kick.
            /// </summary>
            internal override void LogoffTerminalServerSessionSuccess(RemoteDesktopV2 context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!context.finished)
                    {
                        context._SystemReferenceLogoffTerminalServerSession = null;

                        // 4. Start remote Desktop
                        context._RemoteDesktop.Start(context._HostName, context._HostAddress, context._Username, context._Password, context._Screen, context);
                        context.state = RemoteDesktopV2.StateStartRemoteDesktop.Instance;
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
            }

            /// <summary>
            /// A failed portal logoff ends the session with an error report.
            /// </summary>
            internal override void LogoffTerminalServerSessionFailed(RemoteDesktopV2 context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!context.finished)
                    {
                        context._KickRDPUser = null;

                        context.finished = true;
                        context._iRemoteDesktop.Error(context._ClientReference);
                        context.Finished(context._sessionId);
                    }
                    else
                    {
                        context.Finished(context._sessionId);
                    }
                }
            }
		}



		/// <summary>
		/// Final state: the RDP client's outcome ends the session.
		/// </summary>
		class StateStartRemoteDesktop : State
		{
			private static StateStartRemoteDesktop _instance = new StateStartRemoteDesktop();
			internal static StateStartRemoteDesktop Instance
			{
				get { return _instance; }
			}

			/// <summary>
			/// The status string is ignored; the session finishes without an error report.
			/// </summary>
			internal override void RemoteDesktopDone(RemoteDesktopV2 context, string result)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context.finished = true;
                    context.Finished(context._sessionId);
                }
			}

			/// <summary>
			/// Marks the session finished and reports the error before Finished, as the other
			/// failure paths do.
			/// </summary>
			internal override void RemoteDesktopError(RemoteDesktopV2 context, string error)
			{
                using (CLogTrace.FunctionEntry(0))
                {
                    context.finished = true;
                    context._iRemoteDesktop.Error(context._ClientReference);
                    context.Finished(context._sessionId);
                }
			}
		}

		#endregion
	}
}
