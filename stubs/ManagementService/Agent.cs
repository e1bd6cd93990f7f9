// Stands in for the local agent of the Cynotor management service, which every framework process
// reaches on TCP 127.0.0.1:16103 (Cynotor framing; watchdog and identification are answered by the
// framework's own TCP server). It answers the initial-configuration request with the values of the
// application instance, each key registration with the values under that key, and pushes every
// change of the store to the connections that registered a key above it.
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;

namespace Cynotor.Stubs.ManagementService
{
	/// <summary>
	/// Start listens on 127.0.0.1:16103 through cynotor.ng.connections.tcp.server (the framework
	/// must be running); Cancel stops listening and drops the connections.
	/// </summary>
	public class Agent : IServer
	{
		public const int Port = 16103;

		private object _ServerReference;
		private readonly List<AgentConnection> _Connections = new List<AgentConnection>();

		public ConfigurationStore Store { get; private set; }

		public Agent(ConfigurationStore store)
		{
			Store = store;
			Store.Changed += changes =>
			{
				lock (cynotor.ng.synchronization)
				{
					foreach (AgentConnection connection in _Connections.ToList())
						connection.Push(changes);
				}
			};
		}

		public void Start()
		{
			lock (cynotor.ng.synchronization)
				cynotor.ng.connections.tcp.server.Start(this, null, out _ServerReference, "127.0.0.1", Port, DataProtocol.Cynotor, "ManagementServiceAgent");
		}

		public void Cancel()
		{
			lock (cynotor.ng.synchronization)
			{
				if (_ServerReference != null)
					cynotor.ng.connections.tcp.server.Cancel(ref _ServerReference, true);
				_Connections.Clear();
			}
		}

		void IServer.Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
		{
			AgentConnection connection = new AgentConnection(this, systemReferenceConnection);
			_Connections.Add(connection);
			interfaceConnection = connection;
		}

		internal void Remove(AgentConnection connection)
		{
			_Connections.Remove(connection);
		}
	}

	/// <summary>
	/// One client process's link. Keys holds what the client asked for: its application instance
	/// areas from the initial request and every registered key.
	/// </summary>
	internal class AgentConnection : IConnection
	{
		private readonly Agent _Agent;
		private readonly object _SystemReference;
		private readonly List<string> _Keys = new List<string>();

		public AgentConnection(Agent agent, object systemReference)
		{
			_Agent = agent;
			_SystemReference = systemReference;
		}

		void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
		{
			ManagementServiceMessage request = new ManagementServiceMessage();
			if (!request.Decode(data, offset, count) || !request.CMessageType.Present)
			{
				cynotor.ng.logtrace.Log("ManagementService stand-in: undecodable message from {0}", cynotor.ng.connections.tcp.connection.RemoteEndPoint(_SystemReference));
				return;
			}
			switch (request.CMessageType.eMessageType.Value)
			{
				case ManagementServiceMessage.EMessageType.eMT_INITIAL_CONFIGURATION_REQUEST:
					// CInitial.sKey is "<app>\<instance>"; the agent runs on the client's machine.
					string[] appInstance = ((string)request.CInitial.sKey ?? "").ToLowerInvariant().Split('\\');
					string app = appInstance[0];
					string instance = appInstance.Length > 1 ? appInstance[1] : "0";
					var areas = new[] { string.Format(@"\machines\{0}\{1}\{2}", Environment.MachineName.ToLowerInvariant(), app, instance), @"\applications\" + app };
					_Keys.AddRange(areas);
					Send(Answer(ManagementServiceMessage.EMessageType.eMT_INITIAL_CONFIGURATION_ANSWER, null, areas.SelectMany(a => _Agent.Store.ValuesUnder(a))));
					break;
				case ManagementServiceMessage.EMessageType.eMT_REGISTER_FOR_CONFIGURATION:
					foreach (var element in request.arrRegister)
					{
						string key = ConfigurationStore.NormalizeKey(element.sKey);
						if ((bool)element.bUnregister)
						{
							_Keys.Remove(key);
							continue;
						}
						_Keys.Add(key);
						// Exactly one register element: the client reads it as the answer to this key.
						Send(Answer(ManagementServiceMessage.EMessageType.eMT_CONFIGURATION, key, _Agent.Store.ValuesUnder(key)));
					}
					break;
			}
		}

		void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
		{
			_Agent.Remove(this);
		}

		/// <summary>
		/// A pushed change carries no register element, so the client applies it to all its keys.
		/// </summary>
		internal void Push(List<ConfigurationChange> changes)
		{
			var mine = changes.Where(c => _Keys.Any(k => ConfigurationStore.IsUnder(c.Key, k))).ToList();
			if (mine.Count > 0)
				Send(Answer(ManagementServiceMessage.EMessageType.eMT_CONFIGURATION, null, mine));
		}

		private static ManagementServiceMessage Answer(ManagementServiceMessage.EMessageType type, string registeredKey, IEnumerable<ConfigurationChange> values)
		{
			ManagementServiceMessage answer = new ManagementServiceMessage();
			answer.CMessageType.Present = true;
			answer.CMessageType.eMessageType.Value = type;
			answer.CMessageInfo.Present = true;
			answer.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;
			if (registeredKey != null)
			{
				var element = new ManagementServiceMessage.RegisterElement();
				element.Present = true;
				element.sKey = registeredKey;
				element.sValueName = string.Empty;
				element.bUnregister = false;
				answer.arrRegister.Add(element);
			}
			foreach (ConfigurationChange change in values)
			{
				// A delete repeats the old value, as the clients expect the stored one back.
				ConfigurationValue value = change.NewValue ?? change.OldValue;
				var operation = change.NewValue != null ? ManagementServiceMessage.EOperation.eO_INSERT : ManagementServiceMessage.EOperation.eO_DELETE;
				if (value.IsInteger)
				{
					var element = new ManagementServiceMessage.IntDataElement();
					element.Present = true;
					element.eOperation.Value = operation;
					element.sKey = change.Key;
					element.sValueName = change.Name;
					element.iData = value.Integer;
					answer.arrIntData.Add(element);
				}
				else
				{
					var element = new ManagementServiceMessage.StringDataElement();
					element.Present = true;
					element.eOperation.Value = operation;
					element.sKey = change.Key;
					element.sValueName = change.Name;
					element.sData = value.Text;
					element.bEncrypt = value.Encrypted;
					element.bHideFromTrace = value.Encrypted;
					element.bIsAlreadyEncrypted = value.Encrypted;
					answer.arrStringData.Add(element);
				}
			}
			return answer;
		}

		private void Send(ManagementServiceMessage message)
		{
			message.Encode();
			byte[] buffer = new byte[message.EncodedBufferSize];
			Array.Copy(message.EncodedBuffer, buffer, message.EncodedBufferSize);
			cynotor.ng.connections.tcp.connection.Send(_SystemReference, buffer);
		}
	}
}
