using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Cynotor.Ng.Dns.Private;

namespace Cynotor.Ng.Dns
{
	/// <summary>
	/// The older DNS lookup, reached as cynotor.ng.dns. Each lookup runs on a pool thread and
	/// reports once to its IDns, unless its DnsRequest was cancelled first. The name servers are
	/// those of the local adapters, or those the appSetting "DnsServers" names ("address[:port]",
	/// separated by ',' or ';').
	/// </summary>
	public class Dns
	{
		public static readonly Dns Instance = new Dns();
		private static readonly Random _Random = new Random();
		// The queries still running, so that Exit can end them.
		private readonly List<DnsQueryExecutor> _Executors = new List<DnsQueryExecutor>();

		private Dns()
		{
		}

		public bool Init()
		{
			return true;
		}

		/// <summary>
		/// Ends the pending queries, which report nothing more: a UDP wait is closed here, as the
		/// timers that would close it stop with the framework.
		/// </summary>
		public void Exit()
		{
			lock (cynotor.ng.synchronization)
			{
				foreach (DnsQueryExecutor executor in _Executors)
					executor.Cancel();
			}
		}

		/// <summary>
		/// Looks up the A records of host; the result comes through IDns.HostResolved.
		/// </summary>
		public void ResolveHost(string host, object userRef, IDns itf, out DnsRequest request)
		{
			request = Start(host, QueryPacket.EQueryType.qtA, userRef, itf);
		}

		/// <summary>
		/// Looks up the TXT records of host; the result comes through IDns.Results.
		/// </summary>
		public void ResolveTxt(string host, object userRef, IDns itf)
		{
			DnsRequest request;
			ResolveTxt(host, userRef, itf, out request);
		}

		public void ResolveTxt(string host, object userRef, IDns itf, out DnsRequest request)
		{
			request = Start(host, QueryPacket.EQueryType.qtTxt, userRef, itf);
		}

		/// <summary>
		/// The IPv4 addresses of all local adapters that are up, loopback included.
		/// </summary>
		public IEnumerable<IPAddress> GetLocalAdapters
		{
			get
			{
				foreach (LocalAdapter adapter in GetLocalAdaptersEx)
					yield return adapter.ipAddress;
			}
		}

		/// <summary>
		/// As GetLocalAdapters, each address with its subnet mask.
		/// </summary>
		public IEnumerable<LocalAdapter> GetLocalAdaptersEx
		{
			get
			{
				List<LocalAdapter> adapters = new List<LocalAdapter>();
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.OperationalStatus == OperationalStatus.Down)
						continue;
					foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
					{
						if (address.Address.AddressFamily == AddressFamily.InterNetwork)
							adapters.Add(new LocalAdapter { ipAddress = address.Address, subnetmask = address.IPv4Mask ?? IPAddress.Any });
					}
				}
				return adapters;
			}
		}

		private DnsRequest Start(string host, QueryPacket.EQueryType queryType, object userRef, IDns itf)
		{
			DnsRequest request = new DnsRequest(itf);
			ushort id;
			lock (_Random)
			{
				id = (ushort)_Random.Next(0x10000);
			}
			DnsQueryExecutor executor = new DnsQueryExecutor(GetDnsServers(), new QueryPacket(id, host, queryType), userRef, request);
			// The pool is kept under the shared lock, whether or not the caller holds it.
			lock (cynotor.ng.synchronization)
			{
				_Executors.Add(executor);
				cynotor.ng.threadpool.StartThread("Dns request", delegate
				{
					executor.BlockingExecutor();
					lock (cynotor.ng.synchronization)
					{
						_Executors.Remove(executor);
					}
				});
			}
			return request;
		}

		/// <summary>
		/// The servers the "DnsServers" setting names, else the IPv4 DNS servers of the adapters not
		/// down, each once.
		/// </summary>
		private List<IPEndPoint> GetDnsServers()
		{
			List<IPEndPoint> servers = new List<IPEndPoint>();
			string setting = ConfigurationManager.AppSettings["DnsServers"];
			if (!string.IsNullOrEmpty(setting))
			{
				foreach (string entry in setting.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] parts = entry.Split(':');
					IPAddress address;
					int port = DnsQueryExecutor.DnsPort;
					if (IPAddress.TryParse(parts[0], out address) && (parts.Length == 1 || int.TryParse(parts[1], out port)))
						servers.Add(new IPEndPoint(address, port));
				}
				return servers;
			}
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (networkInterface.OperationalStatus == OperationalStatus.Down)
					continue;
				foreach (IPAddress address in networkInterface.GetIPProperties().DnsAddresses)
				{
					IPEndPoint server = new IPEndPoint(address, DnsQueryExecutor.DnsPort);
					if (address.AddressFamily == AddressFamily.InterNetwork && !servers.Contains(server))
						servers.Add(server);
				}
			}
			return servers;
		}
	}

	/// <summary>
	/// One local IPv4 address with its subnet mask.
	/// </summary>
	public class LocalAdapter
	{
		public IPAddress ipAddress;
		public IPAddress subnetmask;
	}

	/// <summary>
	/// Handle of one lookup. After Cancel the lookup reports nothing.
	/// </summary>
	public class DnsRequest
	{
		private volatile IDns _Itf;

		internal DnsRequest(IDns itf)
		{
			_Itf = itf;
		}

		public void Cancel()
		{
			_Itf = null;
		}

		internal bool IsNotCancelled()
		{
			return _Itf != null;
		}

		internal IDns GetItf
		{
			get
			{
				return _Itf;
			}
		}
	}
}
