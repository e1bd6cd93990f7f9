using Cynotor.Ng.Connections.Configured;
using Cynotor.Ng.Connections.SureStore.Client;
using Cynotor.Ng.Connections.SureStore.Server;
using Cynotor.Ng.Connections.SureStore.Client.Private;
using Cynotor.Ng.Connections.SureStore.Server.Private;
using Cynotor.Ng.Storage.SureStore.Writer;
using Cynotor.Ng.Connections.SureStore.Server.Reader.Private;
using Cynotor.Ng.Connections.SureStore.Client.Writer.Private;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.SureStore.Private
{
	//!enableCodeCheck
	internal class SureStoreImplementation : SureStore
	{
		public Cynotor.Ng.Connections.SureStore.Client.Client client
		{
			get { return ClientImplementation.Instance; }
		}

		public Cynotor.Ng.Connections.SureStore.Server.Server server
		{
			get { return ServerImplementation.Instance; }
		}

		/// <summary>
		/// Singleton instance
		/// </summary>
		public static SureStoreImplementation Instance = new SureStoreImplementation();
	}

	internal class SureStoreMessage : CMessage
	{
		public enum MessageTypes
		{
			/// <summary>
			/// Member order sets the numeric value, so client and server must agree on it.
			/// </summary>
			SaveDataRequest,
			SaveDataResponse,
			/// <summary>
			/// Sent when the preprocessor rejects a request, in place of SaveDataResponse.
			/// </summary>
			SaveDataPreProcessingFailed
		}


		/// <summary>
		/// ie for message type and id
		/// </summary>
		public class MessageTypeAndId : CIE
		{
			/// <summary>
			/// Message type
			/// </summary>
			public CEnumField<MessageTypes> Messagetype;
			/// <summary>
			/// Message id
			/// </summary>
			public CUInt64Field MessageId;
		}
		/// <summary>
		/// Required in every message; its MessageId links a response to its request.
		/// </summary>
		public MessageTypeAndId ieMessageTypeAndId;
		public class SaveRequestData : CIE
		{
			/// <summary>
			/// Endpoint message
			/// </summary>
			public CBinaryField EndpointMessage;
		}
		/// <summary>
		/// Required in a SaveDataRequest; it carries the encoded endpoint message.
		/// </summary>
		public SaveRequestData ieSaveRequestData;

		public class SaveResult : CIE
		{
			/// <summary>
			/// Save result
			/// </summary>
			public CBoolField Ok;
			/// <summary>
			/// Only set when Ok is false.
			/// </summary>
			public CStringField Error;
		}
		public SaveResult ieSaveResult;

		//!enableCodeCheck
		public SureStoreMessage()
		{
		}
		/// <summary>
		/// Shared across all users; servers keep their own instance because they change it.
		/// </summary>
		public static readonly SureStoreMessage Instance = new SureStoreMessage();
	}
}

namespace Cynotor.Ng.Connections.SureStore.Client.Writer.Private
{
	using System;

	//!enableCodeCheck
	/// <summary>
	/// Defines a write request
	/// </summary>
	internal class ClientWriteRequest
	{
		/// <summary>
		/// Message to be written
		/// </summary>
		private byte[] _messageEncoded;

		/// <summary>
		/// Contructs a write reuqtes
		/// </summary>
		/// <param name="requestId"></param>
		/// <param name="clientReference"></param>
		/// <param name="interfaceWriter"></param>
		public ClientWriteRequest(ulong requestId, object clientReference, IWriter interfaceWriter)
		{
			ClientReference = clientReference;
			ItfWriter = interfaceWriter;
			this.LastError = String.Empty;
			this.LastPreProcessorError = String.Empty;
			// All counters start at zero; TotalResultCount adds them up.
			ResponseOkCount = 0;
			ResponseErrorCount = 0;
			ResponseClientDisconnected = 0;
			ResponsePreProcessorErrorCount = 0;
			this.RequestId = requestId;
		}

		/// <summary>De-Alloc and cancel state
		/// </summary>
		public void Cancel()
		{
			// Dropping the interface keeps later results from being reported to the caller.
			ItfWriter = null;
		}

		/// <summary>
		/// Save the written message
		/// </summary>
		/// <param name="buf"></param>
		/// <param name="iLength"></param>
		public void SaveMessage(byte[] buf, int iLength)
		{
			// A private copy, so the caller can reuse buf once this returns.
			_messageEncoded = new byte[iLength];
			Array.Copy(buf, _messageEncoded, iLength);
		}

		/// <summary>
		/// The encoded message
		/// </summary>
		public byte[] EncodedBuffer { get { return this._messageEncoded; } }

		/// <summary>
		/// Client reference
		/// </summary>
		public object ClientReference { get; private set; }

		/// <summary>
		/// Used interface
		/// </summary>
		public IWriter ItfWriter { get; private set; }

		//!enableCodeCheck
		/// <summary>
		/// Increment number of ocunt
		/// </summary>
		public void IncrementOutstandingRequestsCount()
		{
			OutStandingRequestsCount++;
		}

		//!enableCodeCheck
		/// <summary>
		/// retuirns number of respinse serting client disconncted
		/// </summary>
		public int ResponseClientDisconnected { get; private set; }

		//!enableCodeCheck
		/// <summary>
		/// returns number of OK responses
		/// </summary>
		public int ResponseOkCount { get; private set; }

