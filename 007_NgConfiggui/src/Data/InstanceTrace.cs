/*
 * Holds the trace switches of one instance as bindable boolean properties, each setter storing its
 * field and raising PropertyChanged with the property's name. LanguageType chooses whether integer
 * activity codes are read as CPlusplusETraceActivity or CSharpETraceActivity values.
 * GetActivityValue, SetActivityValue and SetAll translate those codes to the matching properties,
 * and the name helpers convert between codes and enum member names. GlobalTrace, FrameworkTrace,
 * AllDisabled and FrameworkDisabled are linked: setting GlobalTrace copies its value to
 * AllDisabled, and FrameworkTrace changes only while AllDisabled is true. LanguageType is read on
 * every code-based call, so it must be set first.
 */
using System;
using System.ComponentModel;
using NgConfig.gui.Code;
using static Cynotor.Ng.Configuration.Private.ManagementServiceMessage;

namespace NgConfig.gui.Data
{
	/// <summary>
	/// Bound views see each change through PropertyChanged. Beyond the GlobalTrace and
	/// FrameworkTrace pair, no combination of switches is checked or enforced.
	/// </summary>
	[Serializable]
	public class InstanceTrace : INotifyPropertyChanged
	{
		/// <summary>
		/// NonSerialized on the event's backing field keeps attached handlers, such as bound views,
		/// out of the serialized data.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// LanguageType is a plain field, so changing it raises no PropertyChanged. It decides
		/// which enum every activity code is read against.
		/// </summary>
		public EApplicationLanguage LanguageType;

		//InstanceNr
		private string instancenr;	
		/// <summary>
		/// InstanceNr is only stored and announced; no other member here reads it.
		/// </summary>
		public string InstanceNr
		{
			get { return instancenr; }
			set
			{
				instancenr = value;
				OnPropertyChanged("InstanceNr");
			}
		}

		//GlobalTrace
		private bool globaltrace;
		/// <summary>
		/// GlobalTrace also drives AllDisabled and, while FrameworkTrace is on, FrameworkDisabled.
		/// It has no case in either activity table.
		/// </summary>
		public bool GlobalTrace
		{
			get { return globaltrace; }
			set
			{

				// AllDisabled is updated first so that the tests below see the new value. Events
				// go out in this order: AllDisabled, then FrameworkDisabled if touched, then
				// GlobalTrace. During the first two, the GlobalTrace getter still returns the old
				// value.
				AllDisabled = value;

				// Together these two tests set FrameworkDisabled equal to value whenever
				// FrameworkTrace is on. For example, with FrameworkTrace true, setting GlobalTrace
				// to false leaves FrameworkDisabled false, and setting it to true makes it true.
				// With FrameworkTrace off, FrameworkDisabled is left unchanged.
				if (FrameworkTrace && !AllDisabled)
				{
					FrameworkDisabled = false;
				}
				if (FrameworkTrace && AllDisabled)
				{
					FrameworkDisabled = true;
				}
				
				globaltrace = value;
				OnPropertyChanged("GlobalTrace");
			}
		}

		//FrameworkTrace
		private bool frameworktrace;
		/// <summary>
		/// FrameworkTrace has no case in either activity table, so SetAll never changes it.
		/// </summary>
		public bool FrameworkTrace
		{
			get { return frameworktrace; }
			set
			{
				// The value is accepted only while AllDisabled is true, that is after GlobalTrace
				// was last set to true or AllDisabled was set directly. Otherwise the assignment
				// is dropped, with no field change and no event.
				if (AllDisabled)
				{
					// FrameworkDisabled is kept equal to FrameworkTrace here. For example, setting
					// true while AllDisabled is true makes both flags true.
					FrameworkDisabled = value;
					frameworktrace = value;
					OnPropertyChanged("FrameworkTrace");
				}
			}
		}

		//ApplicationTrace
		private bool applicationtrace;

		/// <summary>
		/// ApplicationTrace has no case in either activity table, so SetAll and the code-based
		/// methods never touch it.
		/// </summary>
		public bool ApplicationTrace
		{
			get { return applicationtrace; }
			set
			{
				applicationtrace = value;
				OnPropertyChanged("ApplicationTrace");
			}
		}

		//ConfigurationActivity
		private bool configurationactivity;
		/// <summary>
		/// Reached only from the C++ table's Configuration code. The C# table's Config code uses
		/// the separate ConfigActivity flag instead.
		/// </summary>
		public bool ConfigurationActivity
		{
			get { return configurationactivity; }
			set
			{
				configurationactivity = value;
				OnPropertyChanged("ConfigurationActivity");
			}
		}

		//ConnectionsActivity
		private bool connectionsactivity;
		/// <summary>
		/// Reached only through the C++ table, by the Connections code.
		/// </summary>
		public bool ConnectionsActivity
		{
			get { return connectionsactivity; }
			set
			{
				connectionsactivity = value;
				OnPropertyChanged("ConnectionsActivity");
			}
		}

		//ItemoperationsActivity
		private bool itemoperationssactivity;
		/// <summary>
		/// Reached only through the C++ Itemoperations code. The backing field is spelled
		/// differently from the property, but the event uses the property name.
		/// </summary>
		public bool ItemoperationsActivity
		{
			get { return itemoperationssactivity; }
			set
			{
				itemoperationssactivity = value;
				OnPropertyChanged("ItemoperationsActivity");
			}
		}

