using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;

namespace ZENNETRA.RPC {
    /// <summary>
    /// Implements a multithreaded singleton wrapper around the IPC server channel
    /// </summary>
    public sealed class ZENNETRARpcServer {
        public static readonly string CHANNELNAME = "ZENNETRAServer";
        public static readonly string OBJECTURI_PING = "PingServer";

        private IpcChannel serverChannel;

        private static volatile ZENNETRARpcServer instance;
        private static object syncRoot = new Object();

        private ZENNETRARpcServer() {
            this.serverChannel = new IpcChannel(ZENNETRARpcServer.CHANNELNAME);
            // Mono cannot secure an ipc channel (RegisterChannel throws), so security is asked for only on .NET.
            ChannelServices.RegisterChannel(this.serverChannel, Type.GetType("Mono.Runtime") == null);
        }
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from each building and registering a
        /// channel.
        /// </summary>
        public static ZENNETRARpcServer GetInstance() {
            if (instance == null) {
                lock (syncRoot) {
                    if (instance == null)
                        instance = new ZENNETRARpcServer();
                }
            }

            return instance;
        }
        /// <summary>
        /// SingleCall creates a new ZENNETRARemotableObject for each call, so state lives in
        /// ZENNETRARemotableCache rather than in the object.
        /// </summary>
        public void RegisterPingServer() {
            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(ZENNETRA.RPC.ZENNETRARemotableObject),
                ZENNETRARpcServer.OBJECTURI_PING,
                WellKnownObjectMode.SingleCall);
        }
    }
    #region IFMDLLServer

    /// <summary>
    /// Deriving from MarshalByRefObject makes a client call run in the server process through a
    /// proxy.
    /// </summary>
    internal class ZENNETRARemotableObject : MarshalByRefObject {
        public ZENNETRARemotableObject() {
        }
        public void StartPing(string sMachine) {
            ZENNETRARemotableCache.GetInstance().Ping = sMachine;
        }
    }

    #endregion

    #region IFMDLLClient
    /// <summary>
    /// Implements a multithreaded singleton wrapper around the IPC client channel
    /// </summary>
    public sealed class ZENNETRARpcClient {
        public static readonly string CHANNELNAME = "ZENNETRAClient";

        private IpcClientChannel clientChannel;

        private static volatile ZENNETRARpcClient instance;
        private static object syncRoot = new Object();

        private ZENNETRARpcClient() {
            this.clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(this.clientChannel, Type.GetType("Mono.Runtime") == null);
        }

        public static ZENNETRARpcClient GetInstance() {
            if (instance == null) {
                lock (syncRoot) {
                    if (instance == null)
                        instance = new ZENNETRARpcClient();
                }
            }

            return instance;
        }
        /// <summary>
        /// Activator.GetObject only builds a proxy from the URL. The server is first contacted by
        /// StartPing, so a missing server shows up as an exception from that call.
        /// </summary>
        public bool SetMessage(string sMessage) {
            bool bResult = false;
            ZENNETRARemotableObject theServer = (ZENNETRARemotableObject)
                Activator.GetObject(typeof(ZENNETRARemotableObject), "ipc://" + ZENNETRARpcServer.CHANNELNAME + @"/" + ZENNETRARpcServer.OBJECTURI_PING);
            if (theServer != null) {
                theServer.StartPing(sMessage);
            }
            return bResult;
        }
    }
    #endregion

    #region ZENNETRARemotableCache

    /// <summary>
    /// Routes pings to one static observer; Attach replaces any earlier one.
    /// </summary>
    internal class ZENNETRARemotableCache {
        private static ZENNETRARemotableCache myInstance;
        public static IIFMRemotableObserver Observer;
        public static void Attach(IIFMRemotableObserver observer) {
            ZENNETRARemotableCache.Observer = observer;
        }

        public static ZENNETRARemotableCache GetInstance() {
            if (myInstance == null) {
                myInstance = new ZENNETRARemotableCache();
            }
            return myInstance;
        }


        #region IFMDLLPing

        /// <summary>
        /// Nothing is stored: setting Ping calls Observer.NotifyPing at once, which throws
        /// NullReferenceException if Attach was never called.
        /// </summary>
        public String Ping { set { Observer.NotifyPing(value); } }
            #endregion

    }
    #endregion
}
