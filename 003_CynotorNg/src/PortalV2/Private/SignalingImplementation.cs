/*
 * Singleton that fans portal events out to registered subscribers. A subscriber registers through
 * one of three Start overloads (global, remote status of one portal, or distributions of one
 * portal) and gets a TSignalingInstance back as its opaque SystemReference, which it later passes
 * to Cancel. Each Start replays the current state to the new subscriber at once. The public event
 * methods walk a snapshot of the subscriber list and call only subscribers whose matching
 * interface is set and, for portal-scoped events, whose stored portal is the same object.
 */
using System.Collections.Generic;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.PortalV2.Private
{
   //******************************************************************* 2012-02-01 *
   
   class SignalingImplementation : Signaling.Signaling
   {
	   //******************************************************************* 2012-02-01 *
	
		private class TSignalingInstance
		{
			/// <summary>
			/// Start sets exactly one of the three interfaces; global subscribers keep
			/// SystemReferencePortal null, while remote-status and distribution subscribers store
			/// the Portal they asked about, compared by reference in the portal-scoped events.
			/// </summary>
			public object SystemReferencePortal = null;
			public IGlobal IGlobal = null;
			public IRemoteStatus IRemoteStatus = null;
			public IDistribution IDistribution = null;
			public object ClientReference = null;
		}

		//******************************************************************* 2012-02-01 *
	
		private static readonly SignalingImplementation _instance = new SignalingImplementation();
		/// <summary>
		/// The constructor is private, so this is the only instance.
		/// </summary>
		public static SignalingImplementation Instance { get { return _instance; } }

		//******************************************************************* 2012-02-01 *
	
		private List<TSignalingInstance> m_lstSignalingInstances { get; set; }	

		//******************************************************************* 2012-12-27 *
		
		private SignalingImplementation()
		{
			m_lstSignalingInstances = new List<TSignalingInstance>();
		}

		//******************************************************************* 2012-02-01 *
	
		public void PortalStarted(object SystemReferencePortal, string sPortalName)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 // SystemReferencePortal must not be null because its hash code is traced.
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());

			 // Iterates a ToArray snapshot so a callback that calls Start or Cancel, changing the
			 // list, does not invalidate the enumeration; a subscriber removed mid-loop still gets
			 // this event.
			 foreach (TSignalingInstance SignalingInstance in m_lstSignalingInstances.ToArray())
			 {
				if (SignalingInstance.IGlobal != null)
				  SignalingInstance.IGlobal.IGlobalPortalStarted(SignalingInstance, SignalingInstance.ClientReference, SystemReferencePortal, sPortalName);
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *
	
		public void ConnectionIdentified(object SystemReferenceConnection, string sApplicationName, string sApplicationInstance)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 // Goes to every global subscriber with no portal filter.
			 foreach (TSignalingInstance SignalingInstance in m_lstSignalingInstances.ToArray())
			 {
				if (SignalingInstance.IGlobal != null)
				  SignalingInstance.IGlobal.IGlobalConnectionIdentified(SignalingInstance, SignalingInstance.ClientReference, SystemReferenceConnection, sApplicationName, sApplicationInstance);
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *
	
		public void RemoteStatusUp(object SystemReferencePortal)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());

			 foreach (TSignalingInstance SignalingInstance in m_lstSignalingInstances.ToArray())
			 {
				// object == compares references, so only subscribers registered for this very
				// Portal object are notified.
				if (SignalingInstance.IRemoteStatus != null && SignalingInstance.SystemReferencePortal == SystemReferencePortal)
				  SignalingInstance.IRemoteStatus.IRemoteStatusUp(SignalingInstance, SignalingInstance.ClientReference);
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *
	
		public void RemoteStatusDown(object SystemReferencePortal)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());

			 foreach (TSignalingInstance SignalingInstance in m_lstSignalingInstances.ToArray())
			 {
				if (SignalingInstance.IRemoteStatus != null && SignalingInstance.SystemReferencePortal == SystemReferencePortal)
				  SignalingInstance.IRemoteStatus.IRemoteStatusDown(SignalingInstance, SignalingInstance.ClientReference);
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *
	
		public void DistributionUp(object SystemReferencePortal, int iDistributionNumber)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());

			 foreach (TSignalingInstance SignalingInstance in m_lstSignalingInstances.ToArray())
			 {
				// The distribution number is forwarded unchanged; the filter is the same
				// portal-reference match as in the remote-status events.
				if (SignalingInstance.IDistribution != null && SignalingInstance.SystemReferencePortal == SystemReferencePortal)
				  SignalingInstance.IDistribution.IDistributionUp(SignalingInstance, SignalingInstance.ClientReference, iDistributionNumber);
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *
	
		public void DistributionDown(object SystemReferencePortal, int iDistributionNumber)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());

			 foreach (TSignalingInstance SignalingInstance in m_lstSignalingInstances.ToArray())
			 {
				if (SignalingInstance.IDistribution != null && SignalingInstance.SystemReferencePortal == SystemReferencePortal)
				  SignalingInstance.IDistribution.IDistributionDown(SignalingInstance, SignalingInstance.ClientReference, iDistributionNumber);
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *

		void Signaling.Signaling.Start(IGlobal IGlobal, object ClientReference, out object SystemReference)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 TSignalingInstance SignalingInstance = new TSignalingInstance();
			 SignalingInstance.IGlobal = IGlobal;
			 SignalingInstance.ClientReference = ClientReference;
			 // The handle is returned and registered before the replay below, so callbacks already
			 // receive the handle the caller will later pass to Cancel.
			 SystemReference = SignalingInstance;
			 m_lstSignalingInstances.Add(SignalingInstance);

			 // Replay: each portal is reported as started under its configured connection name,
			 // then every identified instance on a Configured connection is reported as identified
			 // with its framework handle; instances on NonConfigured connections are not replayed.
			 foreach (Portal Portal in PortalV2.Portal.Instance.m_lstPortals)
			 {
				IGlobal.IGlobalPortalStarted(SignalingInstance, ClientReference, Portal, Portal.m_sConfiguredConnectionName);
				foreach (KeyValuePair<int, Distribution> Distribution in Portal.m_dicDistributions)
				{
				  foreach (Instance Instance in Distribution.Value.m_lstSortedInstances)
				  {
					 if (Instance.m_bIdentified && (Instance._Connection is Connection.Configured))
					   IGlobal.IGlobalConnectionIdentified(SignalingInstance, ClientReference, Instance._Connection.SystemReference, Instance.RemoteApplicationName, Instance.RemoteInstance);
				  }
				}
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *

		void Signaling.Signaling.Start(object SystemReferencePortal, IRemoteStatus IRemoteStatus, object ClientReference, out object SystemReference)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 SystemReference = null;
			 // Anything other than a Portal registers nothing and leaves SystemReference null.
			 Portal Portal = SystemReferencePortal as Portal;
			 if (Portal != null)
			 {
				TSignalingInstance SignalingInstance = new TSignalingInstance();
				SignalingInstance.SystemReferencePortal = SystemReferencePortal;
				SignalingInstance.IRemoteStatus = IRemoteStatus;
				SignalingInstance.ClientReference = ClientReference;
				SystemReference = SignalingInstance;
				m_lstSignalingInstances.Add(SignalingInstance);

				// The current remote state is reported at once; a state other than eDown or eUp
				// logs, calls DebugBreak and sends no callback, though the subscriber stays
				// registered.
				switch (Portal.m_eRemoteState)
				{
				  case EState.eDown: IRemoteStatus.IRemoteStatusDown(SignalingInstance, ClientReference); break;
				  case EState.eUp: IRemoteStatus.IRemoteStatusUp(SignalingInstance, ClientReference); break;
				  default:
					 cynotor.ng.logtrace.Log("Unknown distribution state while signaling portal");
					 cynotor.DebugBreak();
					 break;
				}
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *

		void Signaling.Signaling.Start(object SystemReferencePortal, IDistribution IDistribution, object ClientReference, out object SystemReference)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 SystemReference = null;
			 Portal Portal = SystemReferencePortal as Portal;
			 if (Portal != null)
			 {
				TSignalingInstance SignalingInstance = new TSignalingInstance();
				SignalingInstance.SystemReferencePortal = SystemReferencePortal;
				SignalingInstance.IDistribution = IDistribution;
				SignalingInstance.ClientReference = ClientReference;
				SystemReference = SignalingInstance;
				m_lstSignalingInstances.Add(SignalingInstance);

				// One callback per distribution, keyed by distribution number, in the dictionary's
				// enumeration order.
				foreach (KeyValuePair<int, Distribution> KeyValuePair in Portal.m_dicDistributions)
				{
				  switch (KeyValuePair.Value.m_eRemoteState)
				  {
					 case EState.eDown: IDistribution.IDistributionDown(SignalingInstance, ClientReference, KeyValuePair.Key); break;
					 case EState.eUp: IDistribution.IDistributionUp(SignalingInstance, ClientReference, KeyValuePair.Key); break;
					 default:
						cynotor.ng.logtrace.Log("Unknown distribution state while signaling portal");
						cynotor.DebugBreak();
						break;
				  }
				}
			 }
		  }
		}

		//******************************************************************* 2012-02-01 *

		void Signaling.Signaling.Cancel(object SystemReference)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			  // Removal is by reference because TSignalingInstance does not override Equals; a
			  // null or foreign reference is ignored.
			  if (SystemReference is TSignalingInstance SignalingInstance)
				m_lstSignalingInstances.Remove(SignalingInstance);
		  }
		}

		//******************************************************************* 2012-02-01 *

		void Signaling.Signaling.Cancel(ref object SystemReference)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			  if (SystemReference is TSignalingInstance SignalingInstance)
				m_lstSignalingInstances.Remove(SignalingInstance);

			  // This overload also clears the caller's handle, even when nothing was removed.
			  SystemReference = null;
		  }
		}

   }
}
