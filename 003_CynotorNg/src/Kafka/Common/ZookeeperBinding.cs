/*
 * Configuration-mapped Zookeeper endpoint made of an address and a port, filled from the "address"
 * and "port" values. Two bindings are equal when the addresses match ignoring case and the ports
 * are equal, which ZookeeperManager relies on when removing entries.
 */
using System;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Kafka.Common
{
    public class ZookeeperBinding
    {
        [ConfigNameValue("address")]
        public string Address { get; set; }
        [ConfigNameValue("port")]
        public int Port { get; set; }

        public override bool Equals(object obj)
        {
            var binding = obj as ZookeeperBinding;
            if (binding == null)
            {
                return false;
            }

            return string.Equals(Address, binding.Address, StringComparison.OrdinalIgnoreCase) &&
                Port == binding.Port;
        }

        public override int GetHashCode()
        {
            // Uses only the address hash when an address is set; the port affects the hash only
            // when Address is null.
            var hashCode = Address?.GetHashCode() ?? Port.GetHashCode();
            return hashCode.GetHashCode();
        }
    }
}