		//ResourceControllerActivity
		private bool resourcecontrolleractivity;
		/// <summary>
		/// Shared by both tables: the C++ and C# ResourceController codes read and write this one
		/// flag. A change made under one LanguageType therefore shows under the other.
		/// </summary>
		public bool ResourceControllerActivity
		{
			get { return resourcecontrolleractivity; }
			set
			{
				resourcecontrolleractivity = value;
				OnPropertyChanged("ResourceControllerActivity");
			}
		}

		//ThreadPoolActivity
		private bool threadpoolactivity;
		/// <summary>
		/// Shared by the ThreadPool codes of both tables.
		/// </summary>
		public bool ThreadPoolActivity
		{
			get { return threadpoolactivity; }
			set
			{
				threadpoolactivity = value;
				OnPropertyChanged("ThreadPoolActivity");
			}
		}

		// AsyncActivity
		private bool asyncactivity;
		/// <summary>
		/// Reached only through the C++ Async code.
		/// </summary>
		public bool AsyncActivity
		{
			get { return asyncactivity; }
			set
			{
				asyncactivity = value;
				OnPropertyChanged("AsyncActivity");
			}
		}

		//ConditionTracingActivity
		private bool conditiontracingactivity;
		/// <summary>
		/// Reached only through the C++ ConditionTracing code.
		/// </summary>
		public bool ConditionTracingActivity
		{
			get { return conditiontracingactivity; }
			set
			{
				conditiontracingactivity = value;
				OnPropertyChanged("ConditionTracingActivity");
			}
		}

		//FcrActivity
		private bool fcractivity;
		/// <summary>
		/// Shared by the Fcr codes of both tables.
		/// </summary>
		public bool FcrActivity
		{
			get { return fcractivity; }
			set
			{
				fcractivity = value;
				OnPropertyChanged("FcrActivity");
			}
		}

		//DbsActivity
		private bool dbsactivity;
		/// <summary>
		/// Reached only through the C++ Dbs code. The C# Database code maps to DatabaseActivity
		/// instead.
		/// </summary>
		public bool DbsActivity
		{
			get { return dbsactivity; }
			set
			{
				dbsactivity = value;
				OnPropertyChanged("DbsActivity");
			}
		}

		//PortalActivity
		private bool portalactivity;
		/// <summary>
		/// Shared by the Portal codes of both tables.
		/// </summary>
		public bool PortalActivity
		{
			get { return portalactivity; }
			set
			{
				portalactivity = value;
				OnPropertyChanged("PortalActivity");
			}
		}

		//SystemReferenceActivity
		private bool systemreferenceactivity;
		/// <summary>
		/// Reached only through the C++ SystemReference code.
		/// </summary>
		public bool SystemReferenceActivity
		{
			get { return systemreferenceactivity; }
			set
			{
				systemreferenceactivity = value;
				OnPropertyChanged("SystemReferenceActivity");
			}
		}

		//DnsActivity
		private bool dnsactivity;
		/// <summary>
		/// Shared by the Dns codes of both tables.
		/// </summary>
		public bool DnsActivity
		{
			get { return dnsactivity; }
			set
			{
				dnsactivity = value;
				OnPropertyChanged("DnsActivity");
			}
		}

		//VersionServerActivity
		private bool versionserveractivity;
		/// <summary>
		/// Shared by the VersionServer codes of both tables.
		/// </summary>
		public bool VersionServerActivity
		{
			get { return versionserveractivity; }
			set
			{
				versionserveractivity = value;
				OnPropertyChanged("VersionServerActivity");
			}
		}

		//MqActivity
		private bool mqactivity;
		/// <summary>
		/// Reached only through the C++ MQ code. The C# MsMQ code maps to MsMQActivity, a separate
		/// flag.
		/// </summary>
		public bool MQActivity
		{
			get { return mqactivity; }
			set
			{
				mqactivity = value;
				OnPropertyChanged("MQActivity");
			}
		}

		//MemQueueActivity
		private bool memqueueactivity;
		/// <summary>
		/// Reached only through the C++ MemQueue code.
		/// </summary>
		public bool MemQueueActivity
		{
			get { return memqueueactivity; }
			set
			{
				memqueueactivity = value;
				OnPropertyChanged("MemQueueActivity");
			}
		}

		//MailActivity
		private bool mailactivity;
		/// <summary>
		/// Reached only through the C++ Mail code.
		/// </summary>
		public bool MailActivity
		{
			get { return mailactivity; }
			set
			{
				mailactivity = value;
				OnPropertyChanged("MailActivity");
			}
		}

		//UdpActivity
		private bool udpactivity;
		/// <summary>
		/// Shared by the Udp codes of both tables.
		/// </summary>
		public bool UdpActivity
		{
			get { return udpactivity; }
			set
			{
				udpactivity = value;
				OnPropertyChanged("UdpActivity");
			}
		}

