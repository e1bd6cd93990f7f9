/*
 * Gathers the process-wide connection singletons into one shared Connections instance and starts
 * or stops the configured (management service) part of it. Init has to run before the configured
 * connections are used, and Exit shuts that part down under the framework lock.
 */
using Cynotor.Ng.Connections.Configured.Private;
using Cynotor.Ng.Connections.Http.Private;
using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.Connections.SureStore.Private;
using Cynotor.Ng.Connections.Tcp.Private;
using Cynotor.Ng.Connections.Vtp.Private;

namespace Cynotor.Ng.Connections
{
    #region Connections
    public class Connections
    {
        // Sets the Instance (Singleton)
        internal static readonly Connections Instance = new Connections();

        #region Init/Exit
        /// <summary>
        /// Always returns true. The configured implementation is initialised only when the init
        /// parameters ask for a connection to the management service; otherwise nothing is started.
        /// </summary>
        internal bool Init()
        {
            // check if parameter says to use the management service
            if (cynotor.InitParameters.ConnectToManagementService)
                // initialze the dynamic configuration 
                ConfiguredImplementation.Instance.Init();

            return true;
        }
        /// <summary>
        /// Calls Exit on the configured implementation even when Init skipped its initialisation,
        /// and holds the shared synchronization lock so no other framework work runs during
        /// shutdown.
        /// </summary>
        internal void Exit()
        {
            lock (cynotor.ng.synchronization)
            {
                ConfiguredImplementation.Instance.Exit();
            }
        }
        #endregion

        /// <summary>
        /// These fields are bound when the static Instance is built, so each one refers to the
        /// singleton of its connection kind.
        /// </summary>
        public Ssl.Private.Ssl ssl = Ssl.Private.Ssl.Instance;
        public Tcp.Private.Tcp tcp = Tcp.Private.Tcp.Instance;
        public Udp.Udp udp = Udp.UdpImplementation.Instance;
        public Http.Http http = HttpImplementation.Instance;
        public Vtp.Private.Vtp vtp = Vtp.Private.Vtp.Instance;
        public SureStore.SureStore surestore = SureStoreImplementation.Instance;
        public Configured.Configured configured = ConfiguredImplementation.Instance;
    }
    #endregion
}
