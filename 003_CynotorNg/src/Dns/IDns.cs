/*
 * Legacy DNS callbacks: resolved addresses, result strings, or failure, each handing back the
 * caller's UserRef.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Dns
{
    public interface IDns
    {
        void HostResolved(List<IPAddress> Addresses, Object UserRef);
        void Results(List<string> ResultStrings, Object UserRef);
        void Failed(Object UserRef);
    }
}
