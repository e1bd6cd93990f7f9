// Console host of the EventLogGuard service stand-in (see EventLogGuardService.cs).
// Usage: EventLogGuardService.exe [machine] [folder] (defaults: this machine's name, the program's folder); it serves
// 127.0.0.1:10301 with the machine's files in that folder (see EventLogGuardService.cs) until Enter is pressed.
using System;
using System.Threading;

namespace Cynotor.Stubs.EventLogGuardService
	{
	static class Program
		{
		static int Main(string[] args)
			{
			cynotor.InitParameters.ConnectToManagementService = false;
			cynotor.InitParameters.ConnectToLSR = false;
			cynotor.InitParameters.RegisterWithVersionServer = false;
			cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
			if (!cynotor.InitCynotorFramework("EventLogGuardService", "0", 1, 0, 0))
				return 1;
			var service = new EventLogGuardService(args.Length > 0 ? args[0] : Environment.MachineName, args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory);
			service.Start();
			Console.WriteLine("EventLogGuard service stand-in for {0} on 127.0.0.1:10301; Enter stops it.", service.MachineName);
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			service.Stop();
			cynotor.ExitCynotorFramework();
			return 0;
			}
		}
	}
