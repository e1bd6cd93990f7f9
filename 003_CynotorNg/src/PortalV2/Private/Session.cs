/*
 * Tracks one portal session between a connection Instance and the application and keeps the
 * portal's session statistics in step. Construction takes either the next value of the shared id
 * counter or an id supplied by the caller, and raises the current and maximum outbound or inbound
 * count. CleanUp lowers the current count once and adds to the total. Cancel, Fail and Stop
 * forward to the Instance and then clean up, while Message only forwards; StoreMessage copies the
 * current transmit message into the session's own buffer.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.PortalV2.Private
{
	//******************************************************************* 2012-04-05 *

	internal class Session
	{
		/// <summary>
		/// Shared across all sessions; the two-argument constructor advances it for each locally
		/// started session, a received session takes its id from the constructor argument.
		/// </summary>
		static public UInt64 s_ui64SessionId = 0;

		public bool m_bSessionStartedLocal { get;  set; }				// when true this instance started the session
		public int m_pDistributionNumber { get; set; }
		public UInt64 m_ui64SessionId { get; set; }
		public Instance m_pInstance { get; set; }							// connection instance which uses this session
		/// <summary>
		/// Cached from the instance's distribution at construction; CleanUp adjusts the statistics
		/// only while this is still set.
		/// </summary>
		private Portal m_pPortal { get; set; }
		public ISession m_pISession { get; set; }
		public object m_pClientReference { get; set; }
		public DateTime m_dtStartTime { get; private set; }
		public byte[] m_pMessage { get; set; }								// on tx hold the message for resend and 
		public int m_iMessageSize { get; set; }
		public MessageTypeEnum m_eMessageType { get; set; }

		//**************************************************************************** 

		public Session(Instance pInstance, bool bSessionStartedLocal)
			: this(pInstance, bSessionStartedLocal, ++s_ui64SessionId)
		{
		}

		/// <summary>
		/// pInstance must be non-null with a distribution and portal, since all three are
		/// dereferenced for the statistics.
		/// </summary>
		public Session(Instance pInstance, bool bSessionStartedLocal, UInt64 ui64SessionId)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 m_bSessionStartedLocal = bSessionStartedLocal;
			 m_pInstance = pInstance;
			 m_pPortal = pInstance.m_Distribution.m_Portal;
			 m_pDistributionNumber = 0;
			 m_ui64SessionId = ui64SessionId;
			 m_pMessage = null;
			 m_iMessageSize = 0;
			 m_eMessageType = MessageTypeEnum.Unknown;
			 m_pISession = null;
			 m_dtStartTime = DateTime.Now;

			 if (bSessionStartedLocal)
			 {
				pInstance.m_Distribution.m_Portal.m_tStats.uiCurrentOutboundSessionCount++;
				// Example: with current outbound 3 and max 3, the new session makes current 4 and
				// max 4; with max 7 the max stays 7.
				pInstance.m_Distribution.m_Portal.m_tStats.uiMaxOutboundSessionCount = Math.Max(pInstance.m_Distribution.m_Portal.m_tStats.uiCurrentOutboundSessionCount, pInstance.m_Distribution.m_Portal.m_tStats.uiMaxOutboundSessionCount);
			 }
			 else
			 {
				pInstance.m_Distribution.m_Portal.m_tStats.uiCurrentInboundSessionCount++;
				pInstance.m_Distribution.m_Portal.m_tStats.uiMaxInboundSessionCount = Math.Max(pInstance.m_Distribution.m_Portal.m_tStats.uiCurrentInboundSessionCount, pInstance.m_Distribution.m_Portal.m_tStats.uiMaxInboundSessionCount);
			 }
		  }
		}
		/// <summary>
		/// Guards CleanUp so the counters are adjusted once even when several of Cancel, Fail and
		/// Stop run on the same session.
		/// </summary>
		bool Cleaned = false;
		//******************************************************************* 2012-04-05 *

		internal void Trace()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_dtStartTime  ", m_dtStartTime);
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_ui64SessionId", m_ui64SessionId);
		  }
		}

		//******************************************************************* 2012-04-05 *

		public void CleanUp()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 if (!Cleaned)
			 {
				Cleaned = true;

				m_pMessage = null;
				m_iMessageSize = 0;
				m_eMessageType = MessageTypeEnum.Unknown;
				m_pDistributionNumber = 0;

				// Without a portal the counters are left alone and only a log line is written.
				if (m_pPortal != null)
				{
				  if (m_bSessionStartedLocal)
				  {
					 m_pPortal.m_tStats.uiCurrentOutboundSessionCount--;
					 m_pPortal.m_tStats.uiTotalOutboundSessionCount++;
				  }
				  else
				  {
					 m_pPortal.m_tStats.uiCurrentInboundSessionCount--;
					 m_pPortal.m_tStats.uiTotalInboundSessionCount++;
				  }

				  m_pInstance = null;
				  m_pPortal = null;
				}
				else
				  cynotor.ng.logtrace.Log("m_pPortal is null");
			 }
		  }
		}


		/// <summary>
		/// We call this from the Application
		/// </summary>
		public void Cancel()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 if (m_pInstance != null)
				m_pInstance.CancelSession(this);

			 // The instance is notified before CleanUp, while the session still holds its message
			 // and instance fields.
			 CleanUp();

			 // Covers the case where CleanUp left m_pInstance set because the portal was already
			 // null, so a later call does not notify the instance again.
			 m_pInstance = null;
		  }
		}


		/// <summary>
		/// We call this from the Application
		/// </summary>
		public void Fail(string sError)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 if (m_pInstance != null)
				m_pInstance.FailSession(this, sError);

			 CleanUp();

			 m_pInstance = null;
		  }
		}


		/// <summary>
		/// We call this from the Application
		/// </summary>
		public void Message(Messaging.CBinaryField Message)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 // the Instance shall only add to the queue and not block for connection sending
			 if (m_pInstance != null)
				m_pInstance.MessageSession(this, Message);
		  }
		}


		/// <summary>
		/// We call this from the Application
		/// </summary>
		public void Stop(Messaging.CBinaryField Message)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 if (m_pInstance != null)
				m_pInstance.StopSession(this, Message);

			 CleanUp();

			 m_pInstance = null;
		  }
		}


		/// <summary>
		/// We call this from the Application
		/// </summary>
		public void StoreMessage()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			  // Copies from the static PortalMessage.TxMsg rather than from an argument.
			  m_iMessageSize    = PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage.BufferLength;
			  m_eMessageType    = PortalMessage.TxMsg.m_cEndPointMsg.m_eType.Value;
			  // The buffer is only grown, never shrunk: after a 100-byte message, a 60-byte one
			  // keeps the 100-byte array with m_iMessageSize 60, so readers must use
			  // m_iMessageSize, not m_pMessage.Length.
			  if (m_pMessage == null || m_pMessage.Length < m_iMessageSize)
				  m_pMessage    = new byte[m_iMessageSize];
			  Buffer.BlockCopy(PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage.Value, 0, m_pMessage, 0, m_iMessageSize);
		  }
		}
	}
}
