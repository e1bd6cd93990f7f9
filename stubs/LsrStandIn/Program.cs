// Stands in for the LSR (local status reporter) on TCP 127.0.0.1:10300 that framework processes
// started with ConnectToLSR send their status messages to.
// Usage: LsrStandIn.exe [file] [port] (defaults lsr.txt beside the program and 10300); every
// decoded message is appended to the file as one line.
using System;
using System.IO;
using System.Threading;

namespace Cynotor.Stubs.LsrStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lsr.txt");
			int port = args.Length > 1 ? int.Parse(args[1]) : Lsr.DefaultPort;
			cynotor.InitParameters.ConnectToManagementService = false;
			cynotor.InitParameters.ConnectToLSR = false;
			cynotor.InitParameters.RegisterWithVersionServer = false;
			cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
			if (!cynotor.InitCynotorFramework("LsrStandIn", "0", 1, 0, 0))
				return 1;
			Lsr lsr = new Lsr(file);
			lsr.Start(port);
			Console.WriteLine("LSR stand-in on 127.0.0.1:{0}, messages to {1}; Enter stops it.", port, file);
			// Without a console (started in the background) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			lsr.Cancel();
			cynotor.ExitCynotorFramework();
			return 0;
		}
	}
}
