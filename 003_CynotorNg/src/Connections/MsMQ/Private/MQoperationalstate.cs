/*
 * Reports whether the MSMQ Windows service is missing, stopped or running by querying the service
 * controller on every read of State; nothing is cached.
 */
using System.Linq;
using System.ServiceProcess;

namespace Cynotor.Ng.Connections.MsMQ.Private
{
	static class MQoperationalstate
	{
		public enum MQState
		{
			NotInstalled = 0,
			ServiceNotRunning = 1,
			ServiceRunning = 2
		};

		public static MQState State
		{
			get
			{
				ServiceController svc;
				try
				{
					// The lookup is an exact, case-sensitive comparison on the service name
					// "MSMQ".
					svc = ServiceController.GetServices().ToList().Find(o=>o.ServiceName=="MSMQ");
				}
				catch (System.NotImplementedException)
				{
					// No service manager (Mono): the queues are those of the System.Messaging stand-in, always there.
					return MQState.ServiceRunning;
				}
				if (svc==null)
					return MQState.NotInstalled;
				
				// Any status other than Running, including pending or paused states, counts as not
				// running.
				if (svc.Status!=ServiceControllerStatus.Running)
					return MQState.ServiceNotRunning;
				return MQState.ServiceRunning;
			}
		}
	}
}
