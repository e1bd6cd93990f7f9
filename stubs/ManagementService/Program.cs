// Stands in for the Cynotor management service on this machine: runs the local agent
// (127.0.0.1:16103) over a configuration tree kept in a text file.
// Usage: ManagementService.exe [configurationfile] (default configuration.txt beside the program).
// With a second argument [masterport] it also runs the master side (Master.cs) on 127.0.0.1:masterport (502 is the real one).
// The file is read again when it changes, and the differences are pushed to the clients.
using System;
using System.IO;
using System.Threading;

namespace Cynotor.Stubs.ManagementService
{
	static class Program
	{
		static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuration.txt");
			cynotor.InitParameters.ConnectToManagementService = false;
			cynotor.InitParameters.ConnectToLSR = false;
			cynotor.InitParameters.RegisterWithVersionServer = false;
			cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
			if (!cynotor.InitCynotorFramework("ManagementService", "0", 1, 0, 0))
				return 1;
			ConfigurationStore store = new ConfigurationStore(file);
			Agent agent = new Agent(store);
			agent.Start();
			Master master = args.Length > 1 ? new Master(store) : null;
			if (master != null)
			{
				master.Start("127.0.0.1", int.Parse(args[1]));
				Console.WriteLine("Management-service stand-in: master on 127.0.0.1:{0}.", args[1]);
			}
			Console.WriteLine("Management-service stand-in: agent on 127.0.0.1:{0}, configuration {1}; Enter stops it.", Agent.Port, file);
			DateTime written = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
			using (new Timer(_ =>
				{
					DateTime now = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
					if (now == written)
						return;
					written = now;
					try
					{
						lock (cynotor.ng.synchronization)
							store.Reload();
					}
					catch (Exception e)
					{
						Console.WriteLine("Configuration not reloaded: {0}", e.Message);
					}
					written = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
				}, null, 2000, 2000))
			{
				// Without a console (started in the background) it runs until killed.
				if (Console.ReadLine() == null)
					Thread.Sleep(Timeout.Infinite);
			}
			agent.Cancel();
			if (master != null)
				master.Cancel();
			cynotor.ExitCynotorFramework();
			return 0;
		}
	}
}
