using System.Collections.Generic;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Kafka.Common;

namespace Cynotor.Ng.Kafka.Consumer
{
    /// <summary>
    /// A consumer can have topics within the same zookeeper system.
    /// </summary>
    public interface Consumer
    {
        #region Start string
        //=============
        // For older applications without sections in the config file.
        void Start(IConsumer<string> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   string name,
                   bool autoCommit = true);
        //=============
        // This is the DEFAULT configuration.
        void Start(IConsumer<string> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   string zookeeperAddress, int zookeeperPort,
                   string name, string topic, string consumerGroup,
                   bool autoCommit = true);

        // With the multple zoo array which contains zookeeper information.
        void Start(IConsumer<string> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   IEnumerable<ZookeeperBinding> zookeepers,
                   string name, string topic, string consumerGroup,
                   bool autoCommit = true);

        // The topic and groupconsumer name are known by the instance.
        void Start(IConsumer<string> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   string name,
                   string topic, string consumerGroup,
                   bool autoCommit = true);
        #endregion Start string

        #region Start byte[]
        // Name is the application name displayed in the console someone is listening.

        //=============
        // For older applications without sections in the config file.
        void Start(IConsumer<byte[]> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   string name,  
                   bool autoCommit = true);
        //=============
        // For applications using the pre ! 6.0 style of sections in the config file
        // This is the DEFAULT configuration. Use the one with the name and topic
        // if you want to refer to a specific section.
        void Start(IConsumer<byte[]> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   string zookeeperAddress, int zookeeperPort,
                   string name, string topic, string consumerGroup,
                    bool autoCommit = true);

        // With the multple zoo array which contains zookeeper information.
        void Start(IConsumer<byte[]> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   IEnumerable<ZookeeperBinding> zookeepers,
                   string name, string topic, string consumerGroup,
                   bool autoCommit = true);

        // For 6.0 and onwards if you have to have multiple consumer working at the same time
        // then you name the configuration section and specify it when opening.
        // The topic and groupconsumer name are known by the instance.
        void Start(IConsumer<byte[]> interfaceConsumer,
                   object clientReference,
                   out object systemReference,
                   string name, 
                   string topic, string consumerGroup,
                   bool autoCommit = true);
        #endregion Start byte[]

        #region Start NG 
        /// <summary>
        /// The NG consumers decode each message into T, which must be a CMessage with a
        /// parameterless constructor. useMessageCache decides whether message instances are reused.
        /// </summary>
        void StartNg<T>(IConsumer<T> interfaceConsumer,
                        object clientReference,
                        out object systemReference,
                        string name,
                        bool useMessageCache, 
                        bool autoCommit = true) 
            where T : CMessage, new();
        //=============
        // For older applications without sections in the config file.
        void StartNg<T>(IConsumer<T> interfaceConsumer,
                        object clientReference,
                        out object systemReference,
                        string zookeeperAddress, int zookeeperPort,
                        string name, string topic, string consumerGroup,
                        bool useMessageCache, bool autoCommit = true)
          where T : CMessage, new();
        //=============
        // For applications using the pre ! 6.0 style of sections in the config file
        // This is the DEFAULT configuration. Use the one with the name and topic
        // if you want to refer to a specific section.
        // With the multple zoo array which contains zookeeper information.
        void StartNg<T>(IConsumer<T> interfaceConsumer,
                        object clientReference,
                        out object systemReference,
                        IEnumerable<ZookeeperBinding> zookeepers,
                        string name, string topic, string consumerGroup,
                        bool useMessageCache, bool autoCommit = true)
          where T : CMessage, new();
        //=============
        // For 6.0 and onwards if you have to have multiple consumer working at the same time
        // then you name the configuration section and specify it when opening.
        // The topic and groupconsumer name are known by the instance.
        void StartNg<T>(IConsumer<T> interfaceConsumer,
                        object clientReference,
                        out object systemReference,
                        string name, 
                        string topic, string consumerGroup,
                        bool useMessageCache, bool autoCommit = true)
            where T : CMessage, new();
        //=============
        //
        void ReleaseNgMessage<T>(object systemReference, T message)
            where T : CMessage, new();
        #endregion Start NG

        #region Start JSON
        /// <summary>
        /// The JSON consumers deserialize each message into T, which only needs a parameterless
        /// constructor.
        /// </summary>
        void StartJson<T>(IConsumer<T> interfaceConsumer,
                          object clientReference,
                          out object systemReference,
                          string name,
                          bool autoCommit = true)
            where T : new();
        //=============
        // For older applications without sections in the config file.
        void StartJson<T>(IConsumer<T> interfaceConsumer,
                          object clientReference,
                          out object systemReference,
                          string zookeeperAddress, int zookeeperPort,
                          string name, string topic, string consumerGroup,
                           bool autoCommit = true)
            where T : new();

        //=============
        // For applications using the pre ! 6.0 style of sections in the config file
        // This is the DEFAULT configuration. Use the one with the name and topic
        // if you want to refer to a specific section.
        // With the multple zoo array which contains zookeeper information.
        void StartJson<T>(IConsumer<T> interfaceConsumer,
                          object clientReference,
                          out object systemReference,
                          IEnumerable<ZookeeperBinding> zookeepers,
                          string name, string topic, string consumerGroup,
                          bool autoCommit = true)
            where T : new();

        //=============
        // For 6.0 and onwards if you have to have multiple consumer working at the same time
        // then you name the configuration section and specify it when opening.
        // The topic and groupconsumer name are known by the instance.
        void StartJson<T>(IConsumer<T> interfaceConsumer,
                          object clientReference,
                          out object systemReference,
                          string name,
                          string topic, string consumerGroup,
                          bool autoCommit = true) 
            where T : new();
        #endregion Start JSON

        /// <summary>
        /// Stops the consumer that systemReference identifies.
        /// </summary>
        void Cancel(object systemReference);
        /// <summary>
        /// Stops the consumer. Because the reference is passed by ref, this overload can clear the
        /// caller's copy.
        /// </summary>
        void Cancel(ref object systemReference);
        /// <summary>
        /// Pause and Resume stop delivery and start it again without closing the consumer.
        /// </summary>
        void Pause(object systemReference);
        void Resume(object systemReference);

        /// <summary>
        /// Commits the current offsets by hand, which is meant for consumers started with
        /// autoCommit false.
        /// </summary>
        void CommitOffsets(object systemReference);
    }
}
