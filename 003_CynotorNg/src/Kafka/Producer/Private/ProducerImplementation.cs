/*
 * Keeps a list of started topic producers and routes calls to them through an opaque handle.
 * StartTopic builds and starts a ProducerTopicInstance for a partitioner type, adds it to the list
 * and returns it as systemReference. WriteTopic and CancelTopic cast that handle back, so it must
 * be one that StartTopic returned. GetStatistics projects the statistics of each instance still in
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kafka.Client.Producers;
using Cynotor.Ng.Kafka.Common;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Kafka.Producer;

namespace Cynotor.Ng.Kafka.Producer.Private {
	internal class ProducerImplementation : Producer {
		internal static readonly ProducerImplementation Instance = new ProducerImplementation();

		private readonly List<IProducerTopicInstance> Instances = new List<IProducerTopicInstance>();

		private ProducerImplementation() {
		}

		public bool Init() {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				return true;
			}
		}

		public void Exit() {
		}

		public void StartTopic(ITopic topicInterface, object clientReference, out object systemReference, string topic) {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				// When no partitioner type is given, DummyPartitioner is used; its Partition
				// returns 0 for every key.
				StartTopic<DummyPartitioner>(topicInterface, clientReference, out systemReference, topic);
			}
		}

		public void StartTopic<Partitioner>(ITopic topicInterface, object clientReference, out object systemReference, string topic) where Partitioner : IPartitioner {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				ProducerTopicInstance<Partitioner> instance = new ProducerTopicInstance<Partitioner>(topicInterface, clientReference, topic);
				// Start runs before the instance is added, so an instance whose Start throws is
				// neither listed nor returned.
				instance.Start();
				Instances.Add(instance);
				systemReference = instance;
			}
		}

		public void WriteTopic(object systemReference, byte[] data, object partitionKey = null) {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				((IProducerTopicInstance)systemReference).Write(new ArraySegment<byte>(data, 0, data.Length), partitionKey);
			}
		}

		public void WriteTopic(object systemReference, ArraySegment<byte> data, object partitionKey = null) {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				((IProducerTopicInstance)systemReference).Write(data, partitionKey);
			}
		}

		public void CancelTopic(object systemReference) {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				IProducerTopicInstance instance = (IProducerTopicInstance)systemReference;
				// Removing the instance before Cancel keeps GetStatistics from reporting the
				// cancelled topic.
				Instances.Remove(instance);
				instance.Cancel();
			}
		}

		public void CancelTopic(ref object systemReference) {
			using(CLogTrace.FwFunctionEntry(Activity.Kafka)) {
				CancelTopic(systemReference);
				// Clears the caller's handle so the cancelled instance is no longer reachable
				// through it.
				systemReference = null;
			}
		}

		internal IEnumerable<ProducerStatistics> GetStatistics() {
			// The projection is lazy and reads Instances only when enumerated, so starting or
			// cancelling a topic during that enumeration makes it throw.
			return Instances.Select(c => c.Statistics);
		}
	}

	class DummyPartitioner : IPartitioner {
		public Int32 Partition(Object key, Int32 numPartitions) {
			return 0;
		}
	}
}
