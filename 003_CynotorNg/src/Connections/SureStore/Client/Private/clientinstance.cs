/*
 * Sends each write to every connected store server, counts the answers from non-shadow servers and
 * reports one combined outcome to the writer. Connected records each server with a shadow flag
 * taken from SurestoreClientShadowConfig, resends pending requests and may raise the up signal.
 * Data routes decoded responses to the handlers, and Stopped records a disconnect against pending
 * requests and may signal down. The response and disconnect handlers end in ProcessRules, which
 * completes a request once every counted server has accounted for it and removes it from
 * _outstandingRequests. Cancel stops new writes, and the registration is cancelled once no
 * requests are left pending.
 */
using System.Collections.Generic;
using System.Linq;

using Cynotor.Ng.Connections.Configured;
using Cynotor.Ng.Connections.SureStore.Client.Writer;
using Cynotor.Ng.Connections.SureStore.Client.Writer.Private;
using Cynotor.Ng.Connections.SureStore.Private;

using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;
namespace Cynotor.Ng.Connections.SureStore.Client.Private
{
    class ClientInstance : IConfigured, IConnection
    {
        /// <summary>
        /// Starts with the client down and with the configuration-error alarm for this name
        /// cleared. The up signal waits until enough servers connect. The dictionaries are created
        /// before Start, which registers this instance as the target for connection callbacks.
        /// </summary>
        public ClientInstance(IClient interfaceClient, object clientReference, string Name, int signalUpWhenNrOfConnectedServersAtLeast)
        {
            _ItfClient = interfaceClient;
            _ClientReference = clientReference;
            _Name = Name;
            _IsCancelled = false;
            _SignalUpWhenNrOfConnectedServersAtLeast = signalUpWhenNrOfConnectedServersAtLeast;
            _State = ClientState.ClientDown;
            _ConnectedClients = new Dictionary<object, bool>();
            _outstandingRequests = new Dictionary<ulong, ClientWriteRequest>();
            _MessageId = 0;
            cynotor.ng.connections.configured.Start(this, null, out _SystemReferenceRegistration, _Name);
            AlarmInit(false, string.Empty);
        }


