/*
 * Starts Kafka consumers by configured name and keeps names bound to topics as configuration
 * changes. Each public starter rejects a blank name, traces it, wraps the callback in the instance
 * type for its payload (string, bytes, NG message, JSON) and hands it to StartConfigured, which
 * looks the name up in Topics for the topic and consumer group passed to the general Start. The
 * configuration callbacks keep Topics in step with added, changed and deleted bindings; on add or
 * change BindTopic pushes the binding into any instance held under that name in Instances, so
 * starting and configuring may come in either order.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Kafka.Consumer.Private
{
	/// <summary>
	/// The name-only starters: topic and consumer group come from the configured topic of that name
	/// (kafka\topics\). An instance whose name is not configured yet waits until ISubScribe_New brings it.
	/// </summary>
	public sealed partial class ConsumerImplementation
	{
		//--------------------------------------------------------------------
		public void Start(IConsumer<string> interfaceConsumer, object clientReference, out object systemReference, string name, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// Checked first, so a blank or whitespace name throws ArgumentException before any
				// instance is built or traced.
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);

				var instance = new StringConsumerTopicInstance(interfaceConsumer, clientReference, name, true, autoCommit);
				StartConfigured(out systemReference, instance, name);
			}
		}
		//--------------------------------------------------------------------
		public void Start(IConsumer<byte[]> interfaceConsumer, object clientReference, out object systemReference, string name, bool autoCommit = true)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);

				var instance = new BinaryConsumerTopicInstance(interfaceConsumer, clientReference, name, true, autoCommit);
				StartConfigured(out systemReference, instance, name);
			}
		}
		//--------------------------------------------------------------------
		public void StartNg<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, string name, bool useMessageCache, bool autoCommit = true) where T : CMessage, new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);

				// useMessageCache reaches only this instance type; the string, binary and JSON
				// starters have no such option.
				var instance = new NgMessageConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, useMessageCache, true, autoCommit);
				StartConfigured(out systemReference, instance, name);
			}
		}
		//--------------------------------------------------------------------
		public void StartJson<T>(IConsumer<T> interfaceConsumer, object clientReference, out object systemReference, string name, bool autoCommit = true) where T : new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name cannot be empty", nameof(name));

				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Name\t        ", name);

				var instance = new JsonConsumerTopicInstance<T>(interfaceConsumer, clientReference, name, true, autoCommit);
				StartConfigured(out systemReference, instance, name);
			}
		}
		//--------------------------------------------------------------------
		private void StartConfigured<T, TKafkaKey, TKafkaMessage>(out object systemReference, ConsumerTopicInstance<T, TKafkaKey, TKafkaMessage> instance, string name)
		{
			TopicBinding binding;
			// A name not configured yet leaves binding null, so Start gets a null topic and
			// consumer group; a later ISubScribe_New for that name supplies them through
			// BindTopic.
			this.Topics.TryGetValue(name, out binding);
			Start(out systemReference, instance, name, binding?.Topic, binding?.ConsumerGroup);
		}

		#region ISubScribe<TopicBinding>
		//--------------------------------------------------------------------
		void ISubScribe<TopicBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, TopicBinding newConfig)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// The indexer overwrites a binding already stored under this name instead of
				// throwing as Add would.
				this.Topics[newConfig.Name] = newConfig;
				BindTopic(newConfig);
			}
		}
		//--------------------------------------------------------------------
		void ISubScribe<TopicBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, TopicBinding oldConfig, TopicBinding newConfig)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// Removing the old name first handles a rename: changing binding "a" to "b" leaves
				// only "b" in Topics. An instance started as "a" is not rebound, since BindTopic
				// looks up the new name.
				this.Topics.Remove(oldConfig.Name);
				this.Topics[newConfig.Name] = newConfig;
				BindTopic(newConfig);
			}
		}
		//--------------------------------------------------------------------
		void ISubScribe<TopicBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, TopicBinding deletedConfig)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Kafka))
			{
				// A running reader keeps its topic; only later starts miss it.
				this.Topics.Remove(deletedConfig.Name);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives a started instance of that name its topic; one waiting for it starts reading now (one already
		/// reading keeps its consumer).
		/// </summary>
		private void BindTopic(TopicBinding binding)
		{
			IConsumerTopicInstance instance;
			// With no instance under this name nothing more happens; the binding waits in Topics
			// for the next name-only start.
			if (this.Instances.TryGetValue(binding.Name, out instance))
			{
				// The topic is set before Start so the instance begins reading from the new topic
				// and group.
				instance.SetTopic(binding.Topic, binding.ConsumerGroup);
				instance.Start();
			}
		}
		#endregion
	}
}
