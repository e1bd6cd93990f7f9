using System;
using System.Timers;
using System.Diagnostics;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    // <summary>
    // 
    // This class is a component of a Vtp provider. It encapsulates the actual transport 
    // connectivity (VTP session with Ngx/Pas) for one session (either a RTP session or one Message/Data 
    // transport session).
    //
    // The class provides also the logic to establish the logic VTP session between Pasclient/Pas and Ngx.
    // The VTP establishment is the first step of a VTP session. 
    // It is started with the Ngx sends a VTP.SESSION message indicating the channel, type and type of session.
    // Pas client will return a VTP.SESSION message indicating Accepted or Error.
    // Ngx can stop the session with a VTP.SESSION message with Stop.
    // The class also supports cancellation of the setup by the client. In this case the Pas client will send
    // a VTP.SESSION message with Cancel inidcation. This message is for the Ngx transparently forwarded from Pas to
    // TCP application.
    // </summary>

    public abstract class VtpSession
    {
        // <summary>
        // Vtp client provider reference
        // </summary>
        // 
        public VtpPrivate VtpPrivate { get; private set; }

        // <summary>
        // Vtp client protocol handling entity
        // </summary>
        // 
        public VtpClientProtocol VtpClientProtocol { get { return VtpPrivate.VtpClientProtocol; } }
        // <summary>
        // Connection reference, handed up in connect indication
        // </summary>
        // 
        public object ConnectionReference { get { return VtpPrivate.ConnectionReference; } }

        // <summary>
        // Channel, allocated by Service APIMUX (FTc) at connect
        // </summary>
        // 
        public ChannelInfo Channel { get; private set; }

        // <summary>
        // Session interface implementation used by this instance
        // </summary>
        // 
        private IVtpSession _VtpSessionItf;

        // <summary>
        // Indication defining if encrypion od text messages is required for the vtp session
        // Data message (end user data) is not encrypted by the messages transport protocol, 
        // the data (user) protocol must provide this, if required (e g HTTP).
        // Text session controll protocols however may contain sensitive data that should be protected.
        // 
        // </summary>
        private bool _EncryptionRequired;

        // <summary>
        // Indication that vtp channel creation has succeeded
        // </summary>
        // 
        public abstract void vtpSessionConnected();

        // <summary>
        // Indication that the connection establishment is REFUSED
        // </summary>
        // 
        public abstract void vtpSessionConnectRefused();
        // <summary>
        // Indication that the that connection establishment has FAILED
        // </summary>
        // 
        public abstract void vtpSessionConnectError(string error);

        // <summary>
        // Handle the creation of te session.
        // </summary>
        // <params name="endpointAddress">In: optional endpoint address</params>
        // <params name="endpointPort">In: optional endpoint port</params>
        // Returns: Session created
        // 
        protected abstract ChannelInfo createSession(string endpointAddress, int? endpointPort);

        // <summary>
        // Constructor, create a session instance
        // </summary>
        // <params name="VtpPrivate">Client provider reference</params>
        // <params name="VtpSessionItf">Session interface implementation to be used by instance</params>
        // <params name="EncryptionRequired">Boolean, true = encrypt protected text (session control) messages</params>
        // 
        protected VtpSession(VtpPrivate vtpPrivate, IVtpSession vtpSessionItf, bool encryptionRequired)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                VtpPrivate = vtpPrivate;
                _VtpSessionItf = vtpSessionItf;
                _EncryptionRequired = encryptionRequired;
                // The channel is null until createVtpSession succeeds; methods that use it without
                // a check need a created session.
                Channel = null;
            }

        }

        // <summary>
        // Start the session with the VTP protocol
        // </summary>
        // Returns: True if started
        // 
        public bool createVtpSession(string endpointAddress = null, int? endpointPort = null)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // The subclass may return null when no channel can be set up; in that case nothing
                // is registered and the caller gets false.
                Channel = createSession(endpointAddress, endpointPort);
                // Channel stays null after a failed setup, so disconnectVtpSession and
                // cancelVtpSession send nothing for this instance.
                if (Channel != null)
                {
                    // Register the new session in the VTP provider
                    VtpPrivate.vtpSessionCreated(Channel, this);

                    // RTP has no connect, just call connected
                    if (Channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_RTP || Channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD)
                    {
                        // RTP channel types skip the connect exchange, so the connected indication
                        // is raised here right after registration; message and data channels get
                        // it later from the protocol.
                        vtpSessionConnected();
                    }
                    return true;
                }
                return false;
            }

        }

        // <summary>
        // Disconnect the VTP session
        // </summary>
        // 
        public void disconnectVtpSession()
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                if (Channel != null)
                {
                    // Sends a stop for the channel; no local state is changed here, and the end of
                    // the session is reported later through vtpSessionEnded.
                    VtpClientProtocol.txStopSession(Channel);
                }
            }

        }

        // <summary>
        // Cancel the session setup with the VTP protocol
        // Used to cancel a connect attempt from the client.
        // </summary>
        // 
        public virtual void cancelVtpSession()
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                if (Channel != null)
                {
                    // Sends a cancel for a setup still in progress; a session that was never
                    // created has a null Channel and sends nothing.
                    VtpClientProtocol.txCancelSession(Channel);
                }
            }
        }

        // <summary>
        // Handle received client data (non RTP)
        // </summary>
        // <params name="buffer">Real time transported data buffer</params>
        // <params name="length">Length of data</params>
        // 
        public virtual void handleData(byte[] buffer, int length)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Channel is read without a null check, so this default handler expects a session
                // that has already been created.
                cynotor.ng.logtrace.Log("handleData not implemented for session on channel {0}",
                    Channel.Channel);
            }
        }

        // <summary>
        // Handle received client RTP date - not implemented in the base class.
        // Subclasses may override.
        // </summary>
        // <params name="buffer">Real time transported data buffer</params>
        // <params name="offset">Real time transported data buffer offset</params>
        // <params name="length">Length of data</params>
        // <params name="sequenceNumber">RTP sequence number</params>
        // <params name="timestamp">RTP timestamp</params> 
        // 
        public virtual void handleRtpData(byte[] buffer, int offset, int length,
                                          short sequenceNumber, int timestamp)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.Log("handleRtpData not implemented for session on channel {0}",
                    Channel.Channel);
            }
        }

        // <summary>
        // Send a buffer of data to connected NGX side using VTP
        // </summary>
        // <params name="buffer">Real time transported data buffer</params>
        // <params name="length">Length of data</params>
        // 
        public void sendData(byte[] buffer, int length)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Only TCP channels go through the session data path that can encrypt; every
                // other channel type, RTP included, is sent as raw RTP data starting at offset 0.
                if (Channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_TCP)
                {
                    // _EncryptionRequired is passed only on this path, so data on RTP channels is
                    // never encrypted here.
                    VtpClientProtocol.sendSessionData(Channel, buffer, length, _EncryptionRequired);
                }
                else
                {
                    VtpClientProtocol.txRtpSendData(Channel, buffer, 0, length);
                }

            }

        }

        // <summary>
        // Send a pagemaker message over VTP
        // </summary>
        // <params name="message">Message</params>
        // 
        public void sendMessage(CMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Messages are sent with the same flag that sendData fills from
                // _EncryptionRequired, following the session setting.
                VtpClientProtocol.sendSessionMessage(Channel, message, _EncryptionRequired);
            }

        }

        // <summary>
        // Handle the ending of the session.
        // <params name="Reason">Reason for termination
        // </summary>
        // 
        public virtual void vtpSessionEnded(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // The session interface may be null, in which case the end of the session is only
                // logged by the entry trace.
                if (_VtpSessionItf != null)
                {
                    _VtpSessionItf.vtpSessionEnded(Channel, reason);
                }
            }
        }


    }
}
