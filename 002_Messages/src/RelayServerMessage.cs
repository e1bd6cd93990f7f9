/*
 * Defines a relay message carrying the name, application, instance, version, IP address and port
 * of a remote party, plus another message.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class RelayServerMessage : CMessage
    {
        public RemoteInformation ieRemoteInformation;

        public class RemoteInformation : CIE
        {
            public CStringField ComputerName;
            public CStringField Application;
            public CStringField Instance;
            public CStringField Version;

            public CStringField IpAddress;
            public CIntField PortNr;
        }

        public EncapsulatedMessage ieEncapsulatedMessage;

        public class EncapsulatedMessage : CIE
        {
            /// <summary>
            /// The inner message is held as raw bytes, not as typed fields.
            /// </summary>
            public CBinaryField Message;
        }
    }
}
