/*
 * Exposes one process-wide Kafka consumer that turns each Start, StartNg or StartJson call into a
 * topic reader of the matching payload kind: UTF-8 strings, raw bytes, CMessage-derived objects or
 * JSON-bound objects. Every public start overload validates name and topic, traces its arguments
 * and builds the reader. It then hands the reader to one of three private starters, which set
 * topic and group, optionally add zookeeper endpoints, register the reader by name and start it.
 * The reader object is returned as the opaque systemReference that callers later pass to Pause,
 * Resume, CommitOffsets, Cancel or ReleaseNgMessage. Init loads topic bindings from configuration
 * when the management service is enabled, and Exit cancels that subscription and each reader still
 * in the table.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Kafka.Common;
using Newtonsoft.Json;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Kafka.Consumer.Private
{
	public sealed partial class ConsumerImplementation : Consumer, ISubScribe<TopicBinding>
	{
		// Singleton
		internal static readonly ConsumerImplementation Instance = new ConsumerImplementation();
		/// <summary>
		/// Maps each reader's Name to its instance. The private Start helpers add entries and
		/// Cancel removes them, while Exit and GetStatistics read them. Keys use the default
		/// ordinal, case-sensitive string comparer, so "a" and "A" are distinct readers.
		/// </summary>
		private readonly Dictionary<string, IConsumerTopicInstance> Instances = new Dictionary<string, IConsumerTopicInstance>();
		/// <summary>
		/// Topic bindings keyed by their configured Name, filled in Init from the initial
		/// subscription snapshot.
		/// </summary>
		private readonly Dictionary<string, TopicBinding> Topics = new Dictionary<string, TopicBinding>();
		/// <summary>
		/// Token returned by the configuration subscription in Init, which Exit passes by ref to
		/// cancel it. It stays null when ConnectToManagementService is off, and Exit skips the
		/// cancel under that same condition.
		/// </summary>
		private object _SystemReferenceTopicRegistration;

		//--------------------------------------------------------------------
		private ConsumerImplementation()
		{
		}
		//--------------------------------------------------------------------
		internal bool Init()
		{
			// Init reads two startup switches. With the management service enabled, it queries the
			// zookeeper address and port, then subscribes to every binding under kafka\topics\ at
			// the machine-system location. With log4Net enabled, it loads log4net settings. Any
			// exception from these calls leaves the using block and propagates to the caller.
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// Connect to configuration management system:
				if (cynotor.InitParameters.ConnectToManagementService)
				{
					// Zookeeper settings:
					cynotor.ng.configurationV2.get.String(EConfigLocation.MACHINE_SYSTEM, "kafka\\zookeeper", "address", "");
					cynotor.ng.configurationV2.get.Integer(EConfigLocation.MACHINE_SYSTEM, "kafka\\zookeeper", "port", -1);

					// subscribe to topics:
					IEnumerable<ConfigurationV2.SubScribe.Config<TopicBinding>> initialTopics;
					// Passes this object as the ISubScribe<TopicBinding> receiver with a null
					// client reference. The call returns two things: the registration token kept
					// for Exit, and the bindings already present, which the loop below copies into
					// Topics.
					cynotor.ng.configurationV2.subscribe.Start<TopicBinding>(this, null, out _SystemReferenceTopicRegistration, out initialTopics, EConfigLocation.MACHINE_SYSTEM, @"kafka\topics\");

					foreach (var topic in initialTopics)
					{
						// Keyed by topic.config.Name. A second binding with the same Name makes
						// Dictionary.Add throw ArgumentException and aborts Init after the
						// subscription has already been started, leaving the token set.
						this.Topics.Add(topic.config.Name, topic.config);
					}
				}

				// attach logging system:
				if (cynotor.InitParameters.UseLog4Net)
				{
					// With no arguments, XmlConfigurator.Configure reads the log4net section of
					// the application configuration file.
					log4net.Config.XmlConfigurator.Configure();
				}

				// True is the only value returned; failures surface as exceptions rather than as
				// false.
				return true;
			}
		}
		//--------------------------------------------------------------------
		internal void Exit()
		{
			// Mirrors the condition in Init, so a cancel is attempted only when Init could have
			// obtained a registration token.
			if (cynotor.InitParameters.ConnectToManagementService)
			{
				lock (cynotor.ng.synchronization)
				{
					// The cancel runs under the shared cynotor.ng.synchronization lock and
					// receives the token by ref, so the configuration layer can reset the field.
					cynotor.ng.configurationV2.subscribe.Cancel(ref this._SystemReferenceTopicRegistration);
				}
			}

			// Each registered reader is cancelled, but its entry is not removed from Instances
			// here, so GetStatistics called after Exit still lists it.
			foreach (var instance in Instances)
			{
				instance.Value.Cancel();
			}
		}

		#region Strings (UTF-8)
		//--------------------------------------------------------------------
		public void Start(IConsumer<string> interfaceConsumer, object clientReference, out object systemReference, string zookeeperAddress, int zookeeperPort, string name, string topic, string consumerGroup, bool autoCommit = true)
		{
			// Every public start overload follows the same sequence. It rejects a null, empty or
			// whitespace name or topic with ArgumentException before anything is created, traces
			// name, topic and group, builds the reader and delegates to a private starter.
			// consumerGroup is traced but not checked.
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				// The fourth constructor argument is false in every overload that receives
				// zookeeper settings and true in the overloads that do not. The reader is built
				// before registration, so a failure anywhere in the private starter leaves no
				// entry for it in Instances.
				var instance = new StringConsumerTopicInstance(interfaceConsumer, clientReference, name, false, autoCommit);
				Start(out systemReference, instance, zookeeperAddress, zookeeperPort, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void Start(IConsumer<string> interfaceConsumer, object clientReference, out object systemReference, IEnumerable<ZookeeperBinding> zookeepers, string name, string topic, string consumerGroup, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				// Same as the address/port overload, except that each entry of zookeepers is added
				// to the reader instead of a single endpoint.
				var instance = new StringConsumerTopicInstance(interfaceConsumer, clientReference, name, false, autoCommit);
				Start(out systemReference, instance, zookeepers, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void Start(IConsumer<string> interfaceConsumer, object clientReference, out object systemReference, string name, string topic, string consumerGroup, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				// No zookeeper endpoint is added on this path; the reader receives only its topic
				// and consumer group.
				var instance = new StringConsumerTopicInstance(interfaceConsumer, clientReference, name, true, autoCommit);
				Start(out systemReference, instance, name, topic, consumerGroup);
			}
		}
		#endregion
		#region Binary (Preformatted Binary Structures - Simulated CMessages)
		//--------------------------------------------------------------------
		public void Start(IConsumer<byte[]> interfaceConsumer, object clientReference, out object systemReference, string zookeeperAddress, int zookeeperPort, string name, string topic, string consumerGroup, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				// Binary readers mirror the string overloads and differ only in the reader type
				// built, which serves IConsumer<byte[]> callers.
				var instance = new BinaryConsumerTopicInstance(interfaceConsumer, clientReference, name, false, autoCommit);
				Start(out systemReference, instance, zookeeperAddress, zookeeperPort, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void Start(IConsumer<byte[]> interfaceConsumer, object clientReference, out object systemReference, IEnumerable<ZookeeperBinding> zookeepers, string name, string topic, string consumerGroup, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				var instance = new BinaryConsumerTopicInstance(interfaceConsumer, clientReference, name, false, autoCommit);
				Start(out systemReference, instance, zookeepers, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void Start(IConsumer<byte[]> interfaceConsumer, object clientReference, out object systemReference, string name, string topic, string consumerGroup, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				var instance = new BinaryConsumerTopicInstance(interfaceConsumer, clientReference, name, true, autoCommit);
				Start(out systemReference, instance, name, topic, consumerGroup);
			}
		}
		#endregion
		#region NG-Messages
		//--------------------------------------------------------------------
		public void StartNg<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, string zookeeperAddress, int zookeeperPort, string name, string topic, string consumerGroup, bool useMessageCache, bool autoCommit = true)
			where T : CMessage, new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				// useMessageCache is forwarded to the reader ahead of the same false/true flag the
				// other overloads use. T must derive from CMessage and have a parameterless
				// constructor.
				var instance = new NgMessageConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, useMessageCache, false, autoCommit);
				Start(out systemReference, instance, zookeeperAddress, zookeeperPort, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void StartNg<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, IEnumerable<ZookeeperBinding> zookeepers, string name, string topic, string consumerGroup, bool useMessageCache, bool autoCommit = true)
			where T : CMessage, new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				var instance = new NgMessageConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, useMessageCache, false, autoCommit);
				Start(out systemReference, instance, zookeepers, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void StartNg<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, string name, string topic, string consumerGroup, bool useMessageCache, bool autoCommit = true) where T : CMessage, new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				var instance = new NgMessageConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, useMessageCache, true, autoCommit);
				Start(out systemReference, instance, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void ReleaseNgMessage<T>(object systemReference, T message) where T : CMessage, new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// The cast requires the reference returned by a StartNg call with the same T. A
				// reference of another type throws InvalidCastException. A null reference, such as
				// one cleared by Cancel(ref), fails on the ReleaseMessage call, because there is
				// no null guard like the one in Pause.
				var instance = (NgMessageConsumerTopicInstance<T>)systemReference;
				instance.ReleaseMessage(message);
			}
		}
		#endregion
		#region Json
		//--------------------------------------------------------------------
		public void StartJson<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, string zookeeperAddress, int zookeeperPort, string name, string topic, string consumerGroup, bool autoCommit = true) where T : new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				// JSON readers constrain T only to having a parameterless constructor and
				// otherwise follow the same sequence as the other overloads.
				var instance = new JsonConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, false, autoCommit);
				Start(out systemReference, instance, zookeeperAddress, zookeeperPort, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void StartJson<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, IEnumerable<ZookeeperBinding> zookeepers, string name, string topic, string consumerGroup, bool autoCommit = true) where T : new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				var instance = new JsonConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, false, autoCommit);
				Start(out systemReference, instance, zookeepers, name, topic, consumerGroup);
			}
		}
		//--------------------------------------------------------------------
		public void StartJson<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, string name, string topic, string consumerGroup, bool autoCommit = true) where T : new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));
				if (string.IsNullOrWhiteSpace(topic))
					throw new ArgumentException("Topic cannot be empty", nameof(topic));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic        ", topic);
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "ConsumerGroup", consumerGroup);

				var instance = new JsonConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, true, autoCommit);
				Start(out systemReference, instance, name, topic, consumerGroup);
			}
		}
		#endregion

		#region Instance Starter
		//--------------------------------------------------------------------
		private void Start<T, TKafkaKey, TKafkaMessage>(out object systemReference, ConsumerTopicInstance<T, TKafkaKey, TKafkaMessage> instance, string zookeeperAddress, int zookeeperPort, string name, string topic, string consumerGroup)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// Topic and group are set before any endpoint is added and before registration, so
				// the reader is fully configured when its Start runs.
				instance.SetTopic(topic, consumerGroup);
				// Exactly one endpoint is added here, and zookeeperAddress and zookeeperPort are
				// passed through unchecked.
				instance.AddZookeeper(zookeeperAddress, zookeeperPort);
				// Registration runs before Start, so if Instances.Add throws on a duplicate Name
				// the reader is never started and systemReference is never assigned. Names must
				// be unique across all payload kinds because every reader shares this one dictionary.
				this.Instances.Add(instance.Name, instance);
				try
				{
					instance.Start();
				}
				catch
				{
					// Removing the entry by Name undoes the registration, so a failed start can be
					// retried with the same name. The original exception is rethrown with its
					// stack trace intact, and systemReference is never assigned to the caller.
					this.Instances.Remove(instance.Name);
					throw;
				}
				// The reader itself becomes the caller's handle. The control methods below cast it
				// back to IConsumerTopicInstance, and ReleaseNgMessage casts it to the concrete
				// CMessage reader type.
				systemReference = instance;
			}
		}
		//--------------------------------------------------------------------
		private void Start<T, TKafkaKey, TKafkaMessage>(out object systemReference, ConsumerTopicInstance<T, TKafkaKey, TKafkaMessage> instance, IEnumerable<ZookeeperBinding> zookeepers, string name, string topic, string consumerGroup)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				instance.SetTopic(topic, consumerGroup);
				// An empty zookeepers sequence adds no endpoint. A null sequence throws
				// NullReferenceException in the foreach before the reader is registered.
				foreach (var zookeeper in zookeepers)
				{
					instance.AddZookeeper(zookeeper.Address, zookeeper.Port);
				}
				this.Instances.Add(instance.Name, instance);
				try
				{
					instance.Start();
				}
				catch
				{
					this.Instances.Remove(instance.Name);
					throw;
				}
				systemReference = instance;
			}
		}
		//--------------------------------------------------------------------
		private void Start<T, TKafkaKey, TKafkaMessage>(out object systemReference, ConsumerTopicInstance<T, TKafkaKey, TKafkaMessage> instance, string name, string topic, string consumerGroup)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				instance.SetTopic(topic, consumerGroup);
				this.Instances.Add(instance.Name, instance);
				try
				{
					instance.Start();
				}
				catch
				{
					this.Instances.Remove(instance.Name);
					throw;
				}
				systemReference = instance;
			}
		}
		#endregion

		#region Instance control
		//--------------------------------------------------------------------
		public void Cancel(object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// Unlike Pause, Resume and CommitOffsets, this method has no null guard, so a null
				// reference throws when Name is read. The entry is removed before the reader is
				// cancelled, which frees the name even if the reader's Cancel throws.
				var instance = (IConsumerTopicInstance)systemReference;
				this.Instances.Remove(instance.Name);
				instance.Cancel();
			}
		}
		//--------------------------------------------------------------------
		public void Cancel(ref object systemReferenceConsumer)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				this.Cancel(systemReferenceConsumer);
				// Clearing the caller's variable after cancelling turns any later Pause, Resume or
				// CommitOffsets call made with it into a no-op, through their null checks.
				systemReferenceConsumer = null;
			}
		}
		//--------------------------------------------------------------------
		public void Pause(object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// obviously can be called prior to creating the topic instance
				if (systemReference == null)
					return;

				// A non-null object that is not an IConsumerTopicInstance throws
				// InvalidCastException here, and the same holds for Resume and CommitOffsets.
				var instance = (IConsumerTopicInstance)systemReference;
				instance.Pause();
			}
		}
		//--------------------------------------------------------------------
		public void Resume(object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// obviously can be called prior to creating the topic instance
				if (systemReference == null)
					return;

				var instance = (IConsumerTopicInstance)systemReference;
				instance.Resume();
			}
		}
		//--------------------------------------------------------------------
		public void CommitOffsets(object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// obviously can be called prior to creating the topic instance
				if (systemReference == null)
					return;

				var instance = (IConsumerTopicInstance)systemReference;
				// The call is forwarded whatever autoCommit value the reader was started with;
				// that setting is not consulted here.
				instance.CommitOffsets();
			}
		}
		#endregion

		//--------------------------------------------------------------------
		internal IEnumerable<ConsumerStatistics> GetStatistics()
		{
			// The Select is deferred, so it reads Instances only when the result is enumerated. A
			// Start or Cancel during that enumeration makes the dictionary enumerator throw
			// InvalidOperationException.
			return this.Instances.Values.Select(c => c.Statistics);
		}
	}
}
