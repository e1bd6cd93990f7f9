using Cynotor.Ng.Connections.Vtp;
using System;

using TUnitType = System.Double;
using System.Net.Sockets;
using Cynotor.Ng.Connections.Http;
using Cynotor.Ng.Connections.Http.Client.Post;
using Cynotor.Ng.Connections.Http.Client.Get;
using Cynotor.Ng.Connections.Udp;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.Connections.Vtp.proxy;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Cynotor.Ng.Connections.Vtp.Private
{
}
