// Stands in for the EventLogGuard service that runs on each monitored Windows machine (not in the repository), which
// 006's EventLogGuardModule reaches through PortalV2 on port 10301. Own small replacement on 003's PortalV2 server API,
// speaking 006's EventLogGuardMessage; one instance plays one machine. It keeps that machine's EventLogGuard.xml (in
// memory, and in <folder>/<machine>.EventLogGuard.xml when a folder is given), its event-log/source pairs and a list of
// event-log entries. GetConfigurationXML answers the XML and the pairs, SendConfigurationXML stores the XML and replies,
// GetEventLogEntries sends the entries of the asked log (and source) in batches of BatchSize, the last one with the final
// reply, and GetConfigurationFilePath answers the file path and the pairs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using EventLogGuard;
using Type = EventLogGuard.EventLogGuardMessage.MessageTypeIE.MessageType;

namespace Cynotor.Stubs.EventLogGuardService
	{
	public class EventLogGuardService : ISessionAccepter, ISession
		{
		/// <summary>One entry of a machine's event log, as the service reports it.</summary>
		public class Entry
			{
			public string EventLog;
			public string SourceName;
			public string EntryType;
			public int EventID;
			public string Message;
			public DateTime UtcGenerationTime = DateTime.UtcNow;
			}

		public readonly string MachineName;
		/// <summary>The machine's event logs and their sources (event log, source).</summary>
		public readonly List<KeyValuePair<string, string>> Sources = new List<KeyValuePair<string, string>>();
		public readonly List<Entry> Entries = new List<Entry>();
		/// <summary>Entries per message to GetEventLogEntries.</summary>
		public int BatchSize = 2;
		/// <summary>Number of SendConfigurationXML requests stored.</summary>
		public int Stores { get; private set; }
		readonly string file;
		string xml;
		object portal;

		public EventLogGuardService(string machineName, string folder = null)
			{
			MachineName = machineName;
			if (folder != null)
				{
				file = Path.Combine(folder, machineName + ".EventLogGuard.xml");
				if (File.Exists(file))
					xml = File.ReadAllText(file);
				}
			}

		/// <summary>The kept EventLogGuard.xml text, null while the machine has none.</summary>
		public string ConfigurationXml
			{
			get { lock (Entries) return xml; }
			set
				{
				lock (Entries)
					{
					xml = value;
					if (file != null)
						File.WriteAllText(file, value);
					}
				}
			}

		/// <summary>Listens for the module on listenAddress:port.</summary>
		public void Start(int port = 10301, string listenAddress = "127.0.0.1")
			{
			lock (cynotor.ng.synchronization)
				{
				cynotor.ng.portalV2.Start(null, "EventLogGuard", out portal);
				cynotor.ng.portalV2.StartAcceptingSessions(portal, this);
				cynotor.ng.portalV2.AddTcpServer(portal, port, listenAddress);
				}
			}

		public void Stop()
			{
			lock (cynotor.ng.synchronization)
				if (portal != null)
					cynotor.ng.portalV2.Cancel(ref portal);
			}

		void ISessionAccepter.ISessionAccepterNewSession(object SystemReferencePortal, object ClientReferencePortal, object SystemReferenceSession, CBinaryField Message, out ISession ISession, ref object ClientReferenceSession)
			{
			ISession = this;
			var request = new EventLogGuardMessage();
			var reply = new EventLogGuardMessage();
			if (!request.Decode(Message) || !request.MessageType.Present)
				{
				cynotor.ng.portalV2.session.Stop(SystemReferenceSession, reply);
				return;
				}
			Type type = request.MessageType.Type;
			reply.MessageType.Present = true;
			reply.MessageType.Type = type;
			switch (type)
				{
				case Type.GetConfigurationXML:
					AddSources(reply);
					string data = ConfigurationXml;
					if (data != null)
						{
						reply.XMLFile.Present = true;
						reply.XMLFile.Data = data;
						}
					break;
				case Type.GetConfigurationFilePath:
					AddSources(reply);
					reply.ConfigFileLocation.Present = true;
					reply.ConfigFileLocation.Path = file ?? "EventLogGuard.xml";
					break;
				case Type.SendConfigurationXML:
					if (request.XMLFile.Present)
						{
						ConfigurationXml = request.XMLFile.Data;
						Stores++;
						}
					break;
				case Type.GetEventLogEntries:
					List<Entry> entries;
					lock (Entries)
						entries = Entries.Where(e => e.EventLog == request.EventLog.Name && (!request.Source.Present || e.SourceName == request.Source.Name)).ToList();
					for (int first = 0; first < entries.Count; first += BatchSize)
						{
						var batch = first + BatchSize < entries.Count ? new EventLogGuardMessage() : reply;
						if (batch != reply)
							{
							batch.MessageType.Present = true;
							batch.MessageType.Type = type;
							}
						for (int i = first; i < Math.Min(first + BatchSize, entries.Count); i++)
							{
							var ie = batch.EventLogEntries[i - first];
							ie.Present = true;
							ie.SourceName = entries[i].SourceName;
							ie.EntryType = entries[i].EntryType;
							ie.EventID = entries[i].EventID;
							ie.Message = entries[i].Message;
							ie.UtcGenerationTime = entries[i].UtcGenerationTime;
							}
						if (batch != reply)
							cynotor.ng.portalV2.session.Message(SystemReferenceSession, batch);
						}
					reply.EventLogInfo.Present = true;
					reply.EventLogInfo.NumberOfEntries = entries.Count;
					reply.EventLogInfo.NumberOfEntriesSent = entries.Count;
					break;
				}
			cynotor.ng.portalV2.session.Stop(SystemReferenceSession, reply);
			}

		void AddSources(EventLogGuardMessage reply)
			{
			lock (Entries)
				for (int i = 0; i < Sources.Count; i++)
					{
					reply.EventLogSources[i].Present = true;
					reply.EventLogSources[i].EventLog = Sources[i].Key;
					reply.EventLogSources[i].Source = Sources[i].Value;
					}
			}

		// The module never sends further messages inside a session.
		void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError) { }
		void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message) { }
		void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message) { }
		}
	}
