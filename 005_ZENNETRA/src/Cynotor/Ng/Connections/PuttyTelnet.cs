/*
 * Launches PuTTY in telnet mode toward an address on a worker thread. It reports IPuttyTelnet_Done
 * as soon as Process.Start returns, without waiting for the session. If anything in DoWork throws,
 * it reports IPuttyTelnet_Error instead.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using ZENNETRA.Data;

namespace Cynotor.Ng.Connections
{
    internal class PuttyTelnet
    {
        public void Start(string IPAddress, string PuttyLocation, IPuttyTelnet iPuttyTelnet)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                new Thread(() => DoWork(IPAddress, PuttyLocation, iPuttyTelnet)).Start();
            }
        }

        private void DoWork(string IPAddress, string PuttyLocation, IPuttyTelnet iPuttyTelnet)
        {
            try
            {
                ProcessStartInfo pro = new ProcessStartInfo();
                pro.FileName = PuttyLocation;
                String args = "";
                args = "-telnet " + PuttySSH.QuoteArgument(IPAddress);
                // With no format arguments, String.Format returns args unchanged. A lone brace in
                // it throws FormatException, which leads to the Error callback.
                pro.Arguments = String.Format(args);
                Process.Start(pro);

                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iPuttyTelnet.IPuttyTelnet_Done();
                    }
                }
            }
            catch
            {
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iPuttyTelnet.IPuttyTelnet_Error();
                    }
                }
            }
        }
    }
}
