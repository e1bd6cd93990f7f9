/*
 * Acts as both ends of a Tcp or Ssl link. Server and client callbacks store the connection and
 * hand back this object, with "server" or "client" as the reference, so every later Data or
 * Stopped event names its side. Events go into a queue. WaitFor takes the first event with a given
 * prefix and sets the others aside for later calls, so tests can wait for events in any order.
 * FreePort supplies loopback ports for every test class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Cynotor.Ng.Connections;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// One object on both ends of a link: server, client and connection callbacks of the Tcp and Ssl
    /// layers all land here as text events, which the tests wait for.
    /// </summary>
    internal class Peer : Ng.Connections.Tcp.IServer, Ng.Connections.Tcp.IClient, Ng.Connections.Ssl.IServer, Ng.Connections.Ssl.IClient, IConnection
        {
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// Events taken from the queue but not yet asked for; only WaitFor reads and changes this
        /// list.
        /// </summary>
        private readonly List<string> seen = new List<string>();
        /// <summary>
        /// Set by the callbacks; tests read them only after WaitFor("connected") or
        /// WaitFor("success").
        /// </summary>
        public object ServerConnection;
        public object ClientConnection;

        public static int FreePort()
            {
            // Port 0 lets the system choose a free port. The listener is stopped again so that the
            // caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
            }

        /// <summary>Takes the first event starting with prefix, in whatever order the events came.</summary>
        public string WaitFor(string prefix, int seconds = 10)
            {
            // The deadline is fixed once, so the whole call waits at most the given seconds,
            // however many other events pass by.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            // Events set aside by earlier calls are checked first and removed when one matches.
            string e = seen.Find(x => x.StartsWith(prefix));
            if (e != null && seen.Remove(e))
                return e;
            // The remaining time is clamped at zero; TryTake with 0 returns at once, which ends
            // the loop when time is up.
            while (events.TryTake(out e, (int)Math.Max(0, (end - DateTime.UtcNow).TotalMilliseconds)))
                {
                if (e.StartsWith(prefix))
                    return e;
                // Non-matching events are kept for a later WaitFor rather than dropped.
                seen.Add(e);
                }
            Assert.Fail("no event " + prefix);
            return null;
            }

        private void Accepted(object connection, out IConnection itf, ref object reference)
            {
            ServerConnection = connection;
            itf = this;
            // The reference handed back becomes the reference of this connection's later
            // callbacks, so its events read "server data:…" and "server stopped:…".
            reference = "server";
            events.Add("connected");
            }

        private void Dialled(object connection, out IConnection itf, ref object reference)
            {
            ClientConnection = connection;
            itf = this;
            reference = "client";
            events.Add("success");
            }

        void Ng.Connections.Tcp.IServer.Connected(object s, object c, object connection, out IConnection itf, ref object reference) { Accepted(connection, out itf, ref reference); }
        void Ng.Connections.Ssl.IServer.Connected(object s, object c, object connection, out IConnection itf, ref object reference) { Accepted(connection, out itf, ref reference); }
        void Ng.Connections.Tcp.IClient.Success(object s, object c, object connection, out IConnection itf, ref object reference) { Dialled(connection, out itf, ref reference); }
        /// <summary>
        /// The Ssl client also reports the reference given to its Start, for example "client
        /// reference:caller".
        /// </summary>
        void Ng.Connections.Ssl.IClient.Success(object s, object c, object connection, out IConnection itf, ref object reference) { Dialled(connection, out itf, ref reference); events.Add("client reference:" + c); }
        void Ng.Connections.Tcp.IClient.Failed(object s, object c, string description) { events.Add("failed:" + description); }
        /// <summary>
        /// On failure the Ssl client also reports its reference, so a test can check it on either
        /// outcome.
        /// </summary>
        void Ng.Connections.Ssl.IClient.Failed(object s, object c, string description) { events.Add("failed:" + description); events.Add("client reference:" + c); }

        public void Data(object s, object reference, byte[] data, int offset, int count)
            {
            events.Add(reference + " data:" + Encoding.UTF8.GetString(data, offset, count));
            }

        public void Stopped(object s, object reference, bool abnormal, string reason)
            {
            // abnormal is printed as True or False, so a test can require "server stopped:True".
            events.Add(reference + " stopped:" + abnormal);
            }
        }
    }