		//SynchronizationActivity
		private bool synchronizationactivity;
		/// <summary>
		/// Shared by the Synchronization codes of both tables.
		/// </summary>
		public bool SynchronizationActivity
		{
			get { return synchronizationactivity; }
			set
			{
				synchronizationactivity = value;
				OnPropertyChanged("SynchronizationActivity");
			}
		}

		//EventAnalysisActivity
		private bool eventanalysisactivity;
		/// <summary>
		/// Shared by the EventAnalysis codes of both tables.
		/// </summary>
		public bool EventAnalysisActivity
		{
			get { return eventanalysisactivity; }
			set
			{
				eventanalysisactivity = value;
				OnPropertyChanged("EventAnalysisActivity");
			}
		}

		//GeneralActivity
		private bool generalactivity;
		/// <summary>
		/// Reached only through the C# General code.
		/// </summary>
		public bool GeneralActivity
		{
			get { return generalactivity; }
			set
			{
				generalactivity = value;
				OnPropertyChanged("GeneralActivity");
			}
		}

		//TimersActivity
		private bool timersactivity;
		/// <summary>
		/// Shared by the Timers codes of both tables.
		/// </summary>
		public bool TimersActivity
		{
			get { return timersactivity; }
			set
			{
				timersactivity = value;
				OnPropertyChanged("TimersActivity");
			}
		}

		//TcpClientActivity
		private bool tcpclientactivity;
		/// <summary>
		/// Reached only through the C# TcpClient code. Under C++ the single TcpActivity flag is
		/// used instead.
		/// </summary>
		public bool TcpClientActivity
		{
			get { return tcpclientactivity; }
			set
			{
				tcpclientactivity = value;
				OnPropertyChanged("TcpClientActivity");
			}
		}

		//TcpConnectionActivity
		private bool tcpconnectionactivity;
		/// <summary>
		/// Reached only through the C# TcpConnection code.
		/// </summary>
		public bool TcpConnectionActivity
		{
			get { return tcpconnectionactivity; }
			set
			{
				tcpconnectionactivity = value;
				OnPropertyChanged("TcpConnectionActivity");
			}
		}

		//SslClientActivity
		private bool sslclientactivity;
		/// <summary>
		/// Reached only through the C# SslClient code.
		/// </summary>
		public bool SslClientActivity
		{
			get { return sslclientactivity; }
			set
			{
				sslclientactivity = value;
				OnPropertyChanged("SslClientActivity");
			}
		}

		//SslConnectionActivity
		private bool sslconnectionactivity;
		/// <summary>
		/// Reached only through the C# SslConnection code.
		/// </summary>
		public bool SslConnectionActivity
		{
			get { return sslconnectionactivity; }
			set
			{
				sslconnectionactivity = value;
				OnPropertyChanged("SslConnectionActivity");
			}
		}

		//StreamDecoderActivity
		private bool streamdecoderactivity;
		/// <summary>
		/// Reached only through the C# StreamDecoder code.
		/// </summary>
		public bool StreamDecoderActivity
		{
			get { return streamdecoderactivity; }
			set
			{
				streamdecoderactivity = value;
				OnPropertyChanged("StreamDecoderActivity");
			}
		}

		//DependencyActivity
		private bool dependencyactivity;
		/// <summary>
		/// Reached only through the C# Dependency code.
		/// </summary>
		public bool DependencyActivity
		{
			get { return dependencyactivity; }
			set
			{
				dependencyactivity = value;
				OnPropertyChanged("DependencyActivity");
			}
		}

		//ConnectionWatchdogActivity
		private bool connectionwatchdogactivity;
		/// <summary>
		/// Reached only through the C# ConnectionWatchdog code.
		/// </summary>
		public bool ConnectionWatchdogActivity
		{
			get { return connectionwatchdogactivity; }
			set
			{
				connectionwatchdogactivity = value;
				OnPropertyChanged("ConnectionWatchdogActivity");
			}
		}

		//ConfigActivity
		private bool configactivity;
		/// <summary>
		/// Reached only through the C# Config code. It is separate from ConfigurationActivity, so
		/// toggling one language's configuration trace leaves the other flag unchanged.
		/// </summary>
		public bool ConfigActivity
		{
			get { return configactivity; }
			set
			{
				configactivity = value;
				OnPropertyChanged("ConfigActivity");
			}
		}

		//DatabaseActivity
		private bool databaseactivity;
		/// <summary>
		/// Reached only through the C# Database code.
		/// </summary>
		public bool DatabaseActivity
		{
			get { return databaseactivity; }
			set
			{
				databaseactivity = value;
				OnPropertyChanged("DatabaseActivity");
			}
		}

		//MsMQActivity
		private bool msmqactivity;
		/// <summary>
		/// Reached only through the C# MsMQ code.
		/// </summary>
		public bool MsMQActivity
		{
			get { return msmqactivity; }
			set
			{
				msmqactivity = value;
				OnPropertyChanged("MsMQActivity");
			}
		}

		//TcpServerActivity
		private bool tcpserveractivity;
		/// <summary>
		/// Reached only through the C# TcpServer code.
		/// </summary>
		public bool TcpServerActivity
		{
			get { return tcpserveractivity; }
			set
			{
				tcpserveractivity = value;
				OnPropertyChanged("TcpServerActivity");
			}
		}

