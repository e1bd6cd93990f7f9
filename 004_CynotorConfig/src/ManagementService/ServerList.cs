using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Config.ManagementService
{
    /// <summary>
    /// The list serves as its own enumerator with a single shared index, so two enumerations at
    /// once would disturb each other.
    /// </summary>
    class ServerList : IEnumerator, IEnumerable
    {
        #region Singleton
        // Singleton pattern inspired by https://msdn.microsoft.com/en-us/library/bb384474.aspx
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public static readonly ServerList Instance = new ServerList();

        #endregion

        private List<Server> _Servers = new List<Server>();

        #region Add/Remove publics
        /// <summary>
        /// Adds a server, starts a lookup and executes a registration once an IP address has been found
        /// </summary>
        /// <param name="name">Name of the managementserver</param>
        /// <param name="endpoint">DNS name of the managementserver</param>
        /// <param name="eindport">Portnumber that the management server uses</param>
        public void Add(string name, string endpoint, int eindport)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                _Servers.Add(new Server(name, endpoint, eindport));
            }
        }
        #endregion
        #region Publics
        /// <summary>
        /// Access a Server object
        /// </summary>
        /// <param name="name">Name of the managementserver</param>
        /// <returns>A Server class, or null of it doesnt exist</returns>
        public Server this[string name]
        {
            get
            {
                // Name lookup ignores case; SingleOrDefault throws if two servers share a name.
                return _Servers.SingleOrDefault(x => string.Compare(x.Name, name, true) == 0);
            }
        }
        #endregion

        #region IEnumerator
        object IEnumerator.Current
        {
            get { return _Servers.ElementAt(_CurrentIndex); }
        }

        bool IEnumerator.MoveNext()
        {
            return (++_CurrentIndex < _Servers.Count);
        }

        void IEnumerator.Reset()
        {
            _CurrentIndex = -1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Resets the shared index so each foreach starts at the first server.
            _CurrentIndex = -1;
            return this;
        }

        #endregion
        private int _CurrentIndex = -1;
    }
}
