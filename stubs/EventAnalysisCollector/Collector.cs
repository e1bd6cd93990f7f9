// Stands in for an event-analysis collector, the UDP destination (configured under
// connections\eventanalysis\client) to which cynotor.ng.eventanalysis.client sends business events
// for reporting: each datagram is decoded as a Messages.CEventAnalysisMessage and written as one
// line to a file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Messages;

namespace Cynotor.Stubs.EventAnalysisCollector
{
	/// <summary>
	/// Start(port) receives on 127.0.0.1:port (0 picks a free one, see Port) until Dispose. Lines:
	/// "&lt;eventtype&gt; &lt;sequence&gt; &lt;machine&gt; &lt;application&gt;[&lt;instance&gt;] name=value ...".
	/// </summary>
	public class Collector : IDisposable
	{
		private readonly string _File;
		private UdpClient _Udp;

		public int Port { get; private set; }

		public Collector(string file)
		{
			_File = file;
		}

		public void Start(int port)
		{
			_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
			Port = ((IPEndPoint)_Udp.Client.LocalEndPoint).Port;
			new Thread(Receive) { IsBackground = true, Name = "EventAnalysisCollector" }.Start();
		}

		private void Receive()
		{
			try
			{
				while (true)
				{
					IPEndPoint from = null;
					byte[] data = _Udp.Receive(ref from);
					CEventAnalysisMessage message = new CEventAnalysisMessage();
					string line = message.Decode(data, data.Length) ? Describe(message) : "undecodable " + data.Length + " bytes from " + from;
					File.AppendAllText(_File, line + Environment.NewLine);
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch (SocketException)
			{
			}
		}

		private static string Describe(CEventAnalysisMessage m)
		{
			var features = m.ieStringFeatures.Select(f => (string)f.name + "=" + (string)f.value)
				.Concat(m.ieIntFeatures.Select(f => (string)f.name + "=" + (int)f.value))
				.Concat(m.ieInt64Features.Select(f => (string)f.name + "=" + (long)f.value))
				.Concat(m.ieUnsignedIntFeatures.Select(f => (string)f.name + "=" + (uint)f.value))
				.Concat(m.ieIPAddressFeatures.Select(f => (string)f.name + "=" + (IPAddress)f.value))
				.Concat(m.ieDateTimeFeatures.Select(f => (string)f.name + "=" + ((DateTime)f.value).ToString("o")));
			return string.Format("{0} {1} {2} {3}[{4}] {5}", m.ieEventType.eventType.Value, (uint)m.ieSequenceNumber.sequenceNumber,
								 (string)m.ieOriginator.machineName, (string)m.ieOriginator.applicationName, (int)m.ieOriginator.applicationInstance,
								 string.Join(" ", features)).TrimEnd();
		}

		public void Dispose()
		{
			if (_Udp != null)
				_Udp.Close();
		}
	}
}
