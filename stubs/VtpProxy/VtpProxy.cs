// Stands in for a VTP proxy with its PAS (proxy assignment server) and web gateway behind it, the outside servers
// the VTP client (cynotor.ng.connections.vtp) tunnels through; not in the repository. Own small replacement on
// 003's SSL server (Raw framing) and the VTP message classes: frames are [header byte][4-byte big-endian length]
// [encoded message], header 0 = VtpClientMessage, header n = VtpSessionMessage on channel n; an RTP channel carries
// [n][payload] towards the proxy and [n][sequence byte][payload] from it. It answers echo requests, opens the PAS
// session and answers the PAS info request with itself as the one proxy (under the service name it was started
// with) and a "vtpwebgateway" DNS record naming its own endpoint. A TCP session request to any other target is
// connected (003's TCP client) and relayed both ways; a refused target gets VtpTcpConnectionFailed with the reason.
// A TCP session to its own endpoint is the web gateway: each WebGatewayMessage URL is fetched and answered with its
// HTTP result code and body, then the session ends (with the reason when the URL answered nothing). A UDP/RTP
// session request relays the stream to and from its target as RTP packets (12-byte header). Sessions end on request
// from either side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Vtp.messages;

namespace VtpProxy
    {
    public class VtpProxy : Cynotor.Ng.Connections.Ssl.IServer, Cynotor.Ng.Connections.Tcp.IClient, IConnection
        {
        /// <summary>One session of the tunnel: a TCP target, an RTP target, the PAS or the web gateway.</summary>
        private class Session
            {
            public int Channel;
            public object Client, Connection;
            public UdpClient Udp;
            public int PayloadSize, SamplesPerFrame;
            public byte PayloadType;
            public ushort Sequence;
            public uint Timestamp;
            public bool Pas, Gateway;
            }

        private object server;
        private object tunnel;
        private IPEndPoint endPoint;
        private string serviceName;
        private byte[] buffer = new byte[0];
        private readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        private readonly VtpClientMessage rx = new VtpClientMessage();
        private readonly VtpClientMessage tx = new VtpClientMessage();
        private readonly VtpSessionMessage session = new VtpSessionMessage();
        private readonly PasClientMessage pas = new PasClientMessage();

        /// <summary>Listens with the named certificate; serviceName is the proxy's name in the client's settings. Call under cynotor.ng.synchronization.</summary>
        public void Start(string certificateName, IPEndPoint endPoint, string serviceName)
            {
            this.endPoint = endPoint;
            this.serviceName = serviceName;
            cynotor.ng.connections.ssl.server.Start(this, null, out server, certificateName, endPoint, DataProtocol.Raw, "VtpProxy");
            }

        public void Stop()
            {
            cynotor.ng.connections.ssl.server.Cancel(ref server, true);
            }

        void Cynotor.Ng.Connections.Ssl.IServer.Connected(object s, object c, object connection, out IConnection itf, ref object reference)
            {
            buffer = new byte[0];
            tunnel = connection;
            itf = this;
            }

        void Cynotor.Ng.Connections.Tcp.IClient.Success(object s, object channel, object connection, out IConnection itf, ref object reference)
            {
            sessions[(int)channel].Client = null;
            sessions[(int)channel].Connection = connection;
            itf = this;
            reference = channel;
            Answer(VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionEstablished, (int)channel, null);
            }

        void Cynotor.Ng.Connections.Tcp.IClient.Failed(object s, object channel, string description)
            {
            sessions.Remove((int)channel);
            Answer(VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionFailed, (int)channel, description);
            }

        public void Stopped(object connection, object reference, bool abnormal, string reason)
            {
            if (reference != null)
                End((int)reference, connection, null);
            else
                foreach (Session s in new List<Session>(sessions.Values))
                    Close(s);
            }

        public void Data(object connection, object reference, byte[] data, int offset, int count)
            {
            if (reference != null)
                {
                byte[] bytes = new byte[count];
                Buffer.BlockCopy(data, offset, bytes, 0, count);
                SendData((int)reference, bytes);
                return;
                }
            byte[] all = new byte[buffer.Length + count];
            Buffer.BlockCopy(buffer, 0, all, 0, buffer.Length);
            Buffer.BlockCopy(data, offset, all, buffer.Length, count);
            int pos = 0;
            Session s;
            while (all.Length - pos >= 1)
                {
                if (all[pos] != 0 && sessions.TryGetValue(all[pos], out s) && s.Udp != null)
                    {
                    if (all.Length - pos < 1 + s.PayloadSize)
                        break;
                    ToRtpTarget(s, all, pos + 1);
                    pos += 1 + s.PayloadSize;
                    continue;
                    }
                if (all.Length - pos < 5)
                    break;
                int length = (all[pos + 1] << 24) | (all[pos + 2] << 16) | (all[pos + 3] << 8) | all[pos + 4];
                if (all.Length - pos - 5 < length)
                    break;
                Frame(all[pos], all, pos + 5, length);
                pos += 5 + length;
                }
            buffer = new byte[all.Length - pos];
            Buffer.BlockCopy(all, pos, buffer, 0, buffer.Length);
            }

        private void Frame(byte header, byte[] data, int offset, int length)
            {
            Session s;
            if (header != 0)
                {
                if (!session.Decode(data, offset, length) || !sessions.TryGetValue(header, out s)
                    || (session.ieMessageType.m_eMessageType.Value != VtpSessionMessage.MessageType.EMessageType.EndPointData
                        && session.ieMessageType.m_eMessageType.Value != VtpSessionMessage.MessageType.EMessageType.EndPointDataEncryptionRequired))
                    return;
                if (s.Connection != null)
                    cynotor.ng.connections.tcp.connection.Send(s.Connection, session.ieEndPointData.binData.Value, 0, session.ieEndPointData.binData.BufferLength);
                else if (s.Gateway)
                    Fetch(s, session.ieEndPointData.binData.Value, session.ieEndPointData.binData.BufferLength);
                else if (s.Pas && pas.Decode(session.ieEndPointData.binData.Value, session.ieEndPointData.binData.BufferLength)
                    && pas.ieMessageType.m_eMessageType.Value == PasClientMessage.MessageType.EMessageType.PasInfoRequest)
                    {
                    pas.Clear();
                    pas.ieMessageType.Present = true;
                    pas.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoResponse;
                    pas.ieProxyList[0].Address = endPoint.Address.ToString();
                    pas.ieProxyList[0].ServiceName = serviceName;
                    pas.ieDnsResponse[0].Name = "vtpwebgateway";
                    pas.ieDnsResponse[0].Addresses = new Cynotor.Ng.Messaging.CIEArray<PasClientMessage.CDnsResponse.Address>();
                    pas.ieDnsResponse[0].Addresses[0].IpAddress = endPoint.Address.ToString();
                    pas.ieDnsResponse[0].Addresses[0].Port = endPoint.Port;
                    pas.Encode();
                    SendData(header, pas.EncodedBuffer, pas.EncodedBufferSize);
                    }
                return;
                }

            if (!rx.Decode(data, offset, length))
                return;
            int channel = rx.ieSessionNumber.Present ? rx.ieSessionNumber.sessionNumber.Value : 0;
            switch (rx.ieMessageType.m_eMessageType.Value)
                {
                case VtpClientMessage.MessageType.EMessageType.EchoDataRequest:
                    tx.Clear();
                    tx.ieMessageType.Present = true;
                    tx.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.EchoDataResponse;
                    tx.ieEchoData.Present = true;
                    tx.ieEchoData.payload.Set(rx.ieEchoData.payload.Value, rx.ieEchoData.payload.BufferLength);
                    Send(0, tx);
                    break;
                case VtpClientMessage.MessageType.EMessageType.PasServerSessionRequest:
                    sessions[channel] = new Session { Channel = channel, Pas = true };
                    Answer(VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionEstablished, channel, null);
                    break;
                case VtpClientMessage.MessageType.EMessageType.VtpTcpSessionRequest:
                    s = sessions[channel] = new Session { Channel = channel };
                    if (rx.ieDestinationAddress.address.Value == endPoint.Address.ToString() && rx.ieDestinationAddress.port.Value == endPoint.Port)
                        {
                        s.Gateway = true;
                        Answer(VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionEstablished, channel, null);
                        }
                    else
                        cynotor.ng.connections.tcp.client.Start(this, channel, out s.Client, rx.ieDestinationAddress.address.Value, rx.ieDestinationAddress.port.Value, DataProtocol.Raw, "VtpProxy");
                    break;
                case VtpClientMessage.MessageType.EMessageType.UdpRtpSessionRequest:
                    s = sessions[channel] = new Session { Channel = channel, Udp = new UdpClient(rx.ieDestinationAddress.address.Value, rx.ieDestinationAddress.port.Value),
                        PayloadType = rx.ieRtpSessionInfo.payloadType.Value, SamplesPerFrame = rx.ieRtpSessionInfo.frameSize.Value, PayloadSize = rx.ieRtpSessionInfo.payloadSize.Value };
                    s.Udp.BeginReceive(FromRtpTarget, s);
                    break;
                case VtpClientMessage.MessageType.EMessageType.EndSession:
                    if (sessions.TryGetValue(channel, out s))
                        {
                        Close(s);
                        Answer(VtpClientMessage.MessageType.EMessageType.EndSession, channel, null);
                        }
                    break;
                }
            }

        /// <summary>Ends a session from the proxy's side, if the link that ends (the session, its connection or socket) is still its own.</summary>
        private void End(int channel, object link, string reason)
            {
            Session s;
            if (!sessions.TryGetValue(channel, out s) || (link != s && link != s.Connection && link != s.Udp))
                return;
            Close(s);
            Answer(VtpClientMessage.MessageType.EMessageType.EndSession, channel, reason);
            }

        private void Close(Session s)
            {
            sessions.Remove(s.Channel);
            if (s.Client != null)
                cynotor.ng.connections.tcp.client.Cancel(ref s.Client);
            if (s.Connection != null)
                cynotor.ng.connections.tcp.connection.Cancel(ref s.Connection);
            if (s.Udp != null)
                s.Udp.Close();
            }

        /// <summary>An RTP packet to the target: version 2, the session's payload type, sequence, timestamp, channel as SSRC.</summary>
        private void ToRtpTarget(Session s, byte[] data, int offset)
            {
            byte[] packet = new byte[12 + s.PayloadSize];
            s.Sequence++;
            s.Timestamp += (uint)s.SamplesPerFrame;
            packet[0] = 0x80;
            packet[1] = s.PayloadType;
            packet[2] = (byte)(s.Sequence >> 8);
            packet[3] = (byte)s.Sequence;
            for (int i = 0; i < 4; i++)
                {
                packet[4 + i] = (byte)(s.Timestamp >> (24 - 8 * i));
                packet[8 + i] = (byte)(s.Channel >> (24 - 8 * i));
                }
            Buffer.BlockCopy(data, offset, packet, 12, s.PayloadSize);
            s.Udp.Send(packet, packet.Length);
            }

        /// <summary>An RTP packet of the session's payload size from the target goes to the client as [channel][sequence][payload].</summary>
        private void FromRtpTarget(IAsyncResult result)
            {
            Session s = (Session)result.AsyncState;
            IPEndPoint from = null;
            byte[] packet;
            try
                {
                packet = s.Udp.EndReceive(result, ref from);
                }
            catch (Exception e)
                {
                lock (cynotor.ng.synchronization)
                    End(s.Channel, s.Udp, e.Message);
                return;
                }
            lock (cynotor.ng.synchronization)
                {
                Session current;
                if (!sessions.TryGetValue(s.Channel, out current) || current != s)
                    return;
                if (packet.Length == 12 + s.PayloadSize)
                    {
                    byte[] frame = new byte[2 + s.PayloadSize];
                    frame[0] = (byte)s.Channel;
                    frame[1] = packet[3];
                    Buffer.BlockCopy(packet, 12, frame, 2, s.PayloadSize);
                    cynotor.ng.connections.ssl.connection.Send(tunnel, frame);
                    }
                s.Udp.BeginReceive(FromRtpTarget, s);
                }
            }

        /// <summary>Fetches the URL of a WebGatewayMessage on its own thread and answers with its result, then ends the session.</summary>
        private void Fetch(Session s, byte[] data, int length)
            {
            var request = new WebGatewayMessage();
            if (!request.Decode(data, length))
                return;
            string url = request.ieUrl.url.Value;
            new Thread(() =>
                {
                HttpWebResponse response = null;
                string error = null;
                try
                    {
                    response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
                    }
                catch (Exception e)
                    {
                    response = e is WebException ? ((WebException)e).Response as HttpWebResponse : null;
                    error = e.Message;
                    }
                var body = new MemoryStream();
                if (response != null)
                    using (response)
                        response.GetResponseStream().CopyTo(body);
                lock (cynotor.ng.synchronization)
                    {
                    if (response != null && sessions.ContainsKey(s.Channel))
                        {
                        var answer = new WebGatewayMessage();
                        answer.ieMessageType.Present = true;
                        answer.ieMessageType.m_eMessageType = WebGatewayMessage.MessageType.EMessageType.WebRequestData;
                        answer.ieHttpResultCode.Present = true;
                        answer.ieHttpResultCode.resultCode = (int)response.StatusCode;
                        answer.ieBinaryData.Present = true;
                        answer.ieBinaryData.data.Set(body.ToArray(), (int)body.Length);
                        answer.Encode();
                        SendData(s.Channel, answer.EncodedBuffer, answer.EncodedBufferSize);
                        error = null;
                        }
                    End(s.Channel, s, error);
                    }
                }).Start();
            }

        /// <summary>A VtpClientMessage of the given type for a session, with a reason when one is given.</summary>
        private void Answer(VtpClientMessage.MessageType.EMessageType type, int channel, string reason)
            {
            tx.Clear();
            tx.ieMessageType.Present = true;
            tx.ieMessageType.m_eMessageType = type;
            tx.ieSessionNumber.Present = true;
            tx.ieSessionNumber.sessionNumber = channel;
            if (reason != null)
                {
                tx.ieEndSessionReason.Present = true;
                tx.ieEndSessionReason.reasonCode = -1;
                tx.ieEndSessionReason.reason = reason;
                }
            Send(0, tx);
            }

        private void SendData(int channel, byte[] data, int length = -1)
            {
            session.Clear();
            session.ieMessageType.Present = true;
            session.ieMessageType.m_eMessageType = VtpSessionMessage.MessageType.EMessageType.EndPointData;
            session.ieEndPointData.Present = true;
            session.ieEndPointData.binData.Set(data, length < 0 ? data.Length : length);
            Send((byte)channel, session);
            }

        private void Send(byte header, Cynotor.Ng.Messaging.CMessage message)
            {
            message.Encode();
            int length = message.EncodedBufferSize;
            byte[] frame = new byte[5 + length];
            frame[0] = header;
            frame[1] = (byte)(length >> 24);
            frame[2] = (byte)(length >> 16);
            frame[3] = (byte)(length >> 8);
            frame[4] = (byte)length;
            Buffer.BlockCopy(message.EncodedBuffer, 0, frame, 5, length);
            cynotor.ng.connections.ssl.connection.Send(tunnel, frame);
            }
        }
    }
