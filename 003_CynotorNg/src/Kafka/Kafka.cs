/*
 * Acts as the single entry point to the Kafka layer and exposes the consumer, producer and message
 * singletons. Init sets the client id and starts the broker and Zookeeper managers, then
 * initialises the producer before the consumer. Exit shuts them down in reverse order under the
 * framework lock.
 */
using Cynotor.Ng.Kafka.Consumer.Private;
using Cynotor.Ng.Kafka.Producer.Private;
using Cynotor.Ng.Kafka.Common;
using Cynotor.Ng.Kafka.Message.Private;

namespace Cynotor.Ng.Kafka{
	public class Kafka {
		internal static Kafka Instance { get; } = new Kafka();

		public Consumer.Consumer consumer { get; } = ConsumerImplementation.Instance;
		public Producer.Producer producer { get; } = ProducerImplementation.Instance;
		public Message.Message message { get; } = MessageImplementation.Instance;

		internal string ClientId;

		private Kafka() {
		}

		internal bool Init() {
			// For application name "app", instance 2 and host "h1", the id becomes "app[2]@h1".
			ClientId = string.Format("{0}[{1}]@{2}", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstanceNumber, cynotor.ng.HostName);

			BrokerManager.Instance.Start();
			ZookeeperManager.Instance.Start();

			// Because && short-circuits, consumer Init is not called when producer Init fails.
			if(ProducerImplementation.Instance.Init() && ConsumerImplementation.Instance.Init()) {
				return true;
			}
			return false;
		}

		internal void Exit() {
			lock(cynotor.ng.synchronization) {
				ConsumerImplementation.Instance.Exit();
				ProducerImplementation.Instance.Exit();
				ZookeeperManager.Instance.Cancel();
				BrokerManager.Instance.Cancel();
			}
		}
	}
}