		//SureStoreActivity
		private bool surestoreactivity;
		/// <summary>
		/// SureStore, SureStoreClient and SureStoreServer are three independent C# flags, each with
		/// its own code.
		/// </summary>
		public bool SureStoreActivity
		{
			get { return surestoreactivity; }
			set
			{
				surestoreactivity = value;
				OnPropertyChanged("SureStoreActivity");
			}
		}

		//SureStoreClientActivity
		private bool surestoreclientactivity;
		public bool SureStoreClientActivity
		{
			get { return surestoreclientactivity; }
			set
			{
				surestoreclientactivity = value;
				OnPropertyChanged("SureStoreClientActivity");
			}
		}

		//SureStoreServerActivity
		private bool surestoreserveractivity;
		public bool SureStoreServerActivity
		{
			get { return surestoreserveractivity; }
			set
			{
				surestoreserveractivity = value;
				OnPropertyChanged("SureStoreServerActivity");
			}
		}

		//StepControlActivity
		private bool stepcontrolactivity;
		/// <summary>
		/// Reached only through the C# StepControl code. It is independent of
		/// StepControlGetWorkActivity.
		/// </summary>
		public bool StepControlActivity
		{
			get { return stepcontrolactivity; }
			set
			{
				stepcontrolactivity = value;
				OnPropertyChanged("StepControlActivity");
			}
		}

		//MirrorActivity
		private bool mirroractivity;
		/// <summary>
		/// Mirror, MirrorDatabase and MirrorRecovery are three independent C# flags.
		/// </summary>
		public bool MirrorActivity
		{
			get { return mirroractivity; }
			set
			{
				mirroractivity = value;
				OnPropertyChanged("MirrorActivity");
			}
		}

		//MirrorDatabaseActivity
		private bool mirrordatabaseactivity;
		public bool MirrorDatabaseActivity
		{
			get { return mirrordatabaseactivity; }
			set
			{
				mirrordatabaseactivity = value;
				OnPropertyChanged("MirrorDatabaseActivity");
			}
		}

		//CacheActivity
		private bool cacheactivity;
		/// <summary>
		/// Reached only through the C# Cache code.
		/// </summary>
		public bool CacheActivity
		{
			get { return cacheactivity; }
			set
			{
				cacheactivity = value;
				OnPropertyChanged("CacheActivity");
			}
		}

		//MirrorRecoveryActivity
		private bool mirrorrecoveryactivity;
		public bool MirrorRecoveryActivity
		{
			get { return mirrorrecoveryactivity; }
			set
			{
				mirrorrecoveryactivity = value;
				OnPropertyChanged("MirrorRecoveryActivity");
			}
		}

		//StepControlGetWorkActivity
		private bool stepcontrolgetworkactivity;
		public bool StepControlGetWorkActivity
		{
			get { return stepcontrolgetworkactivity; }
			set
			{
				stepcontrolgetworkactivity = value;
				OnPropertyChanged("StepControlGetWorkActivity");
			}
		}

		//VelocityActivity
		private bool velocityactivity;
		/// <summary>
		/// Reached only through the C# Velocity code.
		/// </summary>
		public bool VelocityActivity
		{
			get { return velocityactivity; }
			set
			{
				velocityactivity = value;
				OnPropertyChanged("VelocityActivity");
			}
		}

		//HttpPostActivity 
		private bool httppostactivity;
		/// <summary>
		/// HttpPost, HttpGet and HttpServer are three independent C# flags.
		/// </summary>
		public bool HttpPostActivity
		{
			get { return httppostactivity; }
			set
			{
				httppostactivity = value;
				OnPropertyChanged("HttpPostActivity");
			}
		}

		//HttpGetActivity 
		private bool httpgetactivity;
		public bool HttpGetActivity
		{
			get { return httpgetactivity; }
			set
			{
				httpgetactivity = value;
				OnPropertyChanged("HttpGetActivity");
			}
		}

		//HttpServerActivity 
		private bool httpserveractivity;
		public bool HttpServerActivity
		{
			get { return httpserveractivity; }
			set
			{
				httpserveractivity = value;
				OnPropertyChanged("HttpServerActivity");
			}
		}

		//VtpActivity
		private bool vtpactivity;
		/// <summary>
		/// Reached only through the C# Vtp code.
		/// </summary>
		public bool VtpActivity
		{
			get { return vtpactivity; }
			set
			{
				vtpactivity = value;
				OnPropertyChanged("VtpActivity");
			}
		}

		//ConfiguredConnectionActivity
		private bool configuredconnectionactivity;
		/// <summary>
		/// Shared by both tables: the C++ ConfiguredConnectionActivity code and the C#
		/// ConfiguredConnection code both map here.
		/// </summary>
		public bool ConfiguredConnectionActivity
		{
			get { return configuredconnectionactivity; }
			set
			{
				configuredconnectionactivity = value;
				OnPropertyChanged("ConfiguredConnectionActivity");
			}
		}

		//SslServerActivity
		private bool sslserveractivity;
		/// <summary>
		/// Reached only through the C# SslServer code.
		/// </summary>
		public bool SslServerActivity
		{
			get { return sslserveractivity; }
			set
			{
				sslserveractivity = value;
				OnPropertyChanged("SslServerActivity");
			}
		}

