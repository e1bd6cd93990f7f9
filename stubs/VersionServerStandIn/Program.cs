// Stands in for the version server (versionserver.example, TCP 1084) that framework processes
// register with. Usage: VersionServerStandIn.exe [requiredversionsfile] (default
// requiredversions.txt beside the program). Point the framework at it with the appSetting
// "VersionServer" (a name its DNS resolves to 127.0.0.1; the DNS stand-in's zone has
// versionserver.example).
using System;
using System.IO;
using System.Threading;

namespace Cynotor.Stubs.VersionServerStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "requiredversions.txt");
			cynotor.InitParameters.ConnectToManagementService = false;
			cynotor.InitParameters.ConnectToLSR = false;
			cynotor.InitParameters.RegisterWithVersionServer = false;
			cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
			if (!cynotor.InitCynotorFramework("VersionServerStandIn", "0", 1, 0, 0))
				return 1;
			VersionServer server = new VersionServer(file);
			server.Start();
			Console.WriteLine("Version-server stand-in on 127.0.0.1:{0}, required versions {1}; Enter stops it.", VersionServer.Port, file);
			// Without a console (started in the background) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			server.Cancel();
			cynotor.ExitCynotorFramework();
			return 0;
		}
	}
}
