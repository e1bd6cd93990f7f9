// Stands in for an event-analysis collector (UDP) that framework processes send business events
// to. Usage: EventAnalysisCollector.exe [port] [file] (defaults 10400 and events.txt beside the
// program); every decoded event is appended to the file as one line.
using System;
using System.IO;
using System.Threading;

namespace Cynotor.Stubs.EventAnalysisCollector
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 10400;
			string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "events.txt");
			cynotor.InitParameters.ConnectToManagementService = false;
			cynotor.InitParameters.ConnectToLSR = false;
			cynotor.InitParameters.RegisterWithVersionServer = false;
			cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
			if (!cynotor.InitCynotorFramework("EventAnalysisCollector", "0", 1, 0, 0))
				return 1;
			using (Collector collector = new Collector(file))
			{
				collector.Start(port);
				Console.WriteLine("Event-analysis collector on UDP 127.0.0.1:{0}, events to {1}; Enter stops it.", collector.Port, file);
				// Without a console (started in the background) it runs until killed.
				if (Console.ReadLine() == null)
					Thread.Sleep(Timeout.Infinite);
			}
			cynotor.ExitCynotorFramework();
			return 0;
		}
	}
}
