using System;
using System.Collections.Generic;
using System.Linq;

namespace Cynotor.Ng.Configuration.Private
{
    /// <summary>
    /// Registrations indexed by lower-cased config key. Each key holds every client registered on
    /// it.
    /// </summary>
    internal class dbsRegistrations
    {
        /// <summary>
        /// Contains all RegistrationData, the key is the ConfigKey of the registration.
        /// </summary>
        private Dictionary<String, RegistrationData> _dbs;
        public dbsRegistrations()
        {
            _dbs = new Dictionary<string, RegistrationData>();
        }

        public void Clear()
        {
            _dbs.Clear();
        }
        /// <summary>
        /// Saves the registration for a specified configKey and the corresponding interface
        /// in the dbs.
        /// </summary>
        /// <param name="sRegistrationKey">The configKey</param>
        /// <param name="itf">The corresponding internal configuration use, for a Value mask (see ConfigBinding)</param>
        /// <param name="itfRegister">the corresponding configuration user (public interface)</param>
        /// <param name="ClientRef">Untyped object reference, see IConfigRegister.Create or OnConfigurationChanged</param>
        /// <param name="bFirstRegistration">true if this is the first registration for this 
        /// configKey. false if there already was a registration on the configkey.</param>
        /// <param name="RegistrationState">The state of the configkey registration (E.g. is 
        /// still awaiting initial configuration)</param>
        public void Save(String sRegistrationKey,
            IConfigBindSet itf,
            IConfigRegister itfRegister,
            Object ClientRef,
            out Boolean bFirstRegistration,
            out RegistrationData.EStatus RegistrationState)
        {
            // The out values tell the caller whether an initial request still needs to be sent to
            // the service. A later client on a known key gets the key's current state instead.
            bFirstRegistration = true;
            String sKey = sRegistrationKey.ToLower();
            if (_dbs.ContainsKey(sKey))
            {
                RegistrationData rD = _dbs[sKey];
                RegistrationState = rD.MyState;
                // Duplicates are not checked; registering the same itf twice adds a second entry.
                rD.AddItfData(new InterfaceData(itf, itfRegister, ClientRef));
                bFirstRegistration = false;
            }
            else
            {
                _dbs[sKey] = new RegistrationData(itf, itfRegister, ClientRef);
                RegistrationState = RegistrationData.EStatus.stInitialRequestPending;
            }
        }

        /// <summary>
        /// Removes a registration with corresponding interface from the dbs.
        /// </summary>
        /// <param name="sRegistrationKey">The configkey to remove from the dbs</param>
        /// <param name="itf">The internal configuration user for a Value mask</param>
        /// <param name="itfRegister">The configuration user</param>
        /// <param name="ClientRef">Untyped object reference, see IConfigRegister.Create or OnConfigurationChanged</param>
        /// <param name="bAllItfRemoved">True if there are no more users for this configuration key, else false</param>
        /// <returns></returns>
        public Boolean Remove(String sRegistrationKey,
            IConfigBindSet itf,
            IConfigRegister itfRegister,
            Object ClientRef,
            out Boolean bAllItfRemoved)
        {
            bAllItfRemoved = false;
            String sKey = sRegistrationKey.ToLower();
            if (_dbs.ContainsKey(sKey))
            {
                RegistrationData rD = _dbs[sKey];
                // Matching uses InterfaceData.Equals, so only itf is compared, and one matching
                // entry is removed. The result is still true when nothing matched, as long as the
                // key exists.
                rD.RemoveItfData(new InterfaceData(itf, itfRegister, ClientRef));
                if (rD.Count == 0)
                {
                    //This was the last registration
                    bAllItfRemoved = true;
                    // Empty keys are dropped, so Count reflects only keys that still have users.
                    _dbs.Remove(sKey);
                }
                return true;                
            }
            return false;
        }
        /// <summary>
        /// Fetches all the configkeys in the dbs as an array of strings
        /// </summary>
        /// <returns>Array of configkeys, else null</returns>
        public String[] FetchAllRegistrationKeys()
        {
            // Callers must handle null here, not an empty array.
            if (_dbs.Count == 0) return null;
            return _dbs.Keys.ToArray();
        }

        /// <summary>
        /// Returns the registrationData for a configKey from the dbs
        /// </summary>
        /// <param name="sRegistrationKey"></param>
        /// <returns></returns>
        public RegistrationData Fetch(String sRegistrationKey)
        {
            RegistrationData rD = null;
            // Returns null when the key is unknown.
            _dbs.TryGetValue(sRegistrationKey.ToLower(), out rD);
            return rD;
        }

        /// <summary>
        /// Returns the count of the configkeys in the dbs
        /// </summary>
        /// <returns>The count of the configkeys in the dbs</returns>
        public int Count()
        {
            return _dbs.Count;
        }
    }
}
