// Stands in for the site's DNS servers that the framework's own resolver (cynotor.ng.dns) asks:
// answers A and TXT questions from a zone file, over UDP and over TCP (two-byte length prefix), on
// 127.0.0.1. A name or type not in the zone gets "name error" with no answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cynotor.Stubs.DnsServer
{
	/// <summary>
	/// Start(port, zoneFile) listens on 127.0.0.1:port (port 0 picks a free one, see Port) until
	/// Dispose. Zone lines: "name A 1.2.3.4" or "name TXT "text"" (a TXT line may hold several
	/// quoted strings); '#' or ';' starts a comment.
	/// </summary>
	public class DnsServer : IDisposable
	{
		private const ushort TypeA = 1;
		private const ushort TypeTxt = 16;

		private readonly Dictionary<string, List<KeyValuePair<ushort, byte[]>>> _zone = new Dictionary<string, List<KeyValuePair<ushort, byte[]>>>(StringComparer.OrdinalIgnoreCase);
		private UdpClient _udp;
		private TcpListener _tcp;
		private volatile bool _stopped;

		public int Port { get; private set; }

		public void Start(int port, string zoneFile)
		{
			LoadZone(zoneFile);
			_tcp = new TcpListener(IPAddress.Loopback, port);
			_tcp.Start();
			Port = ((IPEndPoint)_tcp.LocalEndpoint).Port;
			_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
			new Thread(UdpLoop) { IsBackground = true, Name = "DnsServer UDP" }.Start();
			new Thread(TcpLoop) { IsBackground = true, Name = "DnsServer TCP" }.Start();
		}

		public void Dispose()
		{
			_stopped = true;
			if (_udp != null)
				_udp.Close();
			if (_tcp != null)
				_tcp.Stop();
		}

		private void LoadZone(string zoneFile)
		{
			foreach (string rawLine in File.ReadAllLines(zoneFile))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line[0] == '#' || line[0] == ';')
					continue;
				string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 3)
					continue;
				string name = parts[0].TrimEnd('.');
				byte[] data;
				ushort type;
				if (parts[1].Equals("A", StringComparison.OrdinalIgnoreCase))
				{
					type = TypeA;
					data = IPAddress.Parse(parts[2].Trim()).GetAddressBytes();
				}
				else if (parts[1].Equals("TXT", StringComparison.OrdinalIgnoreCase))
				{
					type = TypeTxt;
					data = TxtData(parts[2]);
				}
				else
					continue;
				List<KeyValuePair<ushort, byte[]>> records;
				if (!_zone.TryGetValue(name, out records))
					_zone[name] = records = new List<KeyValuePair<ushort, byte[]>>();
				records.Add(new KeyValuePair<ushort, byte[]>(type, data));
			}
		}

		/// <summary>
		/// Each quoted string becomes one length-prefixed character-string; unquoted text is one string.
		/// </summary>
		private static byte[] TxtData(string text)
		{
			List<string> strings = new List<string>();
			string[] pieces = text.Trim().Split('"');
			if (pieces.Length == 1)
				strings.Add(text.Trim());
			for (int i = 1; i < pieces.Length; i += 2)
				strings.Add(pieces[i]);
			List<byte> data = new List<byte>();
			foreach (string s in strings)
			{
				byte[] bytes = Encoding.ASCII.GetBytes(s);
				data.Add((byte)Math.Min(bytes.Length, 255));
				for (int i = 0; i < bytes.Length && i < 255; i++)
					data.Add(bytes[i]);
			}
			return data.ToArray();
		}

		private void UdpLoop()
		{
			while (!_stopped)
			{
				try
				{
					IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
					byte[] query = _udp.Receive(ref from);
					byte[] answer = Answer(query);
					if (answer != null)
						_udp.Send(answer, answer.Length, from);
				}
				catch (SocketException)
				{
					// A port-unreachable from an earlier reply, or the socket was closed.
				}
				catch (ObjectDisposedException)
				{
					return;
				}
			}
		}

		private void TcpLoop()
		{
			while (!_stopped)
			{
				TcpClient client;
				try
				{
					client = _tcp.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "DnsServer TCP client" }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					byte[] length = new byte[2];
					while (ReadAll(stream, length))
					{
						byte[] query = new byte[length[0] << 8 | length[1]];
						if (!ReadAll(stream, query))
							return;
						byte[] answer = Answer(query);
						if (answer == null)
							return;
						stream.Write(new[] { (byte)(answer.Length >> 8), (byte)answer.Length }, 0, 2);
						stream.Write(answer, 0, answer.Length);
					}
				}
				catch (IOException)
				{
				}
			}
		}

		private static bool ReadAll(Stream stream, byte[] buffer)
		{
			int done = 0;
			while (done < buffer.Length)
			{
				int n = stream.Read(buffer, done, buffer.Length - done);
				if (n <= 0)
					return false;
				done += n;
			}
			return true;
		}

		/// <summary>
		/// The reply to the first question, or null for a message that is not a query.
		/// </summary>
		private byte[] Answer(byte[] query)
		{
			if (query.Length < 12 || (query[2] & 0x80) != 0 || (query[4] << 8 | query[5]) < 1)
				return null;
			int pos = 12;
			StringBuilder name = new StringBuilder();
			while (pos < query.Length && query[pos] != 0)
			{
				int length = query[pos++];
				if (name.Length > 0)
					name.Append('.');
				name.Append(Encoding.ASCII.GetString(query, pos, Math.Min(length, query.Length - pos)));
				pos += length;
			}
			pos++;
			if (pos + 4 > query.Length)
				return null;
			ushort type = (ushort)(query[pos] << 8 | query[pos + 1]);
			int questionEnd = pos + 4;

			List<byte[]> answers = new List<byte[]>();
			List<KeyValuePair<ushort, byte[]>> records;
			if (_zone.TryGetValue(name.ToString(), out records))
				foreach (KeyValuePair<ushort, byte[]> record in records)
					if (record.Key == type)
						answers.Add(record.Value);

			List<byte> reply = new List<byte>();
			reply.Add(query[0]);
			reply.Add(query[1]);
			// Response, recursion desired copied, recursion available; rcode 3 when nothing is known.
			reply.Add((byte)(0x80 | (query[2] & 0x01)));
			reply.Add((byte)(answers.Count > 0 ? 0x80 : 0x83));
			reply.AddRange(new byte[] { 0, 1, (byte)(answers.Count >> 8), (byte)answers.Count, 0, 0, 0, 0 });
			for (int i = 12; i < questionEnd; i++)
				reply.Add(query[i]);
			foreach (byte[] data in answers)
			{
				// Name as a pointer to the question's name at offset 12, class IN, TTL 60 s.
				reply.AddRange(new byte[] { 0xC0, 12, (byte)(type >> 8), (byte)type, 0, 1, 0, 0, 0, 60, (byte)(data.Length >> 8), (byte)data.Length });
				reply.AddRange(data);
			}
			return reply.ToArray();
		}
	}
}
