/*
 * Holds one named Elastic connection setup read from configuration. Each attribute ties a property
 * to a config name, with defaults given as strings. Each entry in the node list combines its
 * scheme, host and port into a URI for the connection pool.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Database.Elastic.Private
{
    internal class ElasticConfiguration
    {
        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("sniffingpool", DefaultValue = "1")]
        public int SniffingPool{ get; set; }

        /// <summary>
        /// Any nonzero value selects a sniffing pool, and the default of 1 makes sniffing the
        /// normal case.
        /// </summary>
        public bool UseSniffingPool => SniffingPool != 0;

        [ConfigTreeNodes("nodes")]
        public List<ElasticNode> Nodes { get; set; }

        [ConfigNameValue("username", DefaultValue = "")]
        public string Username { get; private set; } 

        [ConfigNameValue("password", DefaultValue = "")]
        public string Password { get; private set; } 

        internal class ElasticNode
        {
            [ConfigNameValue("hostname")]
            public string Hostname { get; private set; }

            [ConfigNameValue("port", DefaultValue = "9200")]
            public int Port { get; private set; }

            [ConfigNameValue("scheme", DefaultValue = "http")]
            public string Scheme { get; private set; }

            public Uri Uri => new UriBuilder(Scheme, Hostname, Port).Uri;
        }
    }
}