		//CouchbaseActivity
		private bool couchbaseactivity;
		/// <summary>
		/// Reached only through the C# Couchbase code.
		/// </summary>
		public bool CouchbaseActivity
		{
			get { return couchbaseactivity; }
			set
			{
				couchbaseactivity = value;
				OnPropertyChanged("CouchbaseActivity");
			}
		}

		//FrameworkDisabled
		private bool frameworkdisabled;
		/// <summary>
		/// Written by the GlobalTrace and FrameworkTrace setters. Setting it directly changes
		/// neither of them.
		/// </summary>
		public bool FrameworkDisabled
		{
			get { return frameworkdisabled; }
			set
			{
				frameworkdisabled = value;
				OnPropertyChanged("FrameworkDisabled"); 
			}
		}
		//AllDisabled
		private bool alldisabled;
		/// <summary>
		/// Normally holds the last GlobalTrace value and gates the FrameworkTrace setter. Setting
		/// it directly does not update GlobalTrace.
		/// </summary>
		public bool AllDisabled
		{
			get { return alldisabled; }
			set { alldisabled = value; OnPropertyChanged("AllDisabled"); }
		}

		//TcpActivity
		private bool tcpactivity;
		/// <summary>
		/// Reached only through the C++ TcpActivity code.
		/// </summary>
		public bool TcpActivity
		{
			get {	 return tcpactivity; }
			set
			{
				tcpactivity = value;
				OnPropertyChanged("TcpActivity");
			}
		}

		//Encryption
		private bool encryption;
		/// <summary>
		/// Shared by the Encryption codes of both tables.
		/// </summary>
		public bool Encryption
		{
			get { return encryption; }
			set
			{
				encryption = value;
				OnPropertyChanged("Encryption");
			}
		}

		//KafkaActivity
		private bool kafkaactivity;
		/// <summary>
		/// Shared by both tables: the C++ KafkaActivity code and the C# Kafka code both map here.
		/// </summary>
		public bool KafkaActivity
		{
			get { return kafkaactivity; }
			set
			{
				kafkaactivity = value;
				OnPropertyChanged("KafkaActivity");
			}
		}

		//KafkaLibraryActivity
		private bool kafkalibraryactivity;
		/// <summary>
		/// Shared by both tables: the C++ KafkaLibrary code and the C# KafkaNet code both map here.
		/// </summary>
		public bool KafkaLibraryActivity
		{
			get { return kafkalibraryactivity; }
			set
			{
				kafkalibraryactivity = value;
				OnPropertyChanged("KafkaLibraryActivity");
			}
		}

		//Message2KafkaActivity
		private bool message2kafkaactivity;
		/// <summary>
		/// Reached only through the C++ Message2KafkaActivity code.
		/// </summary>
		public bool Message2KafkaActivity
		{
			get { return message2kafkaactivity; }
			set
			{
				message2kafkaactivity = value;
				OnPropertyChanged("Message2KafkaActivity");
			}
		}

		//IpcLinkActivity
		private bool ipclinkactivity;
		/// <summary>
		/// Reached only through the C++ IpcLinkActivity code.
		/// </summary>
		public bool IpcLinkActivity
		{
			get { return ipclinkactivity; }
			set
			{
				ipclinkactivity = value;
				OnPropertyChanged("IpcLinkActivity");
			}
		}

		//UpdateControl
		private bool updatecontrol;
		/// <summary>
		/// Shared by the UpdateControl codes of both tables.
		/// </summary>
		public bool UpdateControl
		{
			get { return updatecontrol; }
			set
			{
				updatecontrol = value;
				OnPropertyChanged("UpdateControl");
			}
		}


