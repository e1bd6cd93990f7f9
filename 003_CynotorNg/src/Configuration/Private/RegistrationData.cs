using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Configuration.Private
{
    /// <summary>
    /// This is all internal data is stored for a configuration registration, it 
    /// holds a list of configuration uses that have registrated for the same configKey.
    /// </summary>
    internal class RegistrationData
    {
        /// <summary>
        /// This is the list the configuration users.
        /// </summary>
        private List<InterfaceData> _listItf;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="itf">The internal configuration use for a Value mask</param>
        /// <param name="itfRegister">the corresponding configuration user</param>
        /// <param name="ClientRef">Untyped object reference, see IConfigRegister.Create or OnConfigurationChanged</param>
        public RegistrationData(IConfigBindSet itf, IConfigRegister itfRegister, Object ClientRef)
        {
            _listItf = new List<InterfaceData>();
            _listItf.Add(new InterfaceData(itf, itfRegister, ClientRef));
            // A new key always starts out waiting for its initial configuration.
            MyState = EStatus.stInitialRequestPending;
        }

        /// <summary>
        /// The different states for the registration
        /// </summary>
        public enum EStatus
        {
            /// <summary>
            /// this registration is awaiting initial configuration value
            /// </summary>
            stInitialRequestPending = 1,

            /// <summary>
            /// this registration has received configuration value
            /// </summary>
            stListeningforChanges = 2
        }

        /// <summary>
        /// This is the current state for the registration
        /// </summary>
        public EStatus MyState { get; set; }

        /// <summary>
        /// List of configuration users which are awaiting configuration
        /// </summary>
        public List<InterfaceData> InitialRequestPendingList
        {
            // A new list is built on each read, so changing it does not affect the registration.
            get
            {
                //We need to make this a empty list instead of null for the caller
                List<InterfaceData> temp = new List<InterfaceData>();
                foreach (InterfaceData itfData in _listItf)
                {
                    if (itfData.State == InterfaceData.EItfState.stateItf_InitialRequestPending)
                    {
                        temp.Add(itfData);
                    }
                }
                return temp;
            }
        }

        /// <summary>
        /// List of configuration users which have already received configuration
        /// an wants to be notified of new configuration.
        /// </summary>
        public List<InterfaceData> ListeningForChangesList
        {
            get
            {
                //We need to make this a empty list instead of null for the caller
                List<InterfaceData> temp = new List<InterfaceData>();
                foreach (InterfaceData itfData in _listItf)
                {
                    if (itfData.State == InterfaceData.EItfState.stateItf_ListeningForChanges)
                    {
                        temp.Add(itfData);
                    }
                }
                return temp;
            }
        }
        /// <summary>
        /// This function "moves" all our configuration users to the listening for changes 
        /// "list" (they are actually all stored in the same list but with different state).
        /// </summary>
        public void SetStateToListeningForChanges()
        {
            // Clients that are already listening are left alone. MyState is not changed here;
            // callers must update it separately.
            foreach (InterfaceData itfData in _listItf)
            {
                if (itfData.State == InterfaceData.EItfState.stateItf_InitialRequestPending)
                {
                    itfData.State = InterfaceData.EItfState.stateItf_ListeningForChanges;
                }
            }
        }

        /// <summary>
        /// This returns the amount of configuration users
        /// </summary>
        public int Count
        {
            get
            {
                return _listItf.Count;
            }
        }
        /// <summary>
        /// Adds a new configuration user to the list
        /// </summary>
        /// <param name="newItfData">The InterfaceData with the configuration user</param>
        public void AddItfData(InterfaceData newItfData)
        {
            _listItf.Add(newItfData);
        }

        /// <summary>
        /// Removes a configuration user from the list
        /// </summary>
        /// <param name="ItfData">The corresponding internal configuration use</param>
        /// <returns>true if the registration was removed, false otherwise</returns>
        public Boolean RemoveItfData(InterfaceData ItfData)
        {
            // Removes the first entry whose Itf matches.
            return _listItf.Remove(ItfData);
        }
    }
}
