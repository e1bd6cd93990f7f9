/*
 * Holds two shapes of client connection configuration, each filled from the configuration value
 * named in its property attributes, and converts the newer shape into the older one.
 * ClientBindingV2 has a protocol type, an SSL flag and a separate flag for using a client
 * certificate. The ClientBinding constructor that takes a ClientBindingV2 maps the protocol to a
 * DataProtocol, copies the plain fields, and keeps the certificate name only when that flag is
 * set, so that ClientInstance works with the ClientBinding form alone.
 */
using Cynotor.Ng.ConfigurationV2;
//=========================================== Cynotor.Ng.Connections.Configured.Private Begin =======================================
namespace Cynotor.Ng.Connections.Configured.Private
{
    /// <summary>
    /// Older flat shape of a client binding; the parameterless constructor leaves every property at
    /// its default until the private setters are filled.
    /// </summary>
    internal class ClientBinding
    {
        [ConfigRegistrationKey]
        public string RegistrationKey { get; private set; }
        [ConfigNameValue("name")]
        public string Name { get; private set; }
        [ConfigNameValue("address")]
        public string EndpointAddress { get; private set; }
        [ConfigNameValue("portnr")]
        public int Port { get; private set; }
        /// <summary>
        /// The older shape names the protocol directly, while ClientBindingV2 uses ProtocolType and
        /// is mapped onto this property by the converting constructor.
        /// </summary>
        [ConfigNameValue("connectiontype", DefaultValue = "Cynotor")]
        public DataProtocol DataProtocol { get; private set; }
        [ConfigNameValue("disable", DefaultValue = "false")]
        public bool Disabled { get; private set; }
        [ConfigNameValue("ssl_use", DefaultValue = "false")]
        public bool UseSsl { get; private set; }
        [ConfigNameValue("ssl_verifyservercertificate", DefaultValue = "false")]
        public bool sslVerifyServerCertificate { get; private set; }
        [ConfigNameValue("ssl_clientcertificate", DefaultValue = "")]
        public string sslClientCertificate { get; private set; }

        public ClientBinding()
        {
        }

        /// <summary>
        /// Example: a V2 binding with ProtocolType.LengthHeader, Ssl true and UseClientCertificate
        /// false yields DataProtocol.Tpkt, UseSsl true and an empty sslClientCertificate.
        /// </summary>
        public ClientBinding(ClientBindingV2 binding)
        {
            RegistrationKey = binding.RegistrationKey;
            Name = binding.Name;
            EndpointAddress = binding.Address;
            Port = binding.Port;
            // A ProtocolType outside the three handled cases leaves DataProtocol at its enum
            // default, because there is no default branch.
            switch (binding.ProtocolType)
            {
                case ProtocolType.PlainTCP:
                    DataProtocol = DataProtocol.Raw;
                    break;
                case ProtocolType.LengthHeader:
                    DataProtocol = DataProtocol.Tpkt;
                    break;
                case ProtocolType.CynotorHeader:
                    DataProtocol = DataProtocol.Cynotor;
                    break;
            }
            Disabled = binding.Disabled;
            UseSsl = binding.Ssl;
            sslVerifyServerCertificate = binding.VerifyServerCertificate;
            // When UseClientCertificate is false, the certificate name is dropped even if
            // CertificateName is set; ClientInstance then shows "<no certificate>" in its SSL
            // statistics.
            if (binding.UseClientCertificate)
            {
                sslClientCertificate = binding.CertificateName;
            }
            else {
                sslClientCertificate = string.Empty;
            }
        }
    }

    /// <summary>
    /// Newer binding shape; it is turned into a ClientBinding by the constructor above before it is
    /// used.
    /// </summary>
    internal class ClientBindingV2
    {
        [ConfigRegistrationKey]
        public string RegistrationKey { get; private set; }
        [ConfigNameValue("name")]
        public string Name { get; private set; }
        [ConfigNameValue("protocoltype")]
        public ProtocolType ProtocolType { get; private set; }
        [ConfigNameValue("address")]
        public string Address { get; private set; }
        [ConfigNameValue("portnr")]
        public int Port { get; private set; }
        [ConfigNameValue("disabled", DefaultValue = "false")]
        public bool Disabled { get; private set; }
        [ConfigNameValue("ssl", DefaultValue = "false")]
        public bool Ssl { get; private set; }
        [ConfigNameValue("ssl_verifyservercertificate", DefaultValue = "false")]
        public bool VerifyServerCertificate { get; private set; }
        [ConfigNameValue("ssl_useclientcertificate", DefaultValue = "false")]
        public bool UseClientCertificate { get; private set; }
        [ConfigNameValue("ssl_certificatename", DefaultValue = "")]
        public string CertificateName { get; private set; }
    }
}
//============================================ Cynotor.Ng.Connections.Configured.Private End ========================================
