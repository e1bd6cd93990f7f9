/*
 * Defines the request and response exchanged with the version server, built on CMessage and CIE.
 * VersionServer fills CMessageType and CVersionInfo for a request, encodes it and sends
 * EncodedBuffer. After Decode it reads CVersionResponse, so one instance serves both directions in
 * turn. VersionInfo nests two CIE arrays, one per library version and one per referenced assembly.
 */
using System;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Dns;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.TimersV2;


namespace Cynotor.Ng.VersionServer
{
    namespace Internal
    {
        /// <summary>
        /// Message class derived from CMessage
        /// </summary>
        public class VersionServerMessage : CMessage
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public VersionServerMessage()
            {
                DisableSharedEncodeBuffer = true;
            }

            /// <summary>
            /// Public accessible
            /// </summary>
            public MessageType CMessageType
            {
                get;
                set;
            }

            /// <summary>
            /// Public accessible
            /// </summary>
            public VersionInfo CVersionInfo
            {
                get;
                set;
            }

            /// <summary>
            /// Public accessible
            /// </summary>
            public VersionResponse CVersionResponse
            {
                get;
                set;
            }

            /// <summary>
            /// Enumeration for the Message Type
            /// </summary>
            public enum EMessageType : int
            {
                /// <summary>
                /// The numeric values 1 and 2 are the encoded message types, and VersionServer sets
                /// only mtVersionRequest.
                /// </summary>
                mtVersionRequest = 1,
                mtVersionResponse = 2,
            };

            public class MessageType : CIE
            {
                public CEnumField<VersionServerMessage.EMessageType> eMesType
                {
                    get;
                    set;
                }
            } // MessageType CIE

            public class VersionInfo : CIE
            {
                /// <summary>
                /// One entry per direct reference of the entry assembly; TargetFramework is empty
                /// when the reference carries no target framework attribute.
                /// </summary>
                public class AssemblyInfo : CIE
                {
                    public CStringField Name
                    {
                        get;
                        set;
                    }

                    public CStringField Version
                    {
                        get;
                        set;
                    }

                    public CStringField TargetFramework
                    {
                        get;
                        set;
                    }
                }

                /// <summary>
                /// One entry per distinct name found in public VersionInfo classes, with that
                /// class's const version number.
                /// </summary>
                public class LibraryVersion : CIE
                {
                    public CStringField sName
                    {
                        get;
                        set;
                    }
                    public CIntField iVersion
                    {
                        get;
                        set;
                    }

                } // LibraryVersion CIE

                public CStringField sApplicationName
                {
                    get;
                    set;
                }

                public CStringField sSpecifier
                {
                    get;
                    set;
                }

                /// <summary>
                /// Set to Environment.MachineName.
                /// </summary>
                public CStringField sHostName
                {
                    get;
                    set;
                }

                public CIntField iMajorVersion
                {
                    get;
                    set;
                }

                public CIntField iMinorVersion
                {
                    get;
                    set;
                }

                public CIntField iBuildVersion
                {
                    get;
                    set;
                }

                /// <summary>
                /// VersionServer fills this with a fixed constant rather than reading it from the
                /// runtime.
                /// </summary>
                public CIntField iFrameworkVersion
                {
                    get;
                    set;
                }

                public CStringField sApplicationLanguage
                {
                    get;
                    set;
                }

                /// <summary>
                /// Holds x64 for a 64-bit process and Win32 otherwise.
                /// </summary>
                public CStringField sAppType
                {
                    get;
                    set;
                }

                /// <summary>
                /// Despite its name, filled with the common language runtime version from
                /// Environment.Version.
                /// </summary>
                public CStringField sOsSpecificInfo
                {
                    get;
                    set;
                }

                /// <summary>
                /// Filled from cynotor.InitParameters.ApplicationSpecificInfoForVersionServer.
                /// </summary>
                public CStringField sAppSpecificInfo
                {
                    get;
                    set;
                }

                /// <summary>
                /// Filled from index 0 upward, one slot per entry.
                /// </summary>
                public CIEArray<LibraryVersion> ieaLibraryVersion { get; set; }

                public CIEArray<AssemblyInfo> assemblyInfo { get; set; }

            } // VersionInfo CIE

            public class VersionResponse : CIE
            {
                /// <summary>
                /// VersionServer reads this through its Value, and WaitOnServerResponse returns it
                /// once the connection has closed.
                /// </summary>
                public CEnumField<VersionServerResponse.Response> eResponse
                {
                    get;
                    set;
                }
            } // VersionResponse CIE
         }

    } // Internal

} // Cynotor.Ng.VersionServer
