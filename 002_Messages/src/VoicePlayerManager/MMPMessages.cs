/*
 * Defines two messages for voice playback. VoicePlayerMessage carries a play request with an IP
 * and port destination, any number of voice file names and a total duration, plus ok, error and
 * done replies. The second message carries a numeric reference, raw endpoint bytes, session state,
 * error details and key/value info, and its type IE selects which of these apply.
 */
using System.Linq;
using Cynotor.Ng.Messaging;

namespace VoicePlayerManager
{
	public class VoicePlayerMessage : CMessage
	{
		public MessageType m_cMessageType;
		public Error       m_cError;
		public Destination m_cDestination;
		public CIEArray<VoiceFile>       m_acVoiceFiles;
		public TotalPlayDuration m_cTotalPlayDuration;

		public enum EMessageType
		{
			/// <summary>
			/// Numbering starts at 1, giving ePlayRequest to ePlayDone the values 1 to 4;
			/// ESessionState below starts at 0, so ePlayDone is 4 here but 2 there, and casting one
			/// to the other changes its meaning.
			/// </summary>
			ePlayRequest = 1,
			ePlayOk,
			ePlayError,
			ePlayDone,
		};

		public class MessageType : CIE
		{
			public CEnumField<EMessageType>	m_eMessageType;
		};

		public class Error : CIE
		{
			public CStringField	m_sError;
		};

		public class Destination : CIE
		{
			public CIpAddressField	m_sIp;
			public CUIntField	m_uiPort;
		};

		public class VoiceFile : CIE
		{
			public CStringField	m_sVoiceFile;
		};

		public class TotalPlayDuration : CIE
		{
			public CUIntField	m_uiTotalPlayDuration;
		};
	}

	public class VoicePlayerManagerToVoicePlayerCointainerMessage : CMessage
	{
		public enum EMessageType
		{
			eSPEndpointMessage = 0 , // Message from MMP to Media Endpoint
			eVoicePlayerUp ,
			eVoicePlayerDown ,
			eError ,
			eCancelPlay ,
			eInfo ,
		} ;

		public MessageType m_cMessageType ;

		public Reference m_cReference ;

		public enum ESessionState
		{
			ePlayOk = 0 , // Response from MMP to player
			ePlayError ,
			ePlayDone ,
		} ;

		public SessionState m_cSessionState ;

		public EndpointMessage m_cEndpointMessage ;

		public enum EError
		{
			eUnspecified = 0 ,
			eFileNotFound ,
			eNoCapacity ,
		} ;

		public enum EErrorStatus
		{
			/// <summary>
			/// eError is 0, so a default EErrorStatus reads as an error, not as success.
			/// </summary>
			eError = 0 ,
			eOk ,
		} ;

		public Error m_cError ;

		public Info m_cInfo ;

		public class MessageType : CIE 
		{
			public CEnumField<EMessageType>	m_eMessageType ;
		}

		public class Reference : CIE 
		{
			public CUIntField	m_uiReference ;
		}

		public class SessionState : CIE 
		{
			public CEnumField<ESessionState>	m_eSessionState ;
		}

		public class EndpointMessage : CIE 
		{
			public CBinaryField	m_cMessage ;
		}
		
		public class Error : CIE 
		{
			public CEnumField<EError> m_eError ;
			public CEnumField<EErrorStatus> m_ErrorStatus ;
			public CStringField m_sVoiceFileName;
			public CStringField m_sDescription;
		}

		public class Info : CIE 
		{
			public CStringField m_sKey ;
			public CStringField m_sValue ;
		}
	} ;
} ;
