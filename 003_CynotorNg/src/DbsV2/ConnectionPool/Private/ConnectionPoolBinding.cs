/*
 * Holds one connection pool's settings, each property filled from the configuration key named in
 * its ConfigNameValue attribute. Every key except name and poolsize defaults to an empty string.
 */
using System.ComponentModel;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Private
{
    internal class ConnectionPoolBinding
    {
        [ConfigNameValue("name")]
        public string PoolName { get; private set; }
        [ConfigNameValue("datasource", DefaultValue = "")]
        public string DataSource { get; private set; }
        [ConfigNameValue("username", DefaultValue = "")]
        public string Username { get; private set; }
        [ConfigNameValue("password", DefaultValue = "")]
        public string Password { get; private set; }
        [ConfigNameValue("poolsize")]
        public uint PoolSize { get; private set; }
        /// <summary>
        /// The raw string that UseConnectionString selects. For example, a binding with a name,
        /// datasource and password but no username uses it.
        /// </summary>
        [ConfigNameValue("connectionstring", DefaultValue = "")]
        public string ConnectionString { get; private set; }
        /// <summary>
        /// Uses the raw connection string when any of name, data source, username or password is null or empty.
        /// </summary>
        public bool UseConnectionString { get { return string.IsNullOrEmpty(PoolName) || string.IsNullOrEmpty(DataSource) || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password); } }
    }
}
