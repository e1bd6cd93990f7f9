/*
 * Declares bind sets for queue configuration. Each property is filled from the configuration entry
 * named in its `ConfigNameValue` attribute, and the optional entries carry default values. String
 * settings are stored raw in underscored properties and read through getters that lower-case them.
 * Queue names are therefore case-insensitive to consumers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Connections.MsMQ.Private
{
    class MQFlushAllBindSet
    {
        [ConfigNameValue("flushall", DefaultValue = "false")]
        public bool FlushAll { get; private set; }
    }

    class MQConfigBindSet
    {
        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("remotequeue")]
        public String _RemoteQueue { get; private set; }

        /// <summary>
        /// Requires `_RemoteQueue` to be set; if it is null, the getter throws
        /// `NullReferenceException`.
        /// </summary>
        public String RemoteQueue
        {
            get { return _RemoteQueue.ToLower(); }
        }

        [ConfigNameValue("remoteaddress")]
        public String _RemoteAddress { get; private set; }

        public String RemoteAddress
        {
            get { return _RemoteAddress.ToLower(); }
        }

        /// <summary>
        /// The empty-string default means a missing group yields `""` rather than throwing in
        /// `LoadBalanceGroup`.
        /// </summary>
        [ConfigNameValue("loadbalancegroup", DefaultValue = "")]
        public String _LoadBalanceGroup { get; private set; }

        public String LoadBalanceGroup
        {
            get { return _LoadBalanceGroup.ToLower(); }
        }

        [ConfigNameValue("disable", DefaultValue = "false")]
        public bool Disabled { get; private set; }

        [ConfigNameValue("flushall", DefaultValue = "false")]
        public bool FlushAll { get; private set; }
    }

    class MQFlushAllBindSetV2
    {
        [ConfigNameValue("flushall", DefaultValue = "false")]
        public bool FlushAll { get; private set; }
    }

    class MQUseConfigV1BindSet
    {
        /// <summary>
        /// Defaults to true when `_use_v1_config` is absent from the configuration.
        /// </summary>
        [ConfigNameValue("_use_v1_config", DefaultValue = "true")]
        public bool Use_v1_config { get; private set; }
    }

    class MQConfigLbgBindSet
    {
        [ConfigNameValue("loadbalancegroup", DefaultValue = "")]
        public String _LoadBalanceGroup { get; private set; }

        public String LoadBalanceGroup
        {
            get { return _LoadBalanceGroup.ToLower(); }
        }

        [ConfigNameValue("remotequeue")]
        public String _RemoteQueue { get; private set; }

        public String RemoteQueue
        {
            get { return _RemoteQueue.ToLower(); }
        }

        [ConfigNameValue("flushall", DefaultValue = "false")]
        public bool FlushAll { get; private set; }
    }

    class MQConfigNameBindSet
    {
        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("flushall", DefaultValue = "false")]
        public bool FlushAll { get; private set; }
    }

    class MQConfigServerBindSet
    {
        [ConfigNameValue("remoteaddress")]
        public String _RemoteAddress { get; private set; }

        /// <summary>
        /// Requires `_RemoteAddress` to be set; if it is null, the getter throws
        /// `NullReferenceException`.
        /// </summary>
        public String RemoteAddress
        {
            get { return _RemoteAddress.ToLower(); }
        }

        [ConfigNameValue("disable", DefaultValue = "false")]
        public bool Disabled { get; private set; }
    }

}
