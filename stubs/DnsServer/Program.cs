// Stands in for the site's DNS servers (UDP/TCP port 53) that the framework's own resolver
// (cynotor.ng.dns) asks for A and TXT records. Usage: DnsServer.exe [port] [zonefile]
// (defaults 5353 and zone.txt beside the program); point the framework at it with the
// appSetting "DnsServers" = "127.0.0.1:<port>".
using System;
using System.IO;
using System.Threading;

namespace Cynotor.Stubs.DnsServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5353;
			string zoneFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zone.txt");
			using (DnsServer server = new DnsServer())
			{
				server.Start(port, zoneFile);
				Console.WriteLine("DNS stand-in on 127.0.0.1:{0} (UDP and TCP), zone {1}; Enter stops it.", server.Port, zoneFile);
				// Without a console (started in the background) it runs until killed.
				if (Console.ReadLine() == null)
					Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
