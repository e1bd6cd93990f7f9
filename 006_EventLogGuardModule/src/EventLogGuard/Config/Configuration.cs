namespace EventLogGuard.Config
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Fcr;
    using System.Xml;
    using System.Text;
    using System.IO;

    /// <summary>
    /// Base configuration
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "EventLogGuard")]
    public class Configuration
    {
        [XmlIgnore]
        XmlWriterSettings XmlSettings = null;

        /// <summary>
        /// Element : EventLogs
        /// </summary>
        [XmlArray(ElementName = "EventLogs"), XmlArrayItem(ElementName = "EventLog")]
        public List<EventLog> EventLogs { get; set; }

        [XmlAttribute(AttributeName = "EnableTrace")]
        public bool EnableTrace { get; set; }

        /// <summary>
        /// for serialization
        /// </summary>
        public Configuration() { }

        /// <summary>
        /// Constructor from view configuration
        /// </summary>
        /// <param name="ViewConfiguration"></param>
        internal Configuration(EventLogGuardModule.GUI.ViewObjects.ViewConfiguration ViewConfiguration)
        {
            // EnableTrace is copied even when no event logs are set.
            this.EnableTrace = ViewConfiguration.EnableTrace;
            // When the view has no log list, EventLogs stays null and no EventLogs element is
            // written on save.
            if (ViewConfiguration.EventLogs != null)
            {
                this.EventLogs = new List<EventLog>();
                foreach (EventLogGuardModule.GUI.ViewObjects.ViewEventLog ViewEventLog in ViewConfiguration.EventLogs)
                    this.EventLogs.Add(new EventLog(ViewEventLog));
            }
        }

        /// <summary>
        /// Load configuration from the current directory
        /// </summary>
        /// <returns>null if no configuration could be loaded</returns>
        public static Configuration Load()
        {
            // Resolved against the process working directory at call time, not the assembly
            // folder, so changing the working directory changes the file read.
            string FilePath = System.IO.Path.Combine(Environment.CurrentDirectory, "EventLogGuard.xml");
            string Error = null;
            return Configuration.Load(FilePath, ref Error);
        }

        /// <summary>
        /// Load configuration from an external location
        /// </summary>
        /// <param name="FilePath">Path to the configuration file</param>
        /// <param name="Error">The error description if load failed</param>
        /// <returns>null if no configuration could be loaded</returns>
        public static Configuration Load(string FilePath, ref string Error)
        {
            // Every failure path leaves the status message as an I/O error with the reason added
            // as the Event field; a successful load flips it to Cleared, and the finally block
            // sends it either way.
            using (CLogTrace.FunctionEntry())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config.Configuration));
                StatusMessage fcr = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorConfigurationInvalid);
                try
                {
                    if (System.IO.File.Exists(FilePath))
                    {
                        // Logs the working directory even when FilePath points elsewhere.
                        cynotor.ng.logtrace.Trace("Reading EventLogGuard.xml from {0}", Environment.CurrentDirectory);
                        try
                        {
                            // ReadWrite sharing lets the file be read while another process holds
                            // it open for writing.
                            using (System.IO.FileStream fileStream = System.IO.File.Open(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                            {
                                try
                                {
                                    // The return inside try still runs the finally, so the Cleared
                                    // status is sent before the caller gets the object.
                                    Configuration Cfg = (Config.Configuration)serializer.Deserialize(fileStream);
                                    fcr.ErrorType = StatusInterfaceData.EErrorType.eOk;
                                    return Cfg;
                                }
                                catch (Exception ex2)
                                {
                                    // GetBaseException reports the innermost cause, which for
                                    // XmlSerializer is usually the line and position detail rather
                                    // than the generic wrapper text.
                                    Error = string.Format("Config file is invalid: {0}", ex2.GetBaseException().Message);
                                    cynotor.ng.logtrace.Log(Error);
                                    fcr.AddField(StatusInterfaceData.EField.eFieldErrorDescription, Error);
                                }
                            }
                        }
                        catch (System.IO.IOException ex)
                        {
                            Error = string.Format("Cannot open config file: {0}", ex.GetBaseException().Message);
                            cynotor.ng.logtrace.Log(Error);
                            fcr.AddField(StatusInterfaceData.EField.eFieldErrorDescription, Error);
                        }
                    }
                    else
                    {
                        Error = string.Format("Could not find config file at {0}", FilePath);
                        cynotor.ng.logtrace.Log(Error);
                        fcr.AddField(StatusInterfaceData.EField.eFieldErrorDescription, Error);
                    }
                }
                finally
                {
                    cynotor.ng.fcr.Send(fcr);
                }
                // Reached only on failure; Error has been set on every such path.
                return null;
            }
        }

        /// <summary>
        /// Read configuration from an xml string
        /// </summary>
        /// <param name="Data">XML string to read from</param>
        /// <param name="Error">If the read operation fails, this will hold an error description</param>
        /// <returns></returns>
        public static Configuration Read(string Data, ref string Error)
        {
            // Same result contract as Load: null plus Error on failure.
            using (CLogTrace.FunctionEntry())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config.Configuration));
                // As in Load, the status message is sent either way.
                StatusMessage fcr = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorConfigurationInvalid);
                cynotor.ng.logtrace.Trace("Reading XML data");

                try
                {
                    System.IO.StringReader reader = new System.IO.StringReader(Data);
                    Config.Configuration Cfg = (Config.Configuration)serializer.Deserialize(reader);
                    fcr.ErrorType = StatusInterfaceData.EErrorType.eOk;
                    return Cfg;
                }
                catch (Exception ex2)
                {
                    Error = string.Format("Data invalid: {0}", ex2.GetBaseException().Message);
                    cynotor.ng.logtrace.Log(Error);
                    fcr.AddField(StatusInterfaceData.EField.eFieldErrorDescription, Error);
                }
                finally
                {
                    cynotor.ng.fcr.Send(fcr);
                }
                return null;
            }
        }

        /// <summary>
        /// Save configuration as an xml string
        /// </summary>
        /// <returns>Serialized configuration file</returns>
        public string Save()
        {
            // The writer reports UTF-8 so the XML declaration names utf-8 instead of the utf-16 a
            // plain StringWriter would give.
            UTF8StringWriter writer = new UTF8StringWriter();
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // Settings are built once per instance and reused on later saves.
            if (XmlSettings == null)
            {
                XmlSettings = new XmlWriterSettings();
                XmlSettings.OmitXmlDeclaration = false;
                XmlSettings.Indent = true;
                XmlSettings.IndentChars = "\t";
                XmlSettings.Encoding = System.Text.Encoding.UTF8;
                XmlSettings.NewLineChars = "\r\n";
            }

            // The returned text is read without flushing or closing xWriter; whether all output is
            // present depends on the writer having flushed it already.
            XmlWriter xWriter = XmlWriter.Create(writer, XmlSettings);
            serializer.Serialize(xWriter, this);
            return writer.ToString();
        }

    }

    /// <summary>
    /// Event
    /// </summary>
    [Serializable]
    public class Event
    {
        /// <summary>
        /// For serialization
        /// </summary>
        public Event() { }

        /// <summary>
        /// Constructor from view models
        /// </summary>
        /// <param name="Event">View model</param>
        internal Event(EventLogGuardModule.GUI.ViewObjects.ViewEvent Event)
        {
            this.Disabled = Event.Disabled;
            this.EventID = Event.EventID;
            if (Event.Fcrs != null)
            {
                this.Fcrs = new List<EventFcr>();
                foreach (EventLogGuardModule.GUI.ViewObjects.ViewEventFcr Fcr in Event.Fcrs)
                    this.Fcrs.Add(new EventFcr(Fcr));
            }
        }

        /// <summary>
        /// Attribute: EventID
        /// </summary>
        [XmlAttribute(AttributeName = "EventID")]
        public int EventID { get; set; }

        /// <summary>
        /// Attribute: Disabled
        /// </summary>
        [XmlAttribute(AttributeName = "Disabled")]
        public bool Disabled { get; set; }


        /// <summary>
        /// Element: Fcrs
        /// </summary>
        [XmlArray(ElementName = "Fcrs"), XmlArrayItem(ElementName = "Fcr")]
        public List<EventFcr> Fcrs { get; set; }
    }

    /// <summary>
    /// FCR to send on incoming event
    /// </summary>
    [Serializable]
    public class EventFcr
    {
        /// <summary>
        /// Caches the parse of EventType; the cache is never reset, so changing EventType after the
        /// first read of EntryType has no effect on it.
        /// </summary>
        [XmlIgnore]
        bool _EntryTypeSet = false;
        [XmlIgnore]
        System.Diagnostics.EventLogEntryType _EntryType;

        /// <summary>
        /// For serialization
        /// </summary>
        public EventFcr() { }

        /// <summary>
        /// Constructor from view model
        /// </summary>
        /// <param name="Fcr">View model</param>
        internal EventFcr(EventLogGuardModule.GUI.ViewObjects.ViewEventFcr Fcr)
        {
            this.Disabled = Fcr.Disabled;
            this.EventType = Fcr.EventType;
            // FcrError and, below, FcrField and FcrProcess must be non-null on the view objects,
            // otherwise these constructors throw.
            this.FcrErrorID = Fcr.FcrError.ErrorID;
            this.FcrType = Fcr.FcrType;
            this.Description = Fcr.Description;
            this.Comment = Fcr.Comment;
            if (Fcr.FcrFields != null)
            {
                this.Fields = new List<EventFcrField>();
                foreach (EventLogGuardModule.GUI.ViewObjects.ViewEventFcrField Field in Fcr.FcrFields)
                    this.Fields.Add(new EventFcrField(Field));
            }
        }

        /// <summary>
        /// Attribute: Description
        /// </summary>
        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Attribute: Disabled
        /// </summary>
        [XmlAttribute(AttributeName = "Disabled")]
        public bool Disabled { get; set; }
        
        /// <summary>
        /// Attribute: EventType
        /// </summary>
        [XmlAttribute(AttributeName = "EventType")]
        public string EventType { get; set; }

        /// <summary>
        /// See <see cref="EventType"/>
        /// </summary>
        /// <exception cref="ArgumentException"><see cref="EventType"/> is set but not parseable</exception>
        [XmlIgnore]
        public System.Diagnostics.EventLogEntryType EntryType
        {
            // Parsing ignores case, so "error" and "Error" both give EventLogEntryType.Error. A
            // null or empty EventType fails the parse and throws.
            get
            {
                if (!_EntryTypeSet)
                {
                    // Enum.TryParse also accepts numbers and comma lists, so "1" or "Error,
                    // Warning" parse without error.
                    if (!System.Enum.TryParse<System.Diagnostics.EventLogEntryType>(EventType, true, out _EntryType))
                        throw new ArgumentException(string.Format("EventType '{0}' is not valid. Allowed values are 'Error', 'Warning', 'Information', 'SuccessAudit' and 'FailureAudit'.", EventType));
                    // Set only after a successful parse, so an invalid value throws again on every
                    // read.
                    _EntryTypeSet = true;
                }
                return _EntryType;
            }
        }

        /// <summary>
        /// Attribute: FcrErrorID
        /// </summary>
        [XmlAttribute(AttributeName = "FcrErrorID")]
        public int FcrErrorID { get; set; }

        /// <summary>
        /// Attribute: FcrType
        /// </summary>
        [XmlAttribute(AttributeName = "FcrType")]
        public int FcrType { get; set; }

        /// <summary>
        /// Attribute: Comment (only for GUI)
        /// </summary>
        [XmlAttribute(AttributeName = "Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Element: Fields
        /// </summary>
        [XmlArray(ElementName = "Fields"), XmlArrayItem(ElementName = "Field")]
        public List<EventFcrField> Fields { get; set; }
    }

    /// <summary>
    /// Field to add to on outgoing Fcr
    /// </summary>
    [Serializable]
    public class EventFcrField
    {
        /// <summary>
        /// For serialization
        /// </summary>
        public EventFcrField() { }

        /// <summary>
        /// Constructor from view model
        /// </summary>
        /// <param name="Field"></param>
        internal EventFcrField(EventLogGuardModule.GUI.ViewObjects.ViewEventFcrField Field)
        {
            this.IsKeyField = Field.IsKeyField;
            this.FcrFieldID = Field.FcrField.FieldID;
            this.Value = Field.Value;
        }

        /// <summary>
        /// Attribute: IsKeyField (only used by GUI)
        /// </summary>
        [XmlAttribute(AttributeName = "IsKeyField")]
        public bool IsKeyField { get; set; }

        /// <summary>
        /// Attribute: FcrFieldID - see MrFramework, status_item_data.cs
        /// </summary>
        [XmlAttribute(AttributeName = "FcrFieldID")]
        public int FcrFieldID { get; set; }

        /// <summary>
        /// Element text: Value
        /// </summary>
        [XmlText]
        public string Value { get; set; }

    }

    /// <summary>
    /// Eventlog listed in configuration
    /// </summary>
    [Serializable]
    public class EventLog
    {
        /// <summary>
        /// For serialization
        /// </summary>
        public EventLog() { }

        /// <summary>
        /// Constructor from view model
        /// </summary>
        /// <param name="EventLog"></param>
        internal EventLog(EventLogGuardModule.GUI.ViewObjects.ViewEventLog EventLog)
        {
            this.Name = EventLog.Name;
            if (EventLog.Sources != null)
            {
                this.Sources = new List<EventSource>();
                foreach (EventLogGuardModule.GUI.ViewObjects.ViewSource Source in EventLog.Sources)
                    this.Sources.Add(new EventSource(Source));
            }
        }

        /// <summary>
        /// Attribute: Name - eventlog name
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Element: Sources
        /// </summary>
        [XmlArray(ElementName = "Sources"), XmlArrayItem(ElementName = "Source")]
        public List<EventSource> Sources { get; set; }
    }

    /// <summary>
    /// Source listed in configuration
    /// </summary>
    [Serializable]
    public class EventSource
    {
        /// <summary>
        /// for serialization
        /// </summary>
        public EventSource() { }

        /// <summary>
        /// Constructor from view model
        /// </summary>
        /// <param name="Source"></param>
        internal EventSource(EventLogGuardModule.GUI.ViewObjects.ViewSource Source)
        {
            this.Disabled = Source.Disabled;
            this.Name = Source.Name;
            this.FcrProcessID = Source.FcrProcess.ProcessID;
            this.AllEvents = Source.AllEvents;
            if (Source.Events != null)
            {
                this.Events = new List<Event>();
                foreach (EventLogGuardModule.GUI.ViewObjects.ViewEvent ViewEvent in Source.Events)
                    this.Events.Add(new Event(ViewEvent));
            }
        }

        /// <summary>
        /// Attribute: Disabled
        /// </summary>
        [XmlAttribute(AttributeName = "Disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// Attribute: Name - eventlog source name
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Attribute: FcrProcessID - see MrFramework, status_item_data.cs
        /// </summary>
        [XmlAttribute(AttributeName = "FcrProcessID")]
        public int FcrProcessID { get; set; }

        /// <summary>
        /// Element: Events
        /// </summary>
        [XmlArray(ElementName = "Events"), XmlArrayItem(ElementName = "Event")]
        public List<Event> Events { get; set; }

        /// <summary>
        /// Attribute: AllEvents (Added for the viewer)
        /// </summary>
        [XmlAttribute(AttributeName = "AllEvents")]

        public string AllEvents { get; set; }
        /// <summary>
        /// Determines if the defaul handling should be used
        /// </summary>
        /// <param name="Entry">EventLog entry to check</param>
        /// <returns>true if the default handling should be used, otherwise false</returns>
        public bool ShouldUseDefault(System.Diagnostics.EventLogEntry Entry)
        {
            // Without AllEvents the default handling never applies.
            if (this.AllEvents == null)
                return false;
            // Plain substring test on the entry type name, e.g. "Error,Warning" matches both Error
            // and Warning entries; case matters and no separator is required.
            return this.AllEvents.Contains(Entry.EntryType.ToString());
        }
    }

    /// <summary>
    /// StringWriter with utf-8 encoding
    /// </summary>
    public class UTF8StringWriter : StringWriter
    {
        /// <summary>
        /// the UTF-8 encoding
        /// </summary>
        public override Encoding Encoding
        {
            // Only the reported encoding changes; the text is still held as a .NET string.
            get { return Encoding.UTF8; }
        }
    }
}