        /// <summary>
        /// Does not end pending requests; they still complete normally. ProcessCancelRules releases
        /// the registration right away only if none are left; otherwise the last ProcessRules call
        /// does.
        /// </summary>
        public void Cancel()
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                _IsCancelled = true;
                ProcessCancelRules();
            }
        }

        #region From ClientWriteRequest
        /// <summary>
        /// systemReferenceWriter is the request object itself, the same object the IWriter
        /// callbacks receive, so the caller can match results to writes.
        /// </summary>
        public void Write(IWriter WriteItf, object ClientReference, out object systemReferenceWriter, CMessage messageToSave)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name   ", _Name);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Request", messageToSave.ToString());

                // Ids start at 0 and rise by one for every write, including writes that fail
                // below.
                ulong ReqId = this.FetchMessageId;

                ClientWriteRequest request = new ClientWriteRequest(ReqId, ClientReference, WriteItf);
                systemReferenceWriter = request;

                // This count includes shadow connections. Both early failures are reported through
                // SendErrorThread on a pool thread instead of calling the writer directly from
                // inside Write.
                if (this._ConnectedClients.Count == 0)
                {
                    request.LastError = "Write failed because no connected servers";
                    cynotor.ng.threadpool.StartThread("SureStoreClient_SendErrorThread", () => SendErrorThread(request));
                    return;
                }

                if (this._IsCancelled)
                {
                    request.LastError = "Write failed because surestore was cancelled";
                    cynotor.ng.threadpool.StartThread("SureStoreClient_SendErrorThread", () => SendErrorThread(request));
                    return;
                }

                // SureStoreMessage.Instance is one shared object, so it is cleared before
                // building. Its encoded bytes are handed to the request through SaveMessage, and
                // every later send uses request.EncodedBuffer instead of the shared message.
                var TmpMes = SureStoreMessage.Instance;
                TmpMes.Clear();
                TmpMes.ieMessageTypeAndId.Present = true;
                TmpMes.ieMessageTypeAndId.Messagetype = SureStoreMessage.MessageTypes.SaveDataRequest;
                TmpMes.ieMessageTypeAndId.MessageId = ReqId;
                TmpMes.ieSaveRequestData.Present = true;
                // The endpoint message is encoded first and placed as the payload of the save
                // request, which is then encoded as a whole.
                messageToSave.Encode();
                TmpMes.ieSaveRequestData.EndpointMessage.Set(messageToSave.EncodedBuffer, messageToSave.EncodedBufferSize);
                TmpMes.Encode();
                request.SaveMessage(TmpMes.EncodedBuffer, TmpMes.EncodedBufferSize);
                // The request is registered before sending, so a response that arrives for ReqId
                // can find it.
                _outstandingRequests.Add(ReqId, request);
                
                // Every connection gets the bytes, but only non-shadow ones raise the number of
                // answers the request waits for. For example, two normal servers and one shadow
                // give a count of 2, and the shadow's reply is dropped in Data.
                foreach(var conn in _ConnectedClients)
                {
                    cynotor.ng.connections.configured.connection.Send(conn.Key, request.EncodedBuffer, 0, request.EncodedBuffer.Length);
                    if (!conn.Value)
                        request.IncrementOutstandingRequestsCount();
                }
            }
        }
        #endregion
        #region From IConfigured
        /// <summary>
        /// systemReferenceConnection becomes the dictionary key that Data and Stopped look up.
        /// interfaceConnection returns this instance, so those callbacks arrive here.
        /// </summary>
        void IConfigured.Connected(object systemReferenceConfigured, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                System.Net.IPEndPoint ConnectedTo = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name   ", _Name);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Server ", ConnectedTo.ToString());
                cynotor.ng.logtrace.Log("Client [{0}] server at [{1}] has connected", _Name, ConnectedTo.ToString());

                // Shadow status is fixed when the server connects; later configuration changes do
                // not alter connections already recorded.
                bool bIsShadow = SurestoreClientShadowConfig.Instance.IsShadowConnection(_Name, ConnectedTo);

                _ConnectedClients.Add(systemReferenceConnection, bIsShadow);
                interfaceConnection = this;

                // A shadow server receives copies of all pending requests but is not counted. It
                // can neither complete nor hold back a request, and it never affects the up state.
                if (bIsShadow)
                {
                    foreach (var request in _outstandingRequests.Values)
                        cynotor.ng.connections.configured.connection.Send(systemReferenceConnection, request.EncodedBuffer, 0, request.EncodedBuffer.Length);
                    return;
                }

                // The test is for equality, so with a threshold of 2 the up signal fires as the
                // second non-shadow server connects. The ClientDown check keeps it from firing
                // twice.
                if (ConnectedNonShadowClients == _SignalUpWhenNrOfConnectedServersAtLeast)
                {
                    if (_State == ClientState.ClientDown)
                    {
                        _State = ClientState.ClientUp;
                        _ItfClient.IClient_Up(this, _ClientReference, _Name);
                        cynotor.ng.logtrace.Log("Client [{0}] is signalled up because enough servers are connected", _Name);
                        AlarmClientDown(false);
                    }
                }

                // Pending requests are resent to the new server and each one's expected answer
                // count rises by one, so each now also waits for this server.
                foreach (var request in _outstandingRequests.Values)
                {
                    request.IncrementOutstandingRequestsCount();
                    cynotor.ng.connections.configured.connection.Send(systemReferenceConnection, request.EncodedBuffer, 0, request.EncodedBuffer.Length);
                }
            }
        }
        #endregion
        #region From IConnection
        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                System.Net.IPEndPoint RespondedFrom = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReference);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name   ", _Name);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Server ", RespondedFrom.ToString());

                var mes = SureStoreMessage.Instance;
                // A response missing the type/id or save-result elements is logged and dropped.
                // Its request stays pending until other answers or disconnects complete it.
                if (!mes.Decode(data, offset, count) || !mes.ieMessageTypeAndId.Present || !mes.ieSaveResult.Present)
                {
                    cynotor.ng.logtrace.Log("[{0}] A decode error occurred or missing IE's, endpoint was server at [{1}] Message:{2}", _Name, RespondedFrom.ToString(), mes.ToString());
                    return;
                }

                bool bIsShadowedClient = false;
                // A reference that is not in the dictionary leaves the flag false, so its response
                // is handled as coming from a normal server.
                this._ConnectedClients.TryGetValue(systemReference, out bIsShadowedClient);
                if (false == bIsShadowedClient)
                {
                    CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Message", mes.ToString());
                    switch (mes.ieMessageTypeAndId.Messagetype.Value)
                    {
                        case SureStoreMessage.MessageTypes.SaveDataResponse:
                            Handle_SaveDataResponse(mes, systemReference);
                            break;
                        case SureStoreMessage.MessageTypes.SaveDataPreProcessingFailed:
                            Handle_SaveDataPreProcessingFailed(mes, systemReference);
                            break;

                        default:
                            cynotor.ng.logtrace.Log("Client [{0}] received an unexpected message type [{1}]", _Name, mes.ieMessageTypeAndId.Messagetype.Value.ToString());
                            break;
                    }
                }
                else
                {
                    CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Ignored message from shadowed clientconnection:", mes.ToString());
                }
            }
        }

        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                // The connection is removed before the count test below, so
                // ConnectedNonShadowClients already leaves it out.
                System.Net.IPEndPoint DisconnectedFrom = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReference);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name   ", _Name);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Server ", DisconnectedFrom.ToString());
                cynotor.ng.logtrace.Log("Client [{0}] server at [{1}] has disconnected", _Name, DisconnectedFrom.ToString());


                bool bIsServrShadow = false;
                _ConnectedClients.TryGetValue(systemReference, out bIsServrShadow);
                _ConnectedClients.Remove(systemReference);

                // Only a non-shadow server's departure can change the state or the pending
                // requests, since shadows were never counted.
                if (bIsServrShadow == false)
                {
                    if (_State == ClientState.ClientUp)
                    {
                        // Down is signalled only when no non-shadow server remains, not when the
                        // count falls below the threshold. With a threshold of 2 and two servers,
                        // losing one keeps the client up.
                        if (ConnectedNonShadowClients == 0)
                        {
                            _State = ClientState.ClientDown;
                            _ItfClient.IClient_Down(this, _ClientReference, _Name);
                            cynotor.ng.logtrace.Log("Client [{0}] is signalled down because not enough servers are connected", _Name);
                            AlarmClientDown(true);
                        }
                    }

                    // The values are copied first, because Handle_Disconnected can remove finished
                    // requests from _outstandingRequests during the loop. A request this server has
                    // already answered has its result from it and is not counted again.
                    foreach (ClientWriteRequest req in new List<ClientWriteRequest>(_outstandingRequests.Values))
                    {
                        if (!req.AnsweredBy.Contains(systemReference))
                            Handle_Disconnected(req);
                    }
                }
            }
        }
        #endregion
        #region Alarms and Statistics
        /// <summary>
        /// Sends a status message keyed by this store name: eError with the given description when
        /// on, or eOk without a description when off.
        /// </summary>
        private void AlarmInit(bool bAlarmOn, string Error)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                var msg = new Fcr.StatusMessage(bAlarmOn ? Fcr.StatusInterfaceData.EErrorType.eError : Fcr.StatusInterfaceData.EErrorType.eOk,
                                                            Fcr.StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldSureStoreName, _Name);
                if (bAlarmOn)
                    msg.AddField(Fcr.StatusInterfaceData.EField.eFieldErrorDescription, Error);
                cynotor.ng.fcr.Send(msg);
            }
        }

        /// <summary>
        /// Sends the alarm that too few servers are connected, or clears it.
        /// </summary>
        void AlarmClientDown(bool bClientDown)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                var msg = new Fcr.StatusMessage(bClientDown ? Fcr.StatusInterfaceData.EErrorType.eError : Fcr.StatusInterfaceData.EErrorType.eOk,
                    Fcr.StatusInterfaceData.EError.eErrorSureStoreClient);
                msg.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldSureStoreName, _Name);
                // The description quotes the threshold, so it reads, for example, "Expecting at
                // least:2 surestore servers to be connected".
                if (bClientDown)
                    msg.AddField(Fcr.StatusInterfaceData.EField.eFieldErrorDescription, string.Format("Expecting at least:{0} surestore servers to be connected", _SignalUpWhenNrOfConnectedServersAtLeast));
                cynotor.ng.fcr.Send(msg);
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Records the disconnect as the request's result from that server, then checks whether
        /// that was the last result needed.
        /// </summary>
        private void Handle_Disconnected(ClientWriteRequest request)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name    ", _Name);
                request.SetClientDisconnected();
                ProcessRules(request);
            }
        }

        private void Handle_SaveDataResponse(SureStoreMessage mes, object systemReference)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name    ", _Name);
                ClientWriteRequest request;
                // A response whose id is no longer pending, such as one that arrives after its
                // request completed, is ignored.
                if (!_outstandingRequests.TryGetValue(mes.ieMessageTypeAndId.MessageId.Value, out request))
                {
                    return;
                }

                request.SetResult(mes.ieSaveResult.Ok.Value, mes.ieSaveResult.Error.Value);
                // AnsweredBy records the server, so a later disconnect of that server is not
                // counted as a second result.
                request.AnsweredBy.Add(systemReference);

                // When the server returns an endpoint message, it is kept so that IWriter_Ok can
                // pass it on.
                if (mes.ieSaveRequestData.Present)
                    request.SetEndPointMessage(mes.ieSaveRequestData.EndpointMessage.Value);

                ProcessRules(request);
            }
        }

        private void Handle_SaveDataPreProcessingFailed(SureStoreMessage mes, object systemReference)
        {
            using (var LTraceFuncMgr = CLogTrace.FwFunctionEntry(Activity.SureStoreClient, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SureStoreClient, "Name    ", _Name);
                ClientWriteRequest request;
                if (!_outstandingRequests.TryGetValue(mes.ieMessageTypeAndId.MessageId.Value, out request))
                {
                    return;
                }

                // Stored as a pre-processing error, which ProcessRules ranks between OK and a
                // plain error.
                request.SetPreprocessorError(mes.ieSaveResult.Error.Value);
                request.AnsweredBy.Add(systemReference);

                ProcessRules(request);
            }
        }
        #endregion
        #region Rules after response received
        /// <summary>
        /// Nothing happens until the result total equals the number of answers expected. The
        /// outcome then follows a fixed priority: one OK is enough for IWriter_Ok even if others
        /// failed, a pre-processing error beats a plain error, and when every result was a
        /// disconnect the writer gets a fixed message. For example, results OK, error and
        /// disconnect give IWriter_Ok.
        /// </summary>
        private void ProcessRules(ClientWriteRequest request)
        {
            if (request.OutStandingRequestsCount == request.TotalResultCount)
            {
                // got return from all outstandings
                if (request.ItfWriter != null)
                {
                    if (request.ResponseOkCount > 0)
                    {
                        request.ItfWriter.IWriter_Ok(request, request.ClientReference, request.EndPointMessage);
                    }
                    else if (request.ResponsePreProcessorErrorCount > 0)
                    {
                        request.ItfWriter.IWriter_ServerPreProcessingError(request, request.ClientReference, request.LastPreProcessorError);
                    }
                    else if (request.ResponseErrorCount > 0)
                    {
                        request.ItfWriter.IWriter_Error(request, request.ClientReference, request.LastError);
                    }
                    else
                    {
                        request.ItfWriter.IWriter_Error(request, request.ClientReference, "All clients disconnected before responding");
                    }
                }
                // The request is removed even when ItfWriter is null. The cancel check runs
                // afterwards, so a cancelled instance is released together with its last request.
                _outstandingRequests.Remove(request.RequestId);
                ProcessCancelRules();
            }
        }
        #endregion

        private  ulong FetchMessageId
        {
            // The post-increment returns the current value and then advances the counter.
            get { return _MessageId++; }
        }

        private void ProcessCancelRules()
        {
            // The registration is released only after Cancel has been called and every pending
            // request has completed.
            if (_IsCancelled && 
                _outstandingRequests.Count == 0 &&
                this._SystemReferenceRegistration != null)
            {
                cynotor.ng.connections.configured.Cancel(ref _SystemReferenceRegistration);
            }
        }


        /// <summary>
        /// Counts only connections whose flag is false, which drives both the up and the down
        /// decisions.
        /// </summary>
        int ConnectedNonShadowClients
        {
            get 
            {
                int nr = 0;
                foreach (bool bIsShadowClient in _ConnectedClients.Values)
                {
                    if (false == bIsShadowClient)
                        ++nr;
                }
                return nr;
            }
        }

        /// <summary>
        /// Runs on a pool thread and takes the shared synchronization lock before calling the
        /// writer with the stored error.
        /// </summary>
        void SendErrorThread(ClientWriteRequest failedrequest)
        {
            lock (cynotor.ng.synchronization)
            {
                if (failedrequest.ItfWriter != null)
                {
                    failedrequest.ItfWriter.IWriter_Error(failedrequest, failedrequest.ClientReference, failedrequest.LastError);
                }
            }
        }

        #region Members
        enum ClientState { ClientUp, ClientDown }

        IClient _ItfClient;
        object _ClientReference;
        string _Name;
        int _SignalUpWhenNrOfConnectedServersAtLeast;
        /// <summary>
        /// Starts as ClientDown and changes only in Connected and Stopped.
        /// </summary>
        ClientState _State;
        /// <summary>
        /// key=system reference to connection, value=true if connection is a shadow (secondary validation) server
        /// </summary>
        Dictionary<object, bool> _ConnectedClients;
        /// <summary>
        /// messageid chosen by client to identify its own writerequests
        /// </summary>
        ulong _MessageId;
        /// <summary>
        /// requests waiting for response
        /// </summary>
        Dictionary<ulong, ClientWriteRequest> _outstandingRequests;
        /// <summary>
        /// if true, clientinstance will reject any new writeTransaction with error.
        /// And when all active transactions have been responded to, instance will be destroyed
        /// </summary>
        bool _IsCancelled;
        /// <summary>
        /// system reference returned by start function
        /// </summary>
        object _SystemReferenceRegistration;

        

        #endregion  
    }
}