		//Methods
		public bool GetActivityValue(int activity)
		{
			// The code is compared against the enum chosen by LanguageType, each case casting an
			// enum member to int. An unknown code, or a LanguageType other than eCplusplus and
			// eCsharp, reaches the final return false. A false result can therefore mean either
			// "off" or "not recognised".
			switch (LanguageType)
			{
				case EApplicationLanguage.eCplusplus:
					switch (activity)
					{
						case (int)CPlusplusETraceActivity.Configuration:
							return ConfigurationActivity;
						case (int)CPlusplusETraceActivity.Connections:
							return ConnectionsActivity;
						case (int)CPlusplusETraceActivity.Itemoperations:
							return ItemoperationsActivity;
						case (int)CPlusplusETraceActivity.ResourceController:
							return ResourceControllerActivity;
						case (int)CPlusplusETraceActivity.ThreadPool:
							return ThreadPoolActivity;
						case (int)CPlusplusETraceActivity.ConditionTracing:
							return ConditionTracingActivity;
						case (int)CPlusplusETraceActivity.Fcr:
							return FcrActivity;
						case (int)CPlusplusETraceActivity.Dbs:
							return DbsActivity;
						case (int)CPlusplusETraceActivity.Portal:
							return PortalActivity;
						case (int)CPlusplusETraceActivity.SystemReference:
							return SystemReferenceActivity;
						case (int)CPlusplusETraceActivity.Dns:
							return DnsActivity;
						case (int)CPlusplusETraceActivity.VersionServer:
							return VersionServerActivity;
						case (int)CPlusplusETraceActivity.MQ:
							return MQActivity;
						case (int)CPlusplusETraceActivity.MemQueue:
							return MemQueueActivity;
						case (int)CPlusplusETraceActivity.Mail:
							return MailActivity;
						case (int)CPlusplusETraceActivity.Udp:
							return UdpActivity;
						case (int)CPlusplusETraceActivity.ConfiguredConnectionActivity:
							return ConfiguredConnectionActivity;
						case (int)CPlusplusETraceActivity.TcpActivity:
							return TcpActivity;
						case (int)CPlusplusETraceActivity.Synchronization:
							return SynchronizationActivity;
						case (int)CPlusplusETraceActivity.EventAnalysis:
							return EventAnalysisActivity;
						case (int) CPlusplusETraceActivity.Encryption:
							return Encryption;
						// Kafka names differ between the two tables. These C++ codes and the C#
						// Kafka and KafkaNet codes below reach the same two properties.
						case (int)CPlusplusETraceActivity.KafkaActivity:
							return KafkaActivity;
						case (int)CPlusplusETraceActivity.KafkaLibrary:
							return KafkaLibraryActivity;
						case (int)CPlusplusETraceActivity.Message2KafkaActivity:
							return Message2KafkaActivity;
						case (int)CPlusplusETraceActivity.IpcLinkActivity:
							return IpcLinkActivity;
						case (int)CPlusplusETraceActivity.Timers:
							return TimersActivity;
						case (int)CPlusplusETraceActivity.Async:
							return AsyncActivity;
						case (int) CPlusplusETraceActivity.UpdateControl:
							return UpdateControl;
					}
					break;
				case EApplicationLanguage.eCsharp:
					switch (activity)
					{
						// Under eCsharp the integer is read against CSharpETraceActivity. The same
						// number can therefore select a different property than it does under
						// eCplusplus.
						case (int)CSharpETraceActivity.General:
							return GeneralActivity;
						case (int)CSharpETraceActivity.Timers:
							return TimersActivity;
						case (int)CSharpETraceActivity.Udp:
							return UdpActivity;
						case (int) CSharpETraceActivity.TcpClient:
							return TcpClientActivity;
						case (int) CSharpETraceActivity.TcpConnection:
							return TcpConnectionActivity;
						case (int) CSharpETraceActivity.SslClient:
							return SslClientActivity;
						case (int) CSharpETraceActivity.SslConnection:
							return SslConnectionActivity;
						case (int) CSharpETraceActivity.Fcr:
							return FcrActivity;
						case (int) CSharpETraceActivity.Portal:
							return PortalActivity;
						case (int) CSharpETraceActivity.StreamDecoder:
							return StreamDecoderActivity;
						case (int) CSharpETraceActivity.Dependency:
							return DependencyActivity;
						case (int) CSharpETraceActivity.ConnectionWatchdog:
							return ConnectionWatchdogActivity;
						case (int) CSharpETraceActivity.VersionServer:
							return VersionServerActivity;
						case (int) CSharpETraceActivity.Config:
							return ConfigActivity;
						case (int) CSharpETraceActivity.Database:
							return DatabaseActivity;
						case (int) CSharpETraceActivity.MsMQ:
							return MsMQActivity;
						case (int) CSharpETraceActivity.TcpServer:
							return TcpServerActivity;
						case (int) CSharpETraceActivity.SureStore:
							return SureStoreActivity;
						case (int) CSharpETraceActivity.SureStoreClient:
							return SureStoreClientActivity;
						case (int) CSharpETraceActivity.SureStoreServer:
							return SureStoreServerActivity;
						case (int) CSharpETraceActivity.StepControl:
							return StepControlActivity;
						case (int) CSharpETraceActivity.Mirror:
							return MirrorActivity;
						case (int) CSharpETraceActivity.MirrorDatabase:
							return MirrorDatabaseActivity;
						case (int) CSharpETraceActivity.Cache:
							return CacheActivity;
						case (int) CSharpETraceActivity.MirrorRecovery:
							return MirrorRecoveryActivity;
						case (int) CSharpETraceActivity.StepControlGetWork:
							return StepControlGetWorkActivity;
						case (int) CSharpETraceActivity.Velocity:
							return VelocityActivity;
						case (int) CSharpETraceActivity.HttpPost:
							return HttpPostActivity;
						case (int) CSharpETraceActivity.HttpGet:
							return HttpGetActivity;
						case (int) CSharpETraceActivity.HttpServer:
							return HttpServerActivity;
						case (int) CSharpETraceActivity.Vtp:
							return VtpActivity;
						case (int) CSharpETraceActivity.ThreadPool:
							return ThreadPoolActivity;
						case (int) CSharpETraceActivity.Dns:
							return DnsActivity;
						case (int) CSharpETraceActivity.ConfiguredConnection:
							return ConfiguredConnectionActivity;
						case (int) CSharpETraceActivity.SslServer:
							return SslServerActivity;
						case (int) CSharpETraceActivity.Synchronization:
							return SynchronizationActivity;
						case (int) CSharpETraceActivity.EventAnalysis:
							return EventAnalysisActivity;
						case (int) CSharpETraceActivity.Encryption:
							return Encryption;
						case (int) CSharpETraceActivity.Kafka:
							return KafkaActivity;
						case (int) CSharpETraceActivity.KafkaNet:
							return KafkaLibraryActivity;
						case (int) CSharpETraceActivity.Couchbase:
							return CouchbaseActivity;
						case (int) CSharpETraceActivity.ResourceController:
							return ResourceControllerActivity;
						case (int) CSharpETraceActivity.UpdateControl:
							return UpdateControl;
					}
					break;
			}
			// Reached for unrecognised codes and for any other language.
			return false;
		}

