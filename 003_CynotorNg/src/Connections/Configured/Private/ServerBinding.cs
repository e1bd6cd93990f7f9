/*
 * Describes one TCP server binding, filled either from a version 1 configuration entry through its
 * attribute-mapped properties and their defaults, or from a ServerBindingV2 through the converting
 * constructor. SSL use is derived rather than stored: UseSsl is true exactly when a server
 * certificate name is present.
 */
using System;

using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Connections.Configured.Private
{
    class ServerBinding
    {
        [ConfigRegistrationKey]
        public string RegistrationKey { get; private set; }

        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("portnr")]
        public int Port { get; private set; }

        [ConfigNameValue("address", DefaultValue = "0.0.0.0")]
        public string EndpointAddress { get; private set; }

        [ConfigNameValue("connectiontype", DefaultValue = "Cynotor")]
        public DataProtocol DataProtocol { get; private set; }

        [ConfigNameValue("disable", DefaultValue = "false")]
        public bool Disabled { get; private set; }

        /// <summary>
        /// A null or empty certificate name means plain TCP; any other value switches SSL on.
        /// </summary>
        public bool UseSsl { get { return String.IsNullOrEmpty(sslServerCertificateName) == false; } }

        [ConfigNameValue("ssl_servercertificate", DefaultValue = "")]
        public string sslServerCertificateName { get;
            private set;
        }

        [ConfigNameValue("ssl_allowedclientcertificates", DefaultValue = "")]
        public string allowedClientCertificates 
        { get;
            private set;
        }

        //-------------------------------------------------------------------------
        public ServerBinding()
        {
        }

        //-------------------------------------------------------------------------
        public ServerBinding(ServerBindingV2 binding)
        {
            // Name and RegistrationKey are copied unchanged, so every conversion of the same
            // version 2 entry produces the same storage key.
            this.RegistrationKey = binding.RegistrationKey;
            this.Name = binding.Name;
            this.EndpointAddress = binding.Address;
            this.Port = binding.Port;

            // A protocol type not listed here leaves DataProtocol at the enum default rather than
            // at the "Cynotor" default of the version 1 configuration.
            switch (binding.ProtocolType)
            {
                case ProtocolType.PlainTCP:
                    this.DataProtocol = DataProtocol.Raw;
                    break;
                case ProtocolType.LengthHeader:
                    this.DataProtocol = DataProtocol.Tpkt;
                    break;
                case ProtocolType.CynotorHeader:
                    this.DataProtocol = DataProtocol.Cynotor;
                    break;
            }

            if (binding.Ssl)
            {
                // The certificate name is kept only when Ssl is set; otherwise it is blanked, so
                // UseSsl reads false even if a name was configured.
                this.sslServerCertificateName = binding.CertificateName;
            }
            else
            {
                this.sslServerCertificateName = string.Empty;
            }

            // Converted bindings carry no list of allowed client certificates.
            this.allowedClientCertificates = string.Empty;
        }

    }
}
