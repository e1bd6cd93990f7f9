// Stands in for the master side of the Cynotor management service: the PortalV2 server (port 502 on
// the hosts that DNS TXT of test-master.mgmt.example / master.mgmt.example and
// (Test)MasterManagementServer.management.example names) that 004 (vsnconfig.config get, set,
// getApplicationLanguage, the machine list under \Tooling\Machines\) and 003's ConfigurationV2
// writes reach. Each request is one portal session whose start message is a ManagementServiceMessage;
// the answer goes back as the session's Stop message. It works on the same ConfigurationStore (file)
// as the local agent (Agent.cs), so a change made here reaches the agent's clients too.
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;

namespace Cynotor.Stubs.ManagementService
{
	/// <summary>
	/// Start listens on address:port through cynotor.ng.portalV2 (the framework must be running);
	/// Cancel stops it and drops its connections. The language of an application is the string
	/// value "language" ("C++" or "C#", default C#) under \applications\&lt;name&gt;.
	/// </summary>
	public class Master : ISessionAccepter, ISession
	{
		public const int DefaultPort = 502;

		private object _Portal;

		public ConfigurationStore Store { get; private set; }

		public Master(ConfigurationStore store)
		{
			Store = store;
		}

		public void Start(string address = "127.0.0.1", int port = DefaultPort)
		{
			lock (cynotor.ng.synchronization)
			{
				cynotor.ng.portalV2.Start(null, this, out _Portal);
				cynotor.ng.portalV2.StartAcceptingSessions(_Portal, this);
				cynotor.ng.portalV2.AddTcpServer(_Portal, port, address, "ManagementServiceMaster");
			}
		}

		public void Cancel()
		{
			lock (cynotor.ng.synchronization)
			{
				if (_Portal != null)
					cynotor.ng.portalV2.Cancel(ref _Portal);
			}
		}

		void ISessionAccepter.ISessionAccepterNewSession(object SystemReferencePortal, object ClientReferencePortal, object SystemReferenceSession, CBinaryField Message, out ISession ISession, ref object ClientReferenceSession)
		{
			ISession = this;
			ManagementServiceMessage request = new ManagementServiceMessage();
			ManagementServiceMessage reply;
			if (!request.Decode(Message) || !request.CMessageType.Present)
				reply = Reply(null, "Unable to decode message");
			else
			{
				switch (request.CMessageType.eMessageType.Value)
				{
					case ManagementServiceMessage.EMessageType.eMT_GET_CONFIG:
						reply = GetConfig(request);
						break;
					case ManagementServiceMessage.EMessageType.eMT_CONFIGURATION:
						reply = Configuration(request);
						break;
					case ManagementServiceMessage.EMessageType.eMT_GET_APPLICATION_LANGUAGE:
						reply = GetApplicationLanguage(request);
						break;
					default:
						reply = Reply(request, "Unsupported message type " + request.CMessageType.eMessageType.Value);
						break;
				}
			}
			cynotor.ng.portalV2.session.Stop(SystemReferenceSession, reply);
		}