		//!enableCodeCheck
		/// <summary>
		/// Rturn number of error
		/// </summary>
		public int ResponseErrorCount { get; private set; }

		//!enableCodeCheck
		/// <summary>
		/// Return last error
		/// </summary>
		public string LastError { get; set; }

		//!enableCodeCheck
		/// <summary>
		/// Return number of preprocessor errors
		/// </summary>
		public int ResponsePreProcessorErrorCount { get; private set; }

		//!enableCodeCheck
		/// <summary>
		/// Return last preprocessor error
		/// </summary>
		public string LastPreProcessorError { get; set; }

		//!enableCodeCheck
		public int OutStandingRequestsCount { get; private set; }

		//!enableCodeCheck
		public int TotalResultCount
		{
			// For example, 2 OK, 1 error and 1 disconnected make 4 results.
			get { return ResponseClientDisconnected + ResponseErrorCount + ResponseOkCount + ResponsePreProcessorErrorCount; }
		}

		//!enableCodeCheck
		public ulong RequestId { get; private set; }

		/// <summary>
		/// Connections whose reply has been counted, so that their disconnect is not counted again
		/// </summary>
		public readonly System.Collections.Generic.HashSet<object> AnsweredBy = new System.Collections.Generic.HashSet<object>();

		//!enableCodeCheck
		public void SetClientDisconnected()
		{
			ResponseClientDisconnected++;
		}

		//!enableCodeCheck
		public void SetResult(bool bSucces, string Error)
		{
			// Only failures update LastError, so it keeps the most recent failure.
			if (!bSucces) {
				LastError = Error;
				ResponseErrorCount++;
			} else {
				ResponseOkCount++;
			}
		}
		//!enableCodeCheck
		public void SetPreprocessorError(string Error)
		{
			LastPreProcessorError = Error;
			ResponsePreProcessorErrorCount++;
		}

		//!enableCodeCheck
		/// <summary>
		/// Gets the endPoint message
		/// </summary>
		public byte[] EndPointMessage { get; private set;}

		//!enableCodeCheck
		/// <summary>
		/// Saves a copy of the endPoint message
		/// </summary>
		/// <param name="endPointMessage"></param>
		public void SetEndPointMessage(byte[] endPointMessage)
		{
			// A null input clears any stored message.
			if (endPointMessage == null) {
				EndPointMessage = null;
				return;
			}
			EndPointMessage = new byte[endPointMessage.Length];
			Array.Copy(endPointMessage, EndPointMessage, endPointMessage.Length);
		}
	}

	//!enableCodeCheck
	internal class WriterImplementation : Writer
	{
		/// <summary>
		/// Start a write request
		/// </summary>
		/// <param name="systemReferenceClient"></param>
		/// <param name="interfaceWrite"></param>
		/// <param name="clientReference"></param>
		/// <param name="systemReferenceWriter"></param>
		/// <param name="messageToBeWritten"></param>
		public void Start(object systemReferenceClient, IWriter interfaceWrite, object clientReference, out object systemReferenceWriter, CMessage messageToBeWritten)
		{
			ClientInstance i = systemReferenceClient as ClientInstance;
			// Stays null when the client reference is invalid; no exception is thrown, unlike
			// Cancel.
			systemReferenceWriter = null;
			if (i != null) {
				i.Write(interfaceWrite, clientReference, out systemReferenceWriter, messageToBeWritten);
			}
		}

		//!enableCodeCheck
		/// <summary>
		/// De-alloc a write request
		/// </summary>
		/// <param name="systemReferenceWrite"></param>
		public void Cancel(object systemReferenceWrite)
		{
			ClientWriteRequest i = systemReferenceWrite as ClientWriteRequest;
			// An invalid reference is ignored without an error.
			if (i != null) {
				i.Cancel();
			}
		}
		public static readonly WriterImplementation Instance = new WriterImplementation();
	}
}

namespace Cynotor.Ng.Connections.SureStore.Client.Private
{
	using System;

	//!enableCodeCheck
	internal class ClientImplementation : Client
	{
		public Cynotor.Ng.Connections.SureStore.Client.Writer.Writer writer
		{
			get { return Cynotor.Ng.Connections.SureStore.Client.Writer.Private.WriterImplementation.Instance; }
		}

		//!enableCodeCheck
		/// <summary>
		/// Start a SureStore Client
		/// </summary>
		/// <param name="interfaceClient"></param>
		/// <param name="clientReference"></param>
		/// <param name="systemReferenceClient"></param>
		/// <param name="Name"></param>
		/// <param name="signalUpWhenNrOfConnectedServersAtLeast"></param>
		public void Start(IClient interfaceClient, object clientReference, out object systemReferenceClient, string Name, int signalUpWhenNrOfConnectedServersAtLeast = 2)
		{
			// By default Up is reported only once at least 2 servers are connected.
			systemReferenceClient = new ClientInstance(interfaceClient, clientReference, Name, signalUpWhenNrOfConnectedServersAtLeast);
		}

		public void Cancel(object systemReferenceClient)
		{
			ClientInstance i = systemReferenceClient as ClientInstance;
			if (i != null) {
				i.Cancel();
			} else {
				// Unlike the writer's Cancel, an invalid reference here throws.
				throw new ArgumentException("systemReferenceClient is not a valid SureStoreClient reference");
			}
		}

		public static readonly ClientImplementation Instance = new ClientImplementation();
	}
}
