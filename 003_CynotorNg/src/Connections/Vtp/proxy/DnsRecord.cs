/*
 * Holds the endpoints known for one name and hands them out one at a time in round-robin order,
 * saving the next position through ISettings so the rotation continues from where it stopped.
 * setEndPoints must be called before getEndPoint, and only the first array given is kept.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    /// <summary>
    /// Since a dns record may contain more than one endpoint, collect the list of all endpoints
    /// and make sure only one is provided with each getEndPoint() call.
    /// </summary>
    public class DnsRecord
    {
        public string Name { get; private set; }

        private readonly string KEY_POSITION;
        private EndPoint[] endPoints;
        private int index;
        private ISettings iSetting;

        public DnsRecord(string name, ISettings iSetting)
        {
            Name = name;
            this.iSetting = iSetting;
            KEY_POSITION = "VTP_EndPointPos_" + name;
        }

        public void setEndPoints(EndPoint[] endPoints)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Once a list is set, later calls are ignored, so the current rotation position is
                // not disturbed.
                if (this.endPoints == null)
                {
                    this.endPoints = endPoints;
                    // Clamps the stored position into 0..Length-1. For example, a stored 5 with 3
                    // endpoints starts at 2, and a stored -1 starts at 0.
                    index = Math.Min(Math.Max(0, iSetting.GetPosition()), endPoints.Length - 1);
                }
            }
        }

        public EndPoint getEndPoint()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Takes the current endpoint, then advances and wraps after the last one. With 3
                // endpoints, successive calls return indexes 0, 1, 2, 0, and the saved position is
                // the one the next call will use.
                EndPoint rval = endPoints[index++];
                if (index >= endPoints.Length)
                {
                    index = 0;
                }

                iSetting.SetPosition(index);
                return rval;
            }
        }

        /// <summary>
        /// Address and port of one endpoint, both set once in the constructor.
        /// </summary>
        public class EndPoint
        {
            public int Address { get; private set; }

            public int Port { get; private set; }

            public EndPoint(int address, int port)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
                {
                    Address = address;
                    Port = port;
                }
            }
        }
    }
}