		/// <summary>
		/// Echoes the key (or key list) and sends every value at or below it, and nothing else; a key
		/// with nothing under it is an error.
		/// </summary>
		private ManagementServiceMessage GetConfig(ManagementServiceMessage request)
		{
			List<string> keys = request.ieKey.Present ? new List<string> { request.ieKey.sKey } : request.arrKeyArray.Select(k => (string)k.sKey).ToList();
			if (keys.Count == 0)
				return Reply(request, "No key given");
			var values = new List<ConfigurationChange>();
			foreach (string key in keys)
			{
				var under = Store.ValuesUnder(key);
				if (under.Count == 0)
					return Reply(request, "Key not found: " + key);
				values.AddRange(under.Where(v => !values.Any(o => o.Key == v.Key && string.Equals(o.Name, v.Name, StringComparison.OrdinalIgnoreCase))));
			}
			ManagementServiceMessage reply = Reply(request, null);
			if (request.ieKey.Present)
			{
				reply.ieKey.Present = true;
				reply.ieKey.sKey = request.ieKey.sKey.Value;
			}
			foreach (string key in request.ieKey.Present ? new List<string>() : keys)
				reply.arrKeyArray.Add(new ManagementServiceMessage.KeyArrayElement { Present = true, sKey = key });
			foreach (ConfigurationChange value in values)
			{
				if (value.NewValue.IsInteger)
					reply.arrIntData.Add(new ManagementServiceMessage.IntDataElement { Present = true, eOperation = ManagementServiceMessage.EOperation.eO_INSERT, sKey = value.Key, sValueName = value.Name, iData = value.NewValue.Integer });
				else
					reply.arrStringData.Add(new ManagementServiceMessage.StringDataElement { Present = true, eOperation = ManagementServiceMessage.EOperation.eO_INSERT, sKey = value.Key, sValueName = value.Name, sData = value.NewValue.Text, bEncrypt = value.NewValue.Encrypted, bHideFromTrace = value.NewValue.Encrypted, bIsAlreadyEncrypted = value.NewValue.Encrypted });
			}
			return reply;
		}

		/// <summary>
		/// Inserts (or overwrites) and deletes by key and value name, then saves. A string to be
		/// encrypted is kept as given, marked encrypted (the stand-in has no machine certificate).
		/// </summary>
		private ManagementServiceMessage Configuration(ManagementServiceMessage request)
		{
			var changes = new List<ConfigurationChange>();
			foreach (var element in request.arrIntData)
				changes.Add(new ConfigurationChange { Key = element.sKey, Name = element.sValueName, NewValue = element.eOperation.Value == ManagementServiceMessage.EOperation.eO_DELETE ? null : ConfigurationValue.FromInteger(element.iData) });
			foreach (var element in request.arrStringData)
				changes.Add(new ConfigurationChange { Key = element.sKey, Name = element.sValueName, NewValue = element.eOperation.Value == ManagementServiceMessage.EOperation.eO_DELETE ? null : ConfigurationValue.FromString(element.sData, element.bEncrypt) });
			if (changes.Any(c => string.IsNullOrEmpty(c.Name)))
				return Reply(request, "A value name is missing");
			Store.Apply(changes);
			return Reply(request, null);
		}

		private ManagementServiceMessage GetApplicationLanguage(ManagementServiceMessage request)
		{
			string application = request.CApplicationInfo.Present ? (string)request.CApplicationInfo.sApplicationName : null;
			if (string.IsNullOrEmpty(application) || Store.ValuesUnder(@"\applications\" + application).Count == 0)
				return Reply(request, "Unknown application: " + application);
			ConfigurationValue language = Store.Get(@"\applications\" + application, "language");
			ManagementServiceMessage reply = Reply(request, null);
			reply.CApplicationInfo.Present = true;
			reply.CApplicationInfo.sApplicationName = application;
			reply.CApplicationInfo.eApplicationLanguage = language != null && string.Equals(language.Text, "C++", StringComparison.OrdinalIgnoreCase) ? ManagementServiceMessage.EApplicationLanguage.eCplusplus : ManagementServiceMessage.EApplicationLanguage.eCsharp;
			return reply;
		}

		/// <summary>
		/// An answer of the request's type with ieResult: success, or failure with the description.
		/// </summary>
		private static ManagementServiceMessage Reply(ManagementServiceMessage request, string failure)
		{
			ManagementServiceMessage reply = new ManagementServiceMessage();
			if (request != null)
			{
				reply.CMessageType.Present = true;
				reply.CMessageType.eMessageType.Value = request.CMessageType.eMessageType.Value;
			}
			reply.ieResult.Present = true;
			reply.ieResult.bSuccess = failure == null;
			if (failure != null)
			{
				reply.ieResult.sDescription = failure;
				cynotor.ng.logtrace.Log("ManagementService master stand-in: {0}", failure);
			}
			return reply;
		}

		void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
		{
		}

		void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
		{
		}

		void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
		{
		}
	}
}