		public void SetActivityValue(int activity ,bool value)
		{
			// Each case goes through the property setter, so the matching PropertyChanged fires.
			// An unknown code or language changes nothing and raises nothing. Every code
			// GetActivityValue recognises maps here to the same property, so writing a code and
			// then reading it returns the written value.
			switch (LanguageType)
			{
				case EApplicationLanguage.eCplusplus:
					switch (activity)
					{
						case (int)CPlusplusETraceActivity.Configuration:
							ConfigurationActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Connections:
							ConnectionsActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Itemoperations:
							ItemoperationsActivity = value;
							break;
						case (int)CPlusplusETraceActivity.ResourceController:
							ResourceControllerActivity = value;
							break;
						case (int)CPlusplusETraceActivity.ThreadPool:
							ThreadPoolActivity = value;
							break;
						case (int)CPlusplusETraceActivity.ConditionTracing:
							ConditionTracingActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Fcr:
							FcrActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Dbs:
							DbsActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Portal:
							PortalActivity = value;
							break;
						case (int)CPlusplusETraceActivity.SystemReference:
							SystemReferenceActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Dns:
							DnsActivity = value;
							break;
						case (int)CPlusplusETraceActivity.VersionServer:
							VersionServerActivity = value;
							break;
						case (int)CPlusplusETraceActivity.MQ:
							MQActivity = value;
							break;
						case (int)CPlusplusETraceActivity.MemQueue:
							MemQueueActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Mail:
							MailActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Udp:
							UdpActivity = value;
							break;
						case (int)CPlusplusETraceActivity.ConfiguredConnectionActivity:
							ConfiguredConnectionActivity = value;
							break;
						// Under C++ a single TcpActivity flag covers TCP. The C# table below
						// splits it into client, connection and server flags.
						case (int)CPlusplusETraceActivity.TcpActivity:
							TcpActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Synchronization:
							SynchronizationActivity = value;
							break;
						case (int)CPlusplusETraceActivity.EventAnalysis:
							EventAnalysisActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Encryption:
							Encryption = value;
							break;
						case (int)CPlusplusETraceActivity.KafkaActivity:
							KafkaActivity = value;
							break;
						case (int)CPlusplusETraceActivity.KafkaLibrary:
							KafkaLibraryActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Message2KafkaActivity:
							Message2KafkaActivity = value;
							break;
						case (int)CPlusplusETraceActivity.IpcLinkActivity:
							IpcLinkActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Timers:
							TimersActivity = value;
							break;
						case (int)CPlusplusETraceActivity.Async:
							AsyncActivity = value;
							break;
						case (int)CPlusplusETraceActivity.UpdateControl:
							UpdateControl = value;
							break;
					}
					break;
				case EApplicationLanguage.eCsharp:
					switch (activity)
					{
						// As in GetActivityValue, C# codes are matched against
						// CSharpETraceActivity.
						case (int)CSharpETraceActivity.General:
							GeneralActivity = value;
							break;
						case (int) CSharpETraceActivity.Timers:
							TimersActivity = value;
							break;
						case (int)CSharpETraceActivity.Udp:
							UdpActivity = value;
							break;
						case (int)CSharpETraceActivity.TcpClient:
							TcpClientActivity = value;
							break;
						case (int)CSharpETraceActivity.TcpConnection:
							TcpConnectionActivity = value;
							break;
						case (int)CSharpETraceActivity.SslClient:
							SslClientActivity = value;
							break;
						case (int)CSharpETraceActivity.SslConnection:
							SslConnectionActivity = value;
							break;
						case (int)CSharpETraceActivity.Fcr:
							FcrActivity = value;
							break;
						case (int)CSharpETraceActivity.Portal:
							PortalActivity = value;
							break;
						case (int)CSharpETraceActivity.StreamDecoder:
							StreamDecoderActivity = value;
							break;
						case (int)CSharpETraceActivity.Dependency:
							DependencyActivity = value;
							break;
						case (int)CSharpETraceActivity.ConnectionWatchdog:
							ConnectionWatchdogActivity = value;
							break;
						case (int)CSharpETraceActivity.VersionServer:
							VersionServerActivity = value;
							break;
						case (int)CSharpETraceActivity.Config:
							ConfigActivity = value;
							break;
						case (int)CSharpETraceActivity.Database:
							DatabaseActivity = value;
							break;
						case (int)CSharpETraceActivity.MsMQ:
							MsMQActivity = value;
							break;
						case (int)CSharpETraceActivity.TcpServer:
							TcpServerActivity = value;
							break;
						case (int)CSharpETraceActivity.SureStore:
							SureStoreActivity = value;
							break;
						case (int)CSharpETraceActivity.SureStoreClient:
							SureStoreClientActivity = value;
							break;
						case (int)CSharpETraceActivity.SureStoreServer:
							SureStoreServerActivity = value;
							break;
						case (int)CSharpETraceActivity.StepControl:
							StepControlActivity = value;
							break;
						case (int)CSharpETraceActivity.Mirror:
							MirrorActivity = value;
							break;
						case (int)CSharpETraceActivity.MirrorDatabase:
							MirrorDatabaseActivity = value;
							break;
						case (int)CSharpETraceActivity.Cache:
							CacheActivity = value;
							break;
						case (int)CSharpETraceActivity.MirrorRecovery:
							MirrorRecoveryActivity = value;
							break;
						case (int)CSharpETraceActivity.StepControlGetWork:
							StepControlGetWorkActivity = value;
							break;
						case (int)CSharpETraceActivity.Velocity:
							VelocityActivity = value;
							break;
						case (int)CSharpETraceActivity.HttpPost:
							HttpPostActivity = value;
							break;
						case (int)CSharpETraceActivity.HttpGet:
							HttpGetActivity = value;
							break;
						case (int)CSharpETraceActivity.HttpServer:
							HttpServerActivity = value;
							break;
						case (int)CSharpETraceActivity.Vtp:
							VtpActivity = value;
							break;
						case (int)CSharpETraceActivity.ThreadPool:
							ThreadPoolActivity = value;
							break;
						case (int)CSharpETraceActivity.Dns:
							DnsActivity = value;
							break;
						case (int)CSharpETraceActivity.ConfiguredConnection:
							ConfiguredConnectionActivity = value;
							break;
						case (int)CSharpETraceActivity.SslServer:
							SslServerActivity = value;
							break;
						case (int)CSharpETraceActivity.Synchronization:
							SynchronizationActivity = value;
							break;
						case (int)CSharpETraceActivity.EventAnalysis:
							EventAnalysisActivity = value;
							break;
						case (int)CSharpETraceActivity.Encryption:
							Encryption = value;
							break;
						case (int)CSharpETraceActivity.Kafka:
							KafkaActivity = value;
							break;
						case (int)CSharpETraceActivity.KafkaNet:
							KafkaLibraryActivity = value;
							break;
						case (int)CSharpETraceActivity.Couchbase:
							CouchbaseActivity = value;
							break;
						case (int) CSharpETraceActivity.ResourceController:
							ResourceControllerActivity = value;
							break;
						case (int)CSharpETraceActivity.UpdateControl:
							UpdateControl = value;
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Runs every member of the enum chosen by LanguageType through SetActivityValue, so one
		/// event is raised per handled member. Members without a case there are skipped.
		/// GlobalTrace, FrameworkTrace, ApplicationTrace, InstanceNr and the two disabled flags are
		/// never touched.
		/// </summary>
		public void SetAll(bool value)
		{
			// Any LanguageType other than eCplusplus takes the C# branch. SetActivityValue acts
			// only for eCsharp, though, so a third language value changes nothing.
			if(LanguageType == EApplicationLanguage.eCplusplus)
				foreach (var activityValue in (CPlusplusETraceActivity[]) Enum.GetValues(typeof (CPlusplusETraceActivity)))
				{
					SetActivityValue((int)activityValue, value);
				}
			else
				foreach (var activityValue in (CSharpETraceActivity[]) Enum.GetValues(typeof (CSharpETraceActivity)))
				{
					SetActivityValue((int)activityValue, value);
				}
		}

		/// <summary>
		/// Returns all codes of the enum chosen by LanguageType, with any non-C++ language getting
		/// the C# list. The cast of the enum array to int[] relies on the enum being int-based.
		/// </summary>
		public int[] GetActivityValues()
		{
			return LanguageType == EApplicationLanguage.eCplusplus ? (int[]) Enum.GetValues(typeof (CPlusplusETraceActivity)) : (int[]) Enum.GetValues(typeof (CSharpETraceActivity));
		}

		/// <summary>
		/// Enum.GetName returns null for a code that the chosen enum does not define.
		/// </summary>
		public string GetActivityName(int value)
		{
			return LanguageType == EApplicationLanguage.eCplusplus ? Enum.GetName(typeof (CPlusplusETraceActivity), value) : Enum.GetName(typeof (CSharpETraceActivity), value);
		}

		/// <summary>
		/// Inverse of GetActivityName, so passing the result of GetActivityName(x) returns x for
		/// any defined x. Enum.Parse here is case-sensitive and throws ArgumentException for an
		/// unknown name. It also accepts a numeric string, so "3" yields 3.
		/// </summary>
		public int GetActivityByName(string value)
		{
			return LanguageType == EApplicationLanguage.eCplusplus ? (int) ((CPlusplusETraceActivity) Enum.Parse(typeof (CPlusplusETraceActivity), value)) : (int) ((CSharpETraceActivity) Enum.Parse(typeof (CSharpETraceActivity), value));
		}
		/// <summary>
		/// Raises PropertyChanged with this as sender, and does nothing when there are no
		/// subscribers. Property names are passed as string literals, so renaming a property also
		/// requires changing its string.
		/// </summary>
		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
