/*
 * Holds a broker's address and port, each tagged with a ConfigNameValue key, and builds a fresh
 * http Uri from them on every read of Uri.
 */
using System;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Kafka.Common
{
    internal class BrokerBinding
    {
        [ConfigNameValue("address")]
        public string Address { get; private set; }

        [ConfigNameValue("port")]
        public int Port { get; private set; }

        public Uri Uri
        {
            get
            {
                var builder = new UriBuilder("http", Address, Port);
                return builder.Uri;
            }
        }
    }
}
