// Console start of the PControl agent stand-in (see PControlAgent.cs).
// Usage: PControlAgent.exe [port] [id:user:clientname:clientaddress ...] (default port 20000 on 127.0.0.1);
// each argument after the port adds one remote desktop session to the list.
using System;
using System.Net;
using System.Threading;

namespace PControlAgent
    {
    static class Program
        {
        static int Main(string[] args)
            {
            int port = args.Length > 0 ? int.Parse(args[0]) : PControlAgent.DefaultPort;
            cynotor.InitParameters.ConnectToManagementService = false;
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
            if (!cynotor.InitCynotorFramework("PControlAgent", "0", 1, 0, 0))
                return 1;
            var agent = new PControlAgent();
            for (int i = 1; i < args.Length; i++)
                {
                string[] p = args[i].Split(':');
                agent.Sessions.Add(new TerminalServerSession() { SessionId = uint.Parse(p[0]), Username = p[1], ClientName = p[2], ClientAddress = IPAddress.Parse(p[3]) });
                }
            agent.Start(port);
            Console.WriteLine("PControl agent stand-in on 127.0.0.1:{0} with {1} session(s); Enter stops it.", port, agent.Sessions.Count);
            // Without a console (started in the background) it runs until killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            agent.Stop();
            cynotor.ExitCynotorFramework();
            return 0;
            }
        }
    }
