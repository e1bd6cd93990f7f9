/*
 * Defines one message type whose public fields each hold an information element: a type selector,
 * event log and source names, arrays of log entries and of log/source pairs, a configuration file
 * path, entry counts and configuration XML text. Encode wraps the base encoding so that it runs at
 * most once, and Clear resets that state so a reused message can be encoded again.
 */
namespace EventLogGuard
{
    using System;
    using System.IO;
    using Cynotor.Ng.Messaging;
    using Cynotor.Ng.LogTrace;

    public class EventLogGuardMessage : CMessage
    {
        public MessageTypeIE MessageType = new MessageTypeIE();
        public EventLogIE EventLog = new EventLogIE();
        public SourceIE Source = new SourceIE();
        public CIEArray<EventLogEntryIE> EventLogEntries = new CIEArray<EventLogEntryIE>();
        public ConfigFileLocationIE ConfigFileLocation = new ConfigFileLocationIE();
        public EventLogInfoIE EventLogInfo = new EventLogInfoIE();
        public CIEArray<EventLogSourceIE> EventLogSources = new CIEArray<EventLogSourceIE>();
        public EventLogConfigurationXMLIE XMLFile = new EventLogConfigurationXMLIE();

        /// <summary>
        /// Set by the first Encode and cleared only by Clear; while true, further Encode calls do
        /// nothing.
        /// </summary>
        private bool Encoded = false;

        /// <summary>
        /// Hides the base Encode, so the once-only guard applies only to calls made through an
        /// EventLogGuardMessage reference.
        /// </summary>
        public void Encode()
        {
            if (!this.Encoded)
            {
                base.Encode();
                this.Encoded = true;
            }
        }

        /// <summary>
        /// Call this before refilling and re-sending a message, or Encode will skip encoding the
        /// new content; calls through a CMessage reference reach only the base Clear and leave
        /// Encoded set.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            this.Encoded = false;
        }

        public class MessageTypeIE : CIE
        {
            public enum MessageType
            {
                GetConfigurationFilePath,
                GetEventLogEntries,
                GetConfigurationXML,
                SendConfigurationXML,
            }

            public CEnumField<MessageType> Type = new CEnumField<MessageType>();
        }

        public class EventLogIE : CIE
        {
            public CStringField Name = new CStringField();
        }

        public class SourceIE : CIE
        {
            public CStringField Name = new CStringField();
        }

        public class EventLogEntryIE : CIE
        {
            public CStringField SourceName = new CStringField();
            public CStringField EntryType = new CStringField();
            public CIntField EventID = new CIntField();
            public CStringField Message = new CStringField();
            public CDateTimeField UtcGenerationTime = new CDateTimeField();
        }

        public class ConfigFileLocationIE : CIE
        {
            public CStringField Path = new CStringField();
        }

        public class EventLogInfoIE : CIE
        {
            public CIntField NumberOfEntries = new CIntField();
            public CIntField NumberOfEntriesSent = new CIntField();
        }

        public class EventLogSourceIE : CIE
        {
            public CStringField EventLog = new CStringField();
            public CStringField Source = new CStringField();
        }

        public class EventLogConfigurationXMLIE : CIE
        {
            public CStringField Data = new CStringField();
        }
    }
}
