// Stands in for a VTP proxy with its PAS (proxy assignment server) behind it, the outside servers the VTP
// client (cynotor.ng.connections.vtp.client) tunnels through; not in the repository. Own small replacement on
// 003's SSL server (Raw framing) and the VTP message classes: frames are [header byte][4-byte big-endian length]
// [encoded message], header 0 = VtpClientMessage, header n = VtpSessionMessage on channel n. It answers echo
// requests, opens the PAS session, answers the PAS info request with one proxy (its own address) and ends
// sessions on request. Everything it received is kept in Received as "<header>:<message type>".
using System;
using System.Collections.Generic;
using System.Net;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Vtp.messages;

namespace VtpProxy
    {
    public class VtpProxy : Cynotor.Ng.Connections.Ssl.IServer, IConnection
        {
        private object server;
        private byte[] buffer = new byte[0];
        private readonly VtpClientMessage rx = new VtpClientMessage();
        private readonly VtpClientMessage tx = new VtpClientMessage();
        private readonly VtpSessionMessage session = new VtpSessionMessage();
        private readonly PasClientMessage pas = new PasClientMessage();
        public readonly List<string> Received = new List<string>();

        /// <summary>Listens with the named certificate; call under cynotor.ng.synchronization.</summary>
        public void Start(string certificateName, IPEndPoint endPoint)
            {
            cynotor.ng.connections.ssl.server.Start(this, null, out server, certificateName, endPoint, DataProtocol.Raw, "VtpProxy");
            }

        public void Stop()
            {
            cynotor.ng.connections.ssl.server.Cancel(ref server, true);
            }

        void Cynotor.Ng.Connections.Ssl.IServer.Connected(object s, object c, object connection, out IConnection itf, ref object reference)
            {
            buffer = new byte[0];
            itf = this;
            }

        public void Stopped(object connection, object reference, bool abnormal, string reason) { }

        public void Data(object connection, object reference, byte[] data, int offset, int count)
            {
            byte[] all = new byte[buffer.Length + count];
            Buffer.BlockCopy(buffer, 0, all, 0, buffer.Length);
            Buffer.BlockCopy(data, offset, all, buffer.Length, count);
            int pos = 0;
            while (all.Length - pos >= 5)
                {
                int length = (all[pos + 1] << 24) | (all[pos + 2] << 16) | (all[pos + 3] << 8) | all[pos + 4];
                if (all.Length - pos - 5 < length)
                    break;
                Frame(connection, all[pos], all, pos + 5, length);
                pos += 5 + length;
                }
            buffer = new byte[all.Length - pos];
            Buffer.BlockCopy(all, pos, buffer, 0, buffer.Length);
            }

        private void Frame(object connection, byte header, byte[] data, int offset, int length)
            {
            if (header != 0)
                {
                if (!session.Decode(data, offset, length))
                    return;
                Received.Add(header + ":" + session.ieMessageType.m_eMessageType.Value);
                if (session.ieMessageType.m_eMessageType.Value == VtpSessionMessage.MessageType.EMessageType.EndPointData
                    && pas.Decode(session.ieEndPointData.binData.Value, session.ieEndPointData.binData.BufferLength)
                    && pas.ieMessageType.m_eMessageType.Value == PasClientMessage.MessageType.EMessageType.PasInfoRequest)
                    {
                    pas.Clear();
                    pas.ieMessageType.Present = true;
                    pas.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoResponse;
                    pas.ieProxyList[0].Address = "127.0.0.1";
                    pas.ieProxyList[0].ServiceName = "VtpProxy";
                    pas.Encode();
                    session.Clear();
                    session.ieMessageType.Present = true;
                    session.ieMessageType.m_eMessageType = VtpSessionMessage.MessageType.EMessageType.EndPointData;
                    session.ieEndPointData.Present = true;
                    session.ieEndPointData.binData.Set(pas.EncodedBuffer, pas.EncodedBufferSize);
                    Send(connection, header, session);
                    }
                return;
                }

            if (!rx.Decode(data, offset, length))
                return;
            var type = rx.ieMessageType.m_eMessageType.Value;
            Received.Add("0:" + type);
            tx.Clear();
            tx.ieMessageType.Present = true;
            switch (type)
                {
                case VtpClientMessage.MessageType.EMessageType.EchoDataRequest:
                    tx.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.EchoDataResponse;
                    tx.ieEchoData.Present = true;
                    tx.ieEchoData.payload.Set(rx.ieEchoData.payload.Value, rx.ieEchoData.payload.BufferLength);
                    break;
                case VtpClientMessage.MessageType.EMessageType.PasServerSessionRequest:
                    tx.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionEstablished;
                    tx.ieSessionNumber.Present = true;
                    tx.ieSessionNumber.sessionNumber = rx.ieSessionNumber.sessionNumber.Value;
                    break;
                case VtpClientMessage.MessageType.EMessageType.EndSession:
                    tx.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.EndSession;
                    tx.ieSessionNumber.Present = true;
                    tx.ieSessionNumber.sessionNumber = rx.ieSessionNumber.sessionNumber.Value;
                    break;
                default:
                    return;
                }
            Send(connection, 0, tx);
            }

        private static void Send(object connection, byte header, Cynotor.Ng.Messaging.CMessage message)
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
            cynotor.ng.connections.ssl.connection.Send(connection, frame);
            }
        }
    }
