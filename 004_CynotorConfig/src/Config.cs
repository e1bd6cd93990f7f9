/*
 * Central object shared through the static Instance. Its fields expose the Get, Set,
 * application-language and machine-list singletons. Init registers the two management servers with
 * ServerList, and each server starts resolving its address as soon as it is added.
 */
using System;
using Cynotor.Config.ManagementService;
using Cynotor.Ng.Dns;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Config
{
    public class Config
    {
        internal static readonly Config Instance = new Config();

        bool _Inited = false;

        /// <summary>
        /// Must run once before any request names a server. A second call throws instead of adding
        /// the servers twice.
        /// </summary>
        public void Init()
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                if (_Inited == false)
                {
                    // The appSetting "ManagementServicePort" may move the service off the fixed 502.
                    int port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["ManagementServicePort"] ?? "502");
                    ServerList.Instance.Add("Test 2", "test-master.mgmt.example", port);
                    ServerList.Instance.Add("Live 2", "master.mgmt.example", port);
                    _Inited = true;
                }
                else
                {
                    throw new Exception("Config already inited");
                }
            }
        }

        public Get.Get get = Get.Get.Instance;
        public Set.Set set = Set.Set.Instance;
        public Session.ApplicationLanguage.Get getApplicationLanguage = Session.ApplicationLanguage.Get.Instance;
        public Machines.MachineList machinelist = Machines.MachineList.Instance;
    }
}
