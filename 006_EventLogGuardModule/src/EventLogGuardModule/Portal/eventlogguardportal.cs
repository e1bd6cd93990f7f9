/*
 * Owns the portal connection to one guarded machine and reports when that connection comes up or
 * goes down. Start opens a named portal, registers this object for remote status signaling on it,
 * and adds a TCP client to the given address on port 10301. The IRemoteStatusUp and
 * IRemoteStatusDown callbacks are passed on as the PortalUp and PortalDown events. The IDns
 * callbacks form a fallback chain: a failed lookup for one zone starts a lookup of the machine
 * name in the next zone, and a successful lookup adds a TCP client to the first address returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Cynotor.Ng.Dns;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2.Signaling;

namespace EventLogGuardModule.Portal
{
	internal class EventLogGuardPortal : IRemoteStatus, IDns
	{
		readonly string MachineName;
		readonly string IpAdress;
		readonly string ConnectionName;

		/// <summary>
		/// Filled by Start through the out parameter and null before that, so Stop does nothing if
		/// Start never ran.
		/// </summary>
		object _SystemReferencePortal = null;
		public object SystemReferencePortal { get { return _SystemReferencePortal; } }

		object _SystemReferenceRemoteStatus = null;

		public EventLogGuardPortal(string MachineName, string IpAdress)
		{
			this.MachineName = MachineName;
			this.IpAdress = IpAdress;
			// For example, MachineName "host1" gives the connection name "EventLogGuard_host1".
			ConnectionName = string.Format("EventLogGuard_{0}", MachineName);
		}

		public void Start()
		{
			using (CLogTrace.FunctionEntry())
			{
				cynotor.ng.portalV2.Start(ConnectionName, null, out _SystemReferencePortal);
				cynotor.ng.portalV2.signaling.Start(SystemReferencePortal, this, null, out _SystemReferenceRemoteStatus);
				cynotor.ng.portalV2.AddTcpClient(SystemReferencePortal, IpAdress, 10301, ConnectionName);
			}
		}

		public void Stop()
		{
			if (SystemReferencePortal != null)
			{
				if (DnsRequest != null)
				{
					DnsRequest.Cancel();
					DnsRequest = null;
				}

				cynotor.ng.portalV2.Cancel(SystemReferencePortal);
			}
		}

		void IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference)
		{
			using (CLogTrace.FunctionEntry())
			{
				if (PortalUp != null) PortalUp(this, EventArgs.Empty);
			}
		}

		void IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
		{
			using (CLogTrace.FunctionEntry())
			{
				if (PortalDown != null) PortalDown(this, EventArgs.Empty);
			}
		}

		public event EventHandler PortalUp;
		public event EventHandler PortalDown;

		/// <summary>
		/// Holds the lookup in progress so that Stop can cancel it; each IDns callback clears it
		/// first because the lookup has ended.
		/// </summary>
		Cynotor.Ng.Dns.DnsRequest DnsRequest;

		void IDns.HostResolved(List<IPAddress> Addresses, object UserRef)
		{
			using (CLogTrace.FunctionEntry())
			{
				DnsRequest = null;
				// An empty address list adds no client.
				if (Addresses.Count > 0)
				{
					cynotor.ng.portalV2.AddTcpClient(SystemReferencePortal, Addresses[0].ToString(), 10301, ConnectionName);
				}
			}
		}

		void IDns.Results(List<string> ResultStrings, object UserRef)
		{
			using (CLogTrace.FunctionEntry())
			{
				DnsRequest = null;
			}
		}

		void IDns.Failed(object UserRef)
		{
			using (CLogTrace.FunctionEntry())
			{
				DnsRequest = null;
				// UserRef is compared with the zone strings given to ResolveHost, so it tells
				// which zone just failed; a failure for zone-c.example starts no further lookup.
				if (UserRef as string == "zone-a.example")
				{
					// resolve by looking in the second domain
					var dns = string.Format("{0}.zone-b.example", MachineName);
					cynotor.ng.dns.ResolveHost(dns, "zone-b.example", this, out DnsRequest);
				}
				else if (UserRef as string == "zone-b.example")
				{
					// resolve by looking in the third domain
					var dns = string.Format("{0}.zone-c.example", MachineName);
					cynotor.ng.dns.ResolveHost(dns, "zone-c.example", this, out DnsRequest);
				}
			}
		}
	}
}
