using System;
using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;

namespace Messages
{
    /// <summary>
    /// This Message is used to communicate with the Orchestrator.
    /// </summary>
    public class OrchestratorMessage : CMessage
    {
        /// <summary>
        /// The session branch of the message, holding the register and relay actions.
        /// </summary>
        public SessionMessage ieSessionMessage;
        ///<summary>
        /// This IE contains session related messages.
        ///</summary>
        public class SessionMessage : CIE
        {
            public Register ieRegister;
            ///<summary>
            /// This IE registers the client in the session on the orchestrator. It is used as the first actio that a client sends when it connects to the orchestrator.
            ///</summary>
            public class Register : CIE
            {
                /// <summary>
                /// Names the logical session the client joins; later relays address clients by this
                /// identifier.
                /// </summary>
                public CStringField sessionIdentifier;
            }
            public Relay ieRelay;
            ///<summary>
            /// This IE is used to relay a message from one client to another. 
            ///</summary>
            public class Relay : CIE
            {
                ///<summary>
                /// This is the (logically defined) session that contains the client that should receive the message.
                ///</summary>
                public CStringField sessionIdentifier;
                ///<summary>
                /// This is the (logically defined) session, within the session, that identifies the actual client that should receive the message.
                ///</summary>
                public CStringField subSessionIdentifier;
                /// <summary>
                /// The relayed payload carried as JSON text; the orchestrator forwards it without a
                /// typed schema.
                /// </summary>
                public CStringField jsonMessage;
                public Signals ieSignals;
                ///<summary>
                /// This IE is used to relay the signals of the relayed message. In case the relaying went OK, the signals will be transfered. In case of an error, an error will be returned, rewuesting the client to retrz the message.
                ///</summary>
                public class Signals : CIE
                {
                    /// <summary>
                    /// Signal state transferred back from the relayed message when relaying
                    /// succeeded.
                    /// </summary>
                    public CBoolField stopped;
                    /// <summary>
                    /// Present when relaying failed, so the client can retry the message.
                    /// </summary>
                    public Exception exception;
                    public class Exception : CIE
                    {
                        public CStringField message;
                    };
                };
            };
        };
        public SynchronisationMessage ieSynchronisationMessage;
        ///<summary>
        /// This IE contains message related to synchronisation of resources.
        ///</summary>
        public class SynchronisationMessage : CIE
        {
            /// <summary>
            /// One IE serves claiming, releasing and querying a resource, depending on the request
            /// sent.
            /// </summary>
            public Claim ieClaim;
            /// <summary>
            /// This IE is used to claim (or release) different resources. Also used to find out if a resource is claimed or not.
            /// </summary>
            public class Claim : CIE
            {
                public Request ieRequest;
                ///<summary>
                /// This IE contains datafields for the claim request.
                ///</summary>
                public class Request : CIE
                {
                    /// <summary>
                    /// Several resources can be named in one request, so they are claimed or
                    /// released together.
                    /// </summary>
                    public CFieldArray<CStringField> resouceReferences;
                    /// <summary>
                    /// How long, in seconds, the claim may wait or hold before it times out.
                    /// </summary>
                    public CIntField timeOutInSeconds;
                };
                public Response ieResponse;
                ///<summary>
                /// This IE contains datafields for the claim response, indicating weither or not the claim request was successfyl.
                ///</summary>
                public class Response : CIE
                {
                    /// <summary>
                    /// Whether the claim request succeeded; on false the resources should be
                    /// treated as not held.
                    /// </summary>
                    public CBoolField success;
                };
            };
        }
    }
} // namespace Messages
