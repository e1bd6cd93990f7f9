using System;
using Cynotor.Ng.Messaging;

namespace SOLcontrol.Message
{
	/// <summary>
	/// Message exchanged with the SSL proxy. The shared Instance is one object for every caller, so
	/// fields set through it are seen by all of them.
	/// </summary>
	public class SslProxyMessage : CMessage
	{
		private static readonly SslProxyMessage _instance = new SslProxyMessage();
		public static SslProxyMessage Instance
		{
			get { return _instance; }
		}
	
		public MessageType ieMessageType;
		public Status ieStatus;
		public Result ieResult;
		public X509Certificate ieCertificate;
		public SetSessionRTPFixed ieSetSessionRtpFixed;
    public SetSessionRTPVariable ieSetSessionRtpVariable;
		public RtpDestroy ieRtpDestroy;
		public CIEArray<ConfigurationRecord> ieConfiguration;
		public CIEArray<WanTestInfoRecord> ieWanTestInfo;
		public CIEArray<WanTestResultRecord> ieWanTestResult;

    public class MessageType : CIE
    {
      /// <summary>
      /// No value is pinned, so the wire values follow this order from 0. New types belong at the
      /// end to keep the existing numbers.
      /// </summary>
      public enum EMessageType
      {
				ConfigurationRequest,
				ConfigurationResponse,
        PushCertificate,
        PushCertificateResult,
        CreateRtpSession,
        DestroyRtpSession,
				GetStatusRequest,
				GetStatusResponse,
				WanTestRequest,
				WanTestResponse,
				Shutdown,
				Kill
      }

      public CEnumField<EMessageType> eMessageType;
    }

		public class Status : CIE
		{
			public CIntField iSSLProxyVersion;
			public CIntField iSSLProxyRelease;
	    /// <summary>
	    /// Only the connection count is unsigned. The other counters are signed 64-bit despite
	    /// their ui64 prefix.
	    /// </summary>
	    public CUInt64Field ui64TCPNrOfConnections;
	    public CInt64Field  ui64TCPCumNrOfConnections;
	    public CInt64Field  ui64TCPPacketsReceived;
	    public CInt64Field  ui64TCPPacketsReceived_ChecksumErr;
	    public CInt64Field  ui64TCPPacketsReceived_OutOfOrder;
	    public CInt64Field  ui64TCPPacketsReceived_LackOfMemory;
	    public CInt64Field  ui64TCPPacketsReceived_BadOffset;
	    public CInt64Field  ui64TCPPacketsReceived_TooShort;
	    public CInt64Field  ui64TCPPacketsTransmitted;
	    public CInt64Field  ui64TCPPacketsTransmitted_AckOnly;
	    public CInt64Field  ui64TCPPacketsRetransmitted;
		}

    public class Result : CIE
    {
      // Type of result.
      public CBoolField bOk;
      public CStringField sErrorDescription;
    }

    public class X509Certificate : CIE
    {
      /// <summary>
      /// Both the key and the certificate travel as strings inside the message.
      /// </summary>
      public CStringField cPrivateKey;

      public CStringField cCertificate;
    }

    /// <summary>
    /// Carries the same fields as SetSessionRTPVariable, plus a payload size in bytes.
    /// </summary>
    public class SetSessionRTPFixed : CIE
    {
			public CIntField		tRemotePort ; // In SSLProxy UDP port is remote port.
			public CIntField		tRtpSession ; // Same identity as the SMC context.
			public CIntField		tRtpPayloadSizeBytes ;
			public CIpAddressField	tUdpIpAddress ; // Local address envelope media should be sent on.
			public CIntField		tUdpPort ; // Local address envelope media should be sent on.
			public CByteField		tPayloadType ; // 0 -> G711 U-law, 8 -> G711 A-law.
			public CIntField		tSamplesPerFrame ;
		}

    public class SetSessionRTPVariable : CIE
    {
			public CIntField		tRemotePort ; // In SSLProxy UDP port is remote port.
			public CIntField		tRtpSession ; // Same identity as the SMC context.
			public CIpAddressField	tUdpIpAddress ; // Local address envelope media should be sent on.
			public CIntField		tUdpPort ; // Local address envelope media should be sent on.
			public CByteField		tPayloadType ; // 0 -> G711 U-law, 8 -> G711 A-law.
			public CIntField		tSamplesPerFrame ;
		}

    public class RtpDestroy : CIE
    {
			/// <summary>
			/// The remote port and session number appear to match tRemotePort and tRtpSession of
			/// the setup elements that created the session.
			/// </summary>
			public CIntField		iRemotePort ;
			public CIntField		iRtpSession ;
		}

		/// <summary>
		/// Each configuration in the array is told apart by iConfigurationNumber.
		/// </summary>
		public class ConfigurationRecord : CIE
		{
			public CIpAddressField	tRemoteWanAddress ; 		// Remote WAN IP address, SPC side.
			public CIntField		iControlPort ; 				// Remote WAN control port, SLC side.
			public CIntField		iClientConnectionsPort ; 	// Remote WAN server connection port, SPC side.
			public CIpAddressField	tClientWanAddress ; 		// Local WAN IP address, SPC side.
			public CIntField		iRemoteWanPort ; 			// Remote WAN media port, SPC side.
			public CIntField		iConfigurationNumber ; 		// Index number of this particular configuration.
		}

		public class WanTestInfoRecord : CIE
		{
			public CIntField iWanNumber ;
			public CIpAddressField tWanEchoPrimaryAddress ; 	// Remote echo replier IP address.
			public CIpAddressField tWanEchoSecondaryAddress ; 	// Remote backup IP address.
			public CIntField iWanEchoPort ; 					// Remote echo UDP port.
		}

		public class WanTestResultRecord : CIE
		{
			/// <summary>
			/// iWanNumber here relates this result to the WanTestInfoRecord with the same number.
			/// </summary>
			public CIntField iWanNumber ;
			public CIntField iMinLatencyMs ;
			public CIntField iMaxLatencyMs ;
			public CIntField iAvgLatencyMs ;
			public CIntField iNrOfLostPackets ;
		}
	}
}
