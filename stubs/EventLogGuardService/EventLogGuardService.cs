// Stands in for the EventLogGuard service that runs on each monitored Windows machine (not in the repository), which
// 006's EventLogGuardModule reaches through PortalV2 on port 10301. Own small replacement on 003's PortalV2 server API,
// speaking 006's EventLogGuardMessage; one instance plays one machine, with its files in one folder:
// <folder>/<machine>.EventLogGuard.xml, the machine's EventLogGuard configuration (none while it is missing), and
// <folder>/<machine>.EventLog.xml, the machine's event logs, read at each request (none while it is missing):
//   <EventLogs><EventLog Name="Application"><Source Name="Application Error">
//     <Entry EntryType="Error" EventID="1000" UtcGenerationTime="2024-05-01T08:00:00Z">message text</Entry>
//   </Source></EventLog></EventLogs>
// GetConfigurationXML answers the configuration and the event-log/source pairs, SendConfigurationXML writes the
// configuration file, GetEventLogEntries sends the entries of the asked log (and source) in batches of BatchSize, the
// last one with the final reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using EventLogGuard;
using Type = EventLogGuard.EventLogGuardMessage.MessageTypeIE.MessageType;

namespace Cynotor.Stubs.EventLogGuardService
	{
	public class EventLogGuardService : ISessionAccepter, ISession
		{
		public readonly string MachineName;
		/// <summary>Entries per message to GetEventLogEntries.</summary>
		const int BatchSize = 2;
		readonly string file;
		readonly string eventLogFile;
		string xml;
		object portal;

		public EventLogGuardService(string machineName, string folder)
			{
			MachineName = machineName;
			file = Path.Combine(folder, machineName + ".EventLogGuard.xml");
			eventLogFile = Path.Combine(folder, machineName + ".EventLog.xml");
			if (File.Exists(file))
				xml = File.ReadAllText(file);
			}

		/// <summary>The event logs of the machine's event-log file, none while it is missing.</summary>
		IEnumerable<XElement> EventLogs()
			{
			return File.Exists(eventLogFile) ? XDocument.Load(eventLogFile).Root.Elements("EventLog") : Enumerable.Empty<XElement>();
			}

		/// <summary>Listens for the module on 127.0.0.1:10301.</summary>
		public void Start()
			{
			lock (cynotor.ng.synchronization)
				{
				cynotor.ng.portalV2.Start(null, "EventLogGuard", out portal);
				cynotor.ng.portalV2.StartAcceptingSessions(portal, this);
				cynotor.ng.portalV2.AddTcpServer(portal, 10301, "127.0.0.1");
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
					if (xml != null)
						{
						reply.XMLFile.Present = true;
						reply.XMLFile.Data = xml;
						}
					break;
				case Type.SendConfigurationXML:
					if (request.XMLFile.Present)
						{
						xml = request.XMLFile.Data;
						File.WriteAllText(file, xml);
						}
					break;
				case Type.GetEventLogEntries:
					List<XElement> entries = EventLogs().Where(l => (string)l.Attribute("Name") == request.EventLog.Name).Elements("Source")
						.Where(s => !request.Source.Present || (string)s.Attribute("Name") == request.Source.Name).Elements("Entry").ToList();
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
							ie.SourceName = (string)entries[i].Parent.Attribute("Name");
							ie.EntryType = (string)entries[i].Attribute("EntryType");
							ie.EventID = (int)entries[i].Attribute("EventID");
							ie.Message = entries[i].Value;
							ie.UtcGenerationTime = ((DateTime)entries[i].Attribute("UtcGenerationTime")).ToUniversalTime();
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
			int i = 0;
			foreach (XElement source in EventLogs().Elements("Source"))
				{
				reply.EventLogSources[i].Present = true;
				reply.EventLogSources[i].EventLog = (string)source.Parent.Attribute("Name");
				reply.EventLogSources[i++].Source = (string)source.Attribute("Name");
				}
			}

		// The module never sends further messages inside a session.
		void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError) { }
		void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message) { }
		void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message) { }
		}
	}
