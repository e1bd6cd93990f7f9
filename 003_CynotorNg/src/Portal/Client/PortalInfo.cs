using System.ComponentModel;

namespace Cynotor.Ng.Portal.Client
{
    //
    // Information about the portal passed during connection/disconnection callbacks
    //
    public class PortalInfo
    {
        internal PortalInfo()
        {
            // A new info starts waiting on distribution with -1 in every distribution field, which
            // the property comments call invalid.
            State = EConnectionState.stWaitingOnDistribution;
            MyDistribution = MyDistributionSize = 
                ServerDistributionSize = ServerDistribution = -1;
            ServerInstance = ServerName = ServerVersion = string.Empty;
        }
        internal PortalInfo(PortalInfo info)
        {
            State = info.State;
            MyDistribution = info.MyDistribution;
            MyDistributionSize = info.MyDistributionSize;
            ServerDistributionSize = info.ServerDistributionSize;
            ServerDistribution = info.ServerDistribution;
            ServerInstance = info.ServerInstance;
            ServerName = info.ServerName;
            ServerVersion = info.ServerVersion;
        }
        /// <summary>
        /// Connection states for the portal callback.
        /// </summary>
        public enum EConnectionState
        {
            /// <summary>
            /// The Description attributes give display text for each state; the enum order is not
            /// used by the code shown here.
            /// </summary>
            [Description("Waiting On Distribution")]
            stWaitingOnDistribution,
            [Description("Down")]
            stDown,
            [Description("Going Down")]
            stGoingDown,
            [Description("Up")]
            stUp
        }

        /// <summary>
        /// The connection state: a value of EConnectionState.stUp 
        /// means we are connected to the server but messages can still be refused.
        /// Make sure to check the status code in the response.
        /// See the user manual for all possible reason codes.
        /// </summary>
        public EConnectionState State { get; internal set; }

        /// <summary>
        /// The distribution size of the client. 0 or -1 is not a valid distribution.
        /// </summary>
        public int MyDistributionSize { get; internal set; }
        /// <summary>
        /// The index of the client. The index is 0 based. so in the range of { 0..(DistributionSize -1) }
        /// </summary>
        public int MyDistribution { get; internal set; }

        /// <summary>
        /// The distribution size of the server application know to the client. 0 or -1 is not a valid distribution.
        /// </summary>
        public int ServerDistributionSize { get; internal set; }
        /// <summary>
        /// The distribution of the server application known to the client. The distribution is 0 based. so in the range of { 0..(DistributionSize -1) }
        /// </summary>
        public int ServerDistribution { get; internal set; }

        /// <summary>
        /// The instance number of the server. This is unique for the application and server instance.
        /// </summary>
        public string ServerInstance { get; internal set; }
        /// <summary>
        /// The server instance name
        /// </summary>
        public string ServerName { get; internal set; }
        /// <summary>
        /// The server instance version string
        /// </summary>
        public string ServerVersion { get; internal set; }
        //
        // Override to help with debugging
        //
        public override string ToString()
        {
            return string.Format("PortalInfo {{{0} {1}}} State{{{2}}} LocalDistribution{{{3}/{4}}} ServerDistribution{{{5}/{6}}}", ServerName, ServerVersion,
                State, MyDistribution, MyDistributionSize, ServerDistribution, ServerDistributionSize);
        }
    }
}
