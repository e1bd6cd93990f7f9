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
				ServiceController svc = ServiceController.GetServices().ToList().Find(o=>o.ServiceName=="MSMQ");
				if (svc==null)
					return MQState.NotInstalled;
				
				if (svc.Status!=ServiceControllerStatus.Running)
					return MQState.ServiceNotRunning;
				return MQState.ServiceRunning;
			}
		}
	}
}
