using System;
using System.Net.Sockets;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections.SureStore.Private;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.SureStore.Server.Private
{
    //!enableCodeCheck
    /// <summary>
    /// Defines a connection on the server side
    /// </summary>
    internal class ConnectionInstance
    {
        /// <summary>
        /// System reference to the connection
        /// </summary>
        private object _SystemReferenceConnection;

        /// <summary>
        /// Constructs a new ConnectionInstance
        /// </summary>
        /// <param name="systemReferenceConnection">The system refence</param>
        /// <param name="id">The MessageId parsed by the rx</param>
        public ConnectionInstance(object systemReferenceConnection, ulong id)
        {
            // Kept so the reply can go back on the connection the request came in on, even when
            // the store completes later.
            this._SystemReferenceConnection = systemReferenceConnection;
            // Echoed in the response so the client can pair each reply with its request, since
            // replies can come back out of order.
            this.Id = id;
        }

        /// <summary>
        /// Sends the response to the server
        /// </summary>
        /// <param name="buffer">The data for the response nessage</param>
        /// <param name="bufferlength">The buffer length</param>
        public void Send(byte[] buffer, int bufferlength)
        {
            // Always sends from offset 0, so buffer must hold the encoded frame at its start.
            cynotor.ng.connections.configured.connection.Send(_SystemReferenceConnection, buffer, 0, bufferlength);
        }

        /// <summary>
        /// The id to be used in the response message
        /// </summary>
        public ulong Id;
    }

    //!enableCodeCheck
    /// <summary>
    /// Actual implementation of the SureStore.Server
    /// </summary>
    /// 
    internal class ServerImplementation : Server
    {
        /// <summary>
        /// Instance of the SureStore.Server.Reader
        /// </summary>
        /// 
        public Reader.Reader reader 
        {
            get { return Reader.Private.ReaderImplementation.Instance;}
        }

        /// <summary>
        /// Called by SureStore.Server, creates and returns SystemReference to a
        /// Private.ServerInstance<TMessage>
        /// </summary>
        /// <typeparam name="TMessage">Message type</typeparam>
        /// <param name="Name">Name of server instance</param>
        /// <param name="systemReferenceServer">The system reference to the
        /// created instance</param>
        /// <param name="interfaceConnectionStatus">The status interface for the
        /// Temporary signall OK/Down</param>
        /// <param name="clientReference">Client reference forwarded to the
        /// status interface</param>
        public void Start<TMessage>(string name, out 
            object systemReferenceServer,
            IConnectionStatus interfaceConnectionStatus,
            object clientReference) where TMessage : 
            CMessage, new()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer)) {
                // The returned object is both the store owner and the connection handler; Cancel
                // and the reader's Start later cast it back.
                systemReferenceServer = new ServerInstance<TMessage>(name, 
                    interfaceConnectionStatus, clientReference);
            }
        }

        /// <summary>
        /// Called by SureStore.Server, creates and returns SystemReference to a
        /// Private.ServerInstance<TMessage>
        /// </summary>
        /// <typeparam name="TMessageIn">Incoming message type</typeparam>
        /// <typeparam name="TMessageOut">Outgoing message type</typeparam>
        /// <param name="interfaceServerPreProcess">Interface for pre process of
        /// incoming messages</param>
        /// <param name="Name">Name of server instance</param>
        /// <param name="systemReferenceServer">The system reference to the
        /// created instance</param>
        /// <param name="interfaceConnectionStatus">The status interface for the
        /// Temporary signall OK/Down</param>
        /// <param name="clientReference">Client reference forwarded to the
        /// status interface</param>
        public void Start<TMessageIn, TMessageOut>(IServer<TMessageIn, 
            TMessageOut> interfaceServerPreProcess, string name, out object
            systemReferenceServer, IConnectionStatus interfaceConnectionStatus, 
            object clientReference)
            where TMessageIn : CMessage, new()
            where TMessageOut : CMessage, new()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer)) {
                // This instance decodes TMessageIn but stores TMessageOut, so readers of it must
                // use TMessageOut.
                systemReferenceServer = 
                    new ServerInstance<TMessageIn, TMessageOut>(interfaceServerPreProcess, name,
                    interfaceConnectionStatus, clientReference);
            }
        }

        /// <summary>
        /// Cancels and removes the SureStore.Server
        /// </summary>
        /// <param name="systemReferenceServer">System reference to the
        /// ServerInstance</param>
        public void Cancel(object systemReferenceServer)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer)) {
                // Casting to the non-generic base lets one Cancel handle servers of any message
                // type.
                ServerInstance instance = systemReferenceServer 
                    as ServerInstance;
                if (instance != null) {
                    // CancelAndDestroy comes from the stoppable base and is not defined in this
                    // file.
                    instance.CancelAndDestroy();
                } else {
                    throw new ArgumentException(
                        "systemReferenceServer is not a valid SureStore Server reference");
                }
            }
        }
        /// <summary>
        /// Instance of the actual Implementatin of the
        /// SureStore.Server
        /// </summary>
        public static readonly ServerImplementation Instance = 
            new ServerImplementation();
    }

    /// <summary>
    /// Actual implementation of the SureStore.server with PreProcess.
    /// </summary>
    /// <typeparam name="TMessageIn">The messagetype that is sent through SureStore.Client interface</typeparam>
    /// <typeparam name="TMessageOut">The messagetype that it is stored in SureStore</typeparam>
    internal class ServerInstance<TMessageIn, TMessageOut> : ServerInstance<TMessageOut>
        where TMessageIn : CMessage, new()
        where TMessageOut : CMessage, new()
    {
        /// <summary>
        /// The preprocessor interface reference
        /// </summary>
        private IServer<TMessageIn, TMessageOut> _Itf;

        /// <summary>
        /// Constructs a new ServerInstance
        /// </summary>
        /// <param name="interfaceServerPreProcess">The preprocessor interface</param>
        /// <param name="Name">Name of the instance</param>
        /// <param name="interfaceConnectionStatus">The status interface for the Temporary signall OK/Down </param>
        /// <param name="clientReference">Client reference forwarded to the status interface</param>
        public ServerInstance(IServer<TMessageIn, TMessageOut> interfaceServerPreProcess, string name, 
            IConnectionStatus interfaceConnectionStatus, object clientReference)
            : base(name, interfaceConnectionStatus, clientReference)
        {
            // Called once per request before anything is stored; a false result stops the save.
            _Itf = interfaceServerPreProcess;
        }

        /// <summary>
        /// Called by the TCP connection managemant when data arrives or a connection is closed
        /// </summary>
        /// <param name="systemReferenceConnection">System reference to the connection</param>
        /// <param name="data">Data byte array</param>
        /// <param name="offset">Offset in byte array</param>
        /// <param name="count">Number of data in byte array</param>
        public override void RxdData(object systemReferenceConnection, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                // Resolved up front so the log lines below can name the peer.
                var remoteEP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
                // decode
                if (!SureStoreMes.Decode(data, offset, count)) {
                    cynotor.ng.logtrace.Log("Server:[{0}] Could not decode message from server {1}", Name, remoteEP);
                    // Undecodable frames are dropped with no reply, so the client gets no response
                    // for them.
                    return;
                }
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreServer, "Inb message", SureStoreMes.ToString());

                // Check message content
                if ((!SureStoreMes.ieMessageTypeAndId.Present) || 
                    (!SureStoreMes.ieSaveRequestData.Present) || 
                    (SureStoreMes.ieMessageTypeAndId.Messagetype.Value != 
                    SureStoreMessage.MessageTypes.SaveDataRequest)) {
                    // Only SaveDataRequest frames that carry both the type/id and data IEs are
                    // accepted; anything else is logged and dropped without a reply.
                    cynotor.ng.logtrace.Log("Server:[{0}] Message {1} is lacking mandatory IE's or contains invalid messagetype from server {2}", Name, 
                        SureStoreMes.ToString(), remoteEP);
                    return;
                }
                ConnectionInstance connection =
                    new ConnectionInstance(systemReferenceConnection, SureStoreMes.ieMessageTypeAndId.MessageId.Value);
                TMessageIn msgIn = new TMessageIn();
                // Stays null unless the preprocessor sets it; the code below then falls back to an
                // empty message.
                TMessageOut msgOut = default(TMessageOut);
                msgIn.Decode(SureStoreMes.ieSaveRequestData.EndpointMessage); 
                // let the user decide the response, continue with writing if response is true
                try {
                    byte[] PreProcessedMessage = null;
                    string PreProcessErrorString;
                    // On false, the shared SureStoreMes is cleared and reused as the reply, so the
                    // request data decoded above is no longer available after this.
                    if (!_Itf.IServer_PreProcess(msgIn, out msgOut, out PreProcessErrorString, out PreProcessedMessage)) {
                        SureStoreMes.Clear();
                        SureStoreMes.ieMessageTypeAndId.Present = true;
                        SureStoreMes.ieMessageTypeAndId.Messagetype.Value =
                            SureStoreMessage.MessageTypes.SaveDataPreProcessingFailed;
                        SureStoreMes.ieMessageTypeAndId.MessageId.Value =
                            connection.Id;
                        SureStoreMes.ieSaveResult.Present = true;
                        SureStoreMes.ieSaveResult.Ok.Value = false;
                        SureStoreMes.ieSaveResult.Error.Value = PreProcessErrorString;
                        // The preprocessor can return replacement data, which goes back to the
                        // client inside the failure reply.
                        if (PreProcessedMessage != null) {
                            SureStoreMes.ieSaveRequestData.Present = true;
                            SureStoreMes.ieSaveRequestData.EndpointMessage.Value = 
                                PreProcessedMessage;
                        }
                        SureStoreMes.Encode();
                        connection.Send(SureStoreMes.EncodedBuffer, SureStoreMes.EncodedBufferSize);
                        // Returns before the in-flight count is raised, so a rejected message
                        // never holds up shutdown.
                        return;
                    }
                }
                catch (Exception ex) {
                    cynotor.ng.logtrace.Log("Server:[{0}] Preprocessing of message from server {1} failed: {2}", Name, remoteEP, ex.Message);
                    return;
                }
                // Reached only when the preprocessor returns true; an empty TMessageOut is stored if
                // none was produced.
                if (msgOut == null) {
                    msgOut = new TMessageOut();
                }
                // Raised before the write starts; IWriter_Success or IWriter_Error lowers it
                // again, so IsStopped stays false until the store answers.
                IncrementMessagesInFlight();
                object systemReferenceWriter;
                // The connection goes in as the client reference, and the write callbacks use it
                // to reply with the right id.
                cynotor.ng.storage.surestore.writer.Start<TMessageOut>(this.StoreRef, this, connection, out systemReferenceWriter, msgOut, null);
            }
        }
    }
    //!enableCodeCheck
    /// <summary>
    /// Actual implementation of the SureStore.server
    /// </summary>
    /// <typeparam name="TMessage">The message type the SureStore is configured with</typeparam>
    internal class ServerInstance<TMessage>: 
        ServerInstance,
        Storage.SureStore.Writer.IWriter<TMessage>, 
        IConnection,
        Ng.Connections.Configured.IConfigured
        where TMessage : CMessage, new() 
    {
        /// <summary>
        /// Name of instance
        /// </summary>
        private string _Name;

        /// <summary>
        /// Reference to the SureStore core
        /// </summary>
        private object _SureStoreSystemReference;

        /// <summary>
        /// The SureStore message
        /// </summary>
        private SureStoreMessage _SureStoreMessage;

        /// <summary>
        /// The actual message content
        /// </summary>
        private TMessage _TMessage;

        /// <summary>
        /// The ConnectionStatus interface to deliver the TempUp/TempDown status
        /// </summary>
        private IConnectionStatus _ItfConnectionStatus;

        /// <summary>
        /// Constructs a new ServerInstance
        /// </summary>
        /// <param name="Name">Name of the instance</param>
        public ServerInstance(string name, IConnectionStatus interfaceConnectionStatus, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                _Name = name;
                // One message object is shared by every connection and request; decode and reply
                // both overwrite it.
                _SureStoreMessage = new SureStoreMessage();
                _TMessage = new TMessage();
                _ConnectionCount = 0;
                _ItfConnectionStatus = interfaceConnectionStatus;
                _ClientReference = clientReference;
                // The store is opened before registering for connections, so StoreRef is set
                // before any data can arrive.
                cynotor.ng.storage.surestore.Start<TMessage>(name, out _SureStoreSystemReference,
                    this, null, false, 5, false);
                // Register a trigger for global connection status
                cynotor.ng.connections.configured.Start(this, clientReference, out _SystemReferenceRegistration, _Name);
            }
        }

        /// <summary>
        /// Cancels and dellocates this instance
        /// </summary>
        public override void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                if (_SureStoreSystemReference != null) {
                    // Unregisters before the store closes so no new data reaches a closed store;
                    // the null check makes a repeat Cancel do nothing.
                    cynotor.ng.connections.configured.Cancel(ref _SystemReferenceRegistration);
                    cynotor.ng.storage.surestore.Cancel(_SureStoreSystemReference);
                    _SureStoreSystemReference = null;
                }
                // Once this is cleared, later connects and disconnects no longer report Up or
                // Down.
                _ItfConnectionStatus = null;
            }
        }

        /// <summary>
        /// Stops this instance
        /// </summary>
        public override void Stop()
        {
            this.Cancel();
        }

        /// <summary>
        /// Grabs the SureStore server instance name
        /// </summary>
        /// <returns>SureStore server instance name</returns>
        public override string InstanceName
        {
                   get { return "SureStoreServer[" + _Name + "]"; }
        }

        /// <summary>
        /// Called by the connection management when a new TCP frame has been received
        /// </summary>
        /// <param name="systemReferenceConnection">System refernce to the connection</param>
        /// <param name="data">byte array</param>
        /// <param name="offset">Offset in array</param>
        /// <param name="count">Number of data bytes in byte array, start from offset</param>
        public override void RxdData(object systemReferenceConnection, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                var remoteEP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
                // decode message
                if (!_SureStoreMessage.Decode(data, offset, count)) {
                    cynotor.ng.logtrace.Log("Server:[{0}] Could not decode message from client {1}", _Name, remoteEP);
                    return;
                }
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreServer, "Inb message", _SureStoreMessage.ToString());

                // Check message content sanity
                if ((!_SureStoreMessage.ieMessageTypeAndId.Present) || 
                    (!_SureStoreMessage.ieSaveRequestData.Present) ||
                    (_SureStoreMessage.ieMessageTypeAndId.Messagetype.Value != 
                    SureStoreMessage.MessageTypes.SaveDataRequest)) {
                    cynotor.ng.logtrace.Log("Server:[{0}] Message {1} is lacking mandatory IE's or contains invalid messagetype from server {2}", _Name, 
                        _SureStoreMessage.ToString(), remoteEP);
                    return;
                }
                ConnectionInstance connection = 
                    new ConnectionInstance(systemReferenceConnection, _SureStoreMessage.ieMessageTypeAndId.MessageId.Value);
                // Decodes into the shared _TMessage, so MessageOut holds the most recently
                // received message, not necessarily the one that was stored last.
                _TMessage.Decode(_SureStoreMessage.ieSaveRequestData.EndpointMessage);
                // write the received data to SureStore
                IncrementMessagesInFlight();
                object systemReferenceWriter;
                cynotor.ng.storage.surestore.writer.Start<TMessage>(_SureStoreSystemReference, 
                    this, connection, out systemReferenceWriter, _TMessage, null);
            }
        }

        /// <summary>
        /// Called by the SureStore core when a message has been stored (to each
        /// subscribing client)
        /// </summary>
        /// <param name="systemReferenceWriter"></param>
        /// <param name="clientReference"></param>
        void Storage.SureStore.Writer.IWriter<TMessage>.IWriter_Success(object systemReferenceWriter, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                ConnectionInstance connection = clientReference 
                    as ConnectionInstance;
                // Reuses the shared message for the reply, which overwrites any request still held
                // in it.
                _SureStoreMessage.Clear();
                _SureStoreMessage.ieMessageTypeAndId.Present = true;
                _SureStoreMessage.ieMessageTypeAndId.Messagetype.Value = 
                    SureStoreMessage.MessageTypes.SaveDataResponse;
                _SureStoreMessage.ieMessageTypeAndId.MessageId.Value = 
                    connection.Id;
                _SureStoreMessage.ieSaveResult.Present = true;
                _SureStoreMessage.ieSaveResult.Ok.Value = true;
                _SureStoreMessage.Encode();
                // A send failure, such as a closed client, is ignored so the in-flight count below
                // is still lowered.
                try {
                    connection.Send(_SureStoreMessage.EncodedBuffer, 
                        _SureStoreMessage.EncodedBufferSize);
                }
                catch {
                }
                // Always runs, so every started write is counted down once.
                DecrementMessagesInFlight();
            }
        }

        /// <summary>
        /// Called by the SureStore core when an error happened during store of
        /// the incoming message
        /// </summary>
        /// <param name="systemReferenceWriter"></param>
        /// <param name="clientReference"></param>
        /// <param name="Message"></param>
        /// <param name="description"></param>
        void Storage.SureStore.Writer.IWriter<TMessage>.IWriter_Error(
            object
            systemReferenceWriter, object clientReference, TMessage Message,
            string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                ConnectionInstance connection = clientReference
                    as ConnectionInstance;
                _SureStoreMessage.Clear();
                _SureStoreMessage.ieMessageTypeAndId.Present = true;
                _SureStoreMessage.ieMessageTypeAndId.Messagetype.Value = 
                    SureStoreMessage.MessageTypes.SaveDataResponse;
                _SureStoreMessage.ieMessageTypeAndId.MessageId.Value = 
                    connection.Id;
                _SureStoreMessage.ieSaveResult.Present = true;
                _SureStoreMessage.ieSaveResult.Ok.Value = false;
                // The store's error text goes to the client unchanged, with Ok set to false.
                _SureStoreMessage.ieSaveResult.Error.Value = description;
                _SureStoreMessage.Encode();
                try 
                {
                    connection.Send(_SureStoreMessage.EncodedBuffer, _SureStoreMessage.EncodedBufferSize);
                }
                catch {}
                // Lowered even if the send failed, mirroring IWriter_Success.
                DecrementMessagesInFlight();
            }
        }

        object _SystemReferenceRegistration;
        object _ClientReference;
        /// <summary>
        /// Number of connected peers; Up is reported on 0 to 1 and Down on 1 to 0.
        /// </summary>
        int _ConnectionCount;
        /// <summary>
        /// Called by connection management when the global connection change OK/Down (to at least one client) has happened
        /// </summary>
        /// <param name="systemReferenceConfigured">SystemReferenceConfigured</param>
        /// <param name="clientReferenceServer">ClientReferenceServer</param>
        /// <param name="systemReferenceConnection">SystemReferenceConnection</param>
        /// <param name="interfaceConnection">InterfaceConnection</param>
        /// <param name="clientReferenceConnection">ClientReferenceConnection</param>
        void Ng.Connections.Configured.IConfigured.Connected(object systemReferenceConfigured, object clientReferenceServer,
      object systemReferenceConnection, out IConnection interfaceConnection,
      ref object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                var remoteEP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreServer, "Connected", remoteEP);
                cynotor.ng.logtrace.Log("SurestoreClient has connected to:{0}", remoteEP);
                // Up is reported only for the first peer; later peers just raise the count.
                if ((_ConnectionCount == 0) && (_ItfConnectionStatus != null)) {
                    _ItfConnectionStatus.IConnectionStatus_Up(this, _ClientReference);
                }
                ++_ConnectionCount;
                // register the connection, and return this interface
                interfaceConnection = this;
            }
        }
        /// <summary>
        /// Called by connection at dataRx
        /// </summary>
        /// <param name="systemReference"></param>
        /// <param name="clientReference"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count) 
        {
            var remoteEP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReference);
            CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreServer, "Rx'd from", remoteEP);
            // Dispatches virtually, so the preprocessing subclass handles the data when that is
            // what was started.
            this.RxdData(systemReference, data, offset, count);
        }
        /// <summary>
        /// Called by connection when stopped
        /// </summary>
        /// <param name="systemReference"></param>
        /// <param name="clientReference"></param>
        /// <param name="bAbnormal"></param>
        /// <param name="abnormalReason"></param>
        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                var remoteEP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReference);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreServer, "Connected", remoteEP);
                cynotor.ng.logtrace.Log("SurestoreClient has disconnected from:{0}", remoteEP);

                // decrement number of connected clients., generate down when last client disconnects
                --_ConnectionCount;
                if ((_ConnectionCount == 0) && (_ItfConnectionStatus != null)) {
                    _ItfConnectionStatus.IConnectionStatus_Down(this, _ClientReference);
                }
            }
        }

        /// <summary>
        /// Send FCR for server side
        /// </summary>
        /// <param name="bAlarmOn"></param>
        /// <param name="Error"></param>
        private void AlarmInit(bool bAlarmOn, string Error)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer, this)) {
                // A configuration error, raised when bAlarmOn is true and closed otherwise.
                Cynotor.Ng.Fcr.StatusMessage message = new Cynotor.Ng.Fcr.StatusMessage((bAlarmOn ? Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError : Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk), Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorConfigurationError);
                // The store name is the key field, so the close matches the earlier raise.
                message.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldSureStoreName, _Name);
                if (bAlarmOn) {
                    // The description is only attached when raising the alarm.
                    message.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldErrorDescription, Error);
                }
                cynotor.ng.fcr.Send(message);
            }
        }

        /// <summary>
        /// The name of the instance
        /// </summary>
        public string Name
        {
            get 
            {
                return _Name; 
            }
        }

        //!enableCodeCheck
        /// <summary>
        /// The reference used when accessing the SureStore core
        /// </summary>
        public object StoreRef
        {
            get 
            {
                return _SureStoreSystemReference;
            }
        }

        //!enableCodeCheck
        /// <summary>
        /// The last stored message
        /// </summary>
        public TMessage MessageOut
        {
            get 
            {
                return _TMessage;
            }
        }

        /// <summary>
        /// The SureStore message
        /// </summary>
        public SureStoreMessage SureStoreMes
        {
            get 
            {
                return _SureStoreMessage;
            }
        }
    }

    /// <summary>
    /// Level200 with UserStopLevel.First sets where this server falls in the shutdown order.
    /// </summary>
    internal abstract class ServerInstance : Stoppable.Private.StoppableInstance
    {
        /// <summary>
        /// Keep track of the number of messages in send flight 
        /// </summary>
        private int _MessagesInFlight;
        /// <summary>
        /// Constructs a new StoppableInstance
        /// </summary>
        public ServerInstance() : base(Stoppable.Private.StoppableInstanceLevel.Level200, Stoppable.UserStopLevel.First)
        {
            _MessagesInFlight = 0;
        }

        protected void IncrementMessagesInFlight()
        {
            // Plain increment; the count is only reliable when receive and write callbacks never
            // run at the same time.
            ++_MessagesInFlight;
        }
        /// <summary>
        /// Inform the the status that a message has been delivered
        /// </summary>
        protected void DecrementMessagesInFlight()
        {
            --_MessagesInFlight;
        }
        public override bool IsStopped 
        {
            // Shutdown waits until every write that was started has received its success or error
            // callback.
            get { return _MessagesInFlight == 0; } 
        }

        /// <summary>
        /// Gets the status of the stop process. 
        /// </summary>
        /// <returns>Either "No Messages In Flight" or "One message in flight" or "<nrOfMessages> messages in flight" </returns>
        public override String StopStatus {
            get
            {
                // For example, 3 gives "3 messages are begin processed", and 0 or a negative count
                // gives "No messages in flight".
                if (_MessagesInFlight == 1)
                    return "1 message is being processed";
                else if (_MessagesInFlight > 0) // (_MessagesInFlight > 1)
                    return String.Format("{0} messages are begin processed", _MessagesInFlight);
                else // (_MessagesInFlight == 0)
                    return "No messages in flight";
            }
        }
        /// <summary>
        /// Each subclass decodes one frame and starts its write here.
        /// </summary>
        public abstract void RxdData(object systemReferenceConnnection, byte[] data, int offset, int count);
    }
}
