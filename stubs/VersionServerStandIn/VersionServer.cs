// Stands in for the version server (versionserver.example, TCP 1084, Cynotor framing) with which
// every framework process registers: it reads one VersionServerMessage (mtVersionRequest), answers
// with a VersionResponse worked out from a file of required versions, then closes the connection
// (the client takes the answer only on the close).
using System;
using System.IO;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.VersionServer;
using Cynotor.Ng.VersionServer.Internal;

namespace Cynotor.Stubs.VersionServerStandIn
{
	/// <summary>
	/// Start listens on 127.0.0.1:1084 through cynotor.ng.connections.tcp.server (the framework must
	/// be running). Lines of the file: "&lt;application&gt; &lt;required&gt; [&lt;current&gt;]", versions as
	/// major.minor.build; '#' starts a comment. The file is read for every request.
	/// </summary>
	public class VersionServer : IServer
	{
		public const int Port = 1084;

		private readonly string _File;
		private object _ServerReference;

		public VersionServer(string requiredVersionsFile)
		{
			_File = requiredVersionsFile;
		}

		public void Start()
		{
			lock (cynotor.ng.synchronization)
				cynotor.ng.connections.tcp.server.Start(this, null, out _ServerReference, "127.0.0.1", Port, DataProtocol.Cynotor, "VersionServerStandIn");
		}

		public void Cancel()
		{
			lock (cynotor.ng.synchronization)
			{
				if (_ServerReference != null)
					cynotor.ng.connections.tcp.server.Cancel(ref _ServerReference, true);
			}
		}

		void IServer.Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
		{
			interfaceConnection = new Session(this, systemReferenceConnection);
		}

		/// <summary>
		/// The answer for application at major.minor.build.
		/// </summary>
		private VersionServerResponse.Response Answer(string application, int major, int minor, int build)
		{
			foreach (string line in File.ReadAllLines(_File))
			{
				string[] parts = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 2 || !string.Equals(parts[0], application, StringComparison.OrdinalIgnoreCase))
					continue;
				Version version = new Version(major, minor, build);
				Version required = Version.Parse(parts[1]);
				Version current = parts.Length > 2 ? Version.Parse(parts[2]) : required;
				if (version < required)
					return VersionServerResponse.Response.VersionLessThanRequiredVersion;
				if (version < current)
					return VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndLessThanCurrent;
				if (version == current)
					return VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndEqualToCurrent;
				return VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndNewerThanCurrent;
			}
			return VersionServerResponse.Response.VersionNotConfigured;
		}

		private class Session : IConnection
		{
			private readonly VersionServer _Server;
			private readonly object _SystemReference;

			public Session(VersionServer server, object systemReference)
			{
				_Server = server;
				_SystemReference = systemReference;
			}

			void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
			{
				VersionServerMessage request = new VersionServerMessage();
				if (!request.Decode(data, offset, count) || !request.CMessageType.Present || !request.CVersionInfo.Present
					|| request.CMessageType.eMesType.Value != VersionServerMessage.EMessageType.mtVersionRequest)
				{
					cynotor.ng.logtrace.Log("VersionServer stand-in: not a version request, connection closed");
					cynotor.ng.connections.tcp.connection.Stop(_SystemReference);
					return;
				}
				VersionServerMessage.VersionInfo info = request.CVersionInfo;
				VersionServerResponse.Response response = _Server.Answer(info.sApplicationName, info.iMajorVersion, info.iMinorVersion, info.iBuildVersion);

				VersionServerMessage answer = new VersionServerMessage();
				answer.CMessageType.Present = true;
				answer.CMessageType.eMesType = VersionServerMessage.EMessageType.mtVersionResponse;
				answer.CVersionResponse.Present = true;
				answer.CVersionResponse.eResponse = response;
				answer.Encode();
				byte[] buffer = new byte[answer.EncodedBufferSize];
				Array.Copy(answer.EncodedBuffer, buffer, answer.EncodedBufferSize);
				cynotor.ng.connections.tcp.connection.Send(_SystemReference, buffer);
				cynotor.ng.connections.tcp.connection.Stop(_SystemReference);
			}

			void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
			{
			}
		}
	}
}
