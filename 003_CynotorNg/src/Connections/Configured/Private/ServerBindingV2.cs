/*
 * Maps one version 2 TCP server configuration entry to properties by value name, with defaults for
 * the optional values; ServerBinding's constructor converts it to the version 1 form.
 */
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Connections.Configured.Private
{
    class ServerBindingV2
    {
        [ConfigRegistrationKey]
        public string RegistrationKey { get; private set; }

        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("protocoltype")]
        public ProtocolType ProtocolType { get; private set; }

        [ConfigNameValue("address", DefaultValue = "")]
        public string Address { get; private set; }

        [ConfigNameValue("portnr")]
        public int Port { get; private set; }

        [ConfigNameValue("disabled", DefaultValue = "false")]
        public bool Disabled { get; private set; }

        //TLS
        [ConfigNameValue("ssl", DefaultValue = "false")]
        public bool Ssl { get; private set; }

        [ConfigNameValue("ssl_enforcetrusted", DefaultValue = "false")]
        public bool EnforceTrusted { get; private set; }

        /// <summary>
        /// The conversion reads this only while Ssl is true.
        /// </summary>
        [ConfigNameValue("ssl_certificatename", DefaultValue = "")]
        public string CertificateName { get; private set; }

    }
}
