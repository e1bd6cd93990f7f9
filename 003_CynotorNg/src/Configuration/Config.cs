/*
 * Keeps the application's copy of configuration values delivered by a management service and
 * reports changes to the application interfaces registered for them. Init builds absolute key
 * prefixes for six locations and, when the framework connects to the service, sends an initial
 * request. Each incoming message is cloned into one shared receive buffer and handled by
 * HandleMessage, which ignores configuration until the initial answer arrives. A configuration
 * message is split against the stored values into insert, update and delete sets, the listeners of
 * each registered key are notified, and only then are the changes applied to the stored values.
 * Register and Unregister run under the shared framework lock, keep the registration store and
 * tell the service about first and last registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.ConfigurationV2.Private;
using Cynotor.Ng.Configuration.Private;
using System.Diagnostics;

namespace Cynotor.Ng.Configuration
{
    /// <summary>
    /// Maintains the singleton object per entity for the Configuration Area.
    /// </summary>
    public class Config : ITimers, IManagementServiceConnection
    {
        /// <summary>
        /// Created by the static initializer, so the constructor has run before any caller reaches
        /// Instance. Init must still be called before Register, Unregister or message handling,
        /// because the location prefixes in _ConfigAreas are only built there.
        /// </summary>
        private static Config _instance = new Config();
        /// <summary>
        /// Created and started only in Init, when the framework connects to the management service.
        /// The writes in Init, Register and Unregister and the Cancel in Exit check the same
        /// framework flag first.
        /// </summary>
        private ManagementServiceConnection _ManagementConnection;
        /// <summary>
        /// A single receive buffer shared by both entry points. Each inbound message is cloned into
        /// it and then read by HandleMessage and the processing steps, so a message's contents last
        /// only until the next one is cloned over it.
        /// </summary>
        private ManagementServiceMessage _RxMes;    // Configuration delivery
        /// <summary>
        /// A single send buffer reused for every outbound request. Each sender clears it and sets
        /// the type and version sections before filling its own part and writing it.
        /// </summary>
        private ManagementServiceMessage _TxMes;    // Configuration registration
        private string _sAppName;
        private string _sAppVersion;
        /// <summary>
        /// The application instance as text. It forms part of the initial request key and of both
        /// machine-specific location prefixes.
        /// </summary>
        private string _iInstance;
        /// <summary>
        /// The values currently applied, keyed by storage key and value name. The processing steps
        /// read it as the state before the current message, and FillActualWithChanges is the step
        /// that brings it up to date.
        /// </summary>
        private dbsConfig _dbsActual;
        /// <summary>
        /// The insert elements of the current message, keeping the first element for each key. It
        /// is the input to FillUpdateDbs.
        /// </summary>
        private dbsConfig _dbsNew;
        /// <summary>
        /// The entries of _dbsNew whose key is not yet in _dbsActual.
        /// </summary>
        private dbsConfig _dbsInsert;
        /// <summary>
        /// The stored values of keys whose incoming value differs. It is paired key for key with
        /// _dbsUpdNew, which holds the incoming values.
        /// </summary>
        private dbsConfig _dbsUpdOld;
        private dbsConfig _dbsUpdNew;
        /// <summary>
        /// The delete elements of the current message.
        /// </summary>
        private dbsConfig _dbsDelete;
        /// <summary>
        /// The interfaces registered per absolute key, together with the key's state, such as an
        /// initial request still pending or listening for changes.
        /// </summary>
        private dbsRegistrations _dbsRegistration;

        /// <summary>
        /// The absolute key prefixes, indexed by EConfigLocation cast to int. Register and
        /// Unregister use them to build absolute keys, and TranslateLocation uses them to turn
        /// absolute keys back into a location and a relative key.
        /// </summary>
        private string[] _ConfigAreas;

        /// <summary>
        /// A global central point of reference for the configuration area.
        /// </summary>
        internal static Config Instance
        {
            get { return Config._instance; }
        }

        /// <summary>
        /// Only allocates the empty stores and message buffers and sets the waiting state. Nothing
        /// here depends on the application identity, which Init reads later.
        /// </summary>
        internal Config()
        {
            this._RxMes = new ManagementServiceMessage();    // Configuration delivery
            this._TxMes = new ManagementServiceMessage();    // Configuration registration
            this._dbsNew = new dbsConfig();
            this._dbsActual = new dbsConfig();
            this._dbsInsert = new dbsConfig();
            this._dbsUpdOld = new dbsConfig();
            this._dbsUpdNew = new dbsConfig();
            this._dbsDelete = new dbsConfig();
            this._dbsRegistration = new dbsRegistrations();
            this._eMyState = ConfigState.eWaitingOnInitinalConfig;
        }

        /// <summary>
        /// Reads the application's name, version and instance. When connected, it starts the
        /// connection and sends the initial configuration request. In every case it then builds the
        /// location prefixes and marks the object as initialised.
        /// </summary>
        internal void Init()
        {
            this._iInstance = cynotor.ng.ApplicationInstance;
            // The name is lower-cased once, so the initial request key and every location prefix
            // built from it use the same lower-case spelling.
            this._sAppName = cynotor.ng.ApplicationName.ToLower();
            this._sAppVersion = cynotor.ng.ApplicationVersion;

            // Without a service connection the state goes straight to running and no request is
            // sent. Configuration can then only reach this object through InsertConfiguration.
            if (Cynotor.CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
            {
                this._eMyState = ConfigState.eWaitingOnInitinalConfig;
                this._ManagementConnection = new ManagementServiceConnection();

                // The connection is started with this object as its callback, so received messages
                // come back through IManagementServiceConnection_MessageRxd.
                this._ManagementConnection.Start(this);

                // The buffer is cleared first, so no sections left from an earlier message are
                // sent with the request.
                this._TxMes.Clear();

                this._TxMes.CMessageType.Present = true;
                this._TxMes.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_INITIAL_CONFIGURATION_REQUEST;

                this._TxMes.CMessageInfo.Present = true;
                this._TxMes.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;

                this._TxMes.CInitial.Present = true;
                // For application "demo" and instance "1" the key is "demo\1". The name here is
                // the lower-cased copy, while the application info below keeps the original case,
                // for example "Demo[1]".
                this._TxMes.CInitial.sKey = string.Format("{0}\\{1}", this._sAppName, this._iInstance);

                this._TxMes.CApplicationInfo.Present = true;
                this._TxMes.CApplicationInfo.sApplicationName = string.Format("{0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance);
                this._TxMes.CApplicationInfo.sApplicationVersion = this._sAppVersion;

                this._ManagementConnection.Write(this._TxMes);
            }
            else
            {
                this._eMyState = ConfigState.eRunning;
            }

            // One slot per location, indexed by the enum value. Example: for application "demo",
            // instance "1" and machine "HOST1", the machine area is
            // "\machines\host1\demo\1\application\" and the application area is
            // "\applications\demo\application\".
            this._ConfigAreas = new string[6];
            this._ConfigAreas[(int)EConfigLocation.HKEY_APPLICATIONS] = @"\" + "applications" + @"\" + this._sAppName + @"\" + "application" + @"\";
            this._ConfigAreas[(int)EConfigLocation.HKEY_MACHINES] = @"\" + "machines" + @"\" + System.Environment.MachineName.ToLower() + @"\" + this._sAppName + @"\" + this._iInstance + @"\" + "application" + @"\";
            this._ConfigAreas[(int)EConfigLocation.HKEY_ROOT] = @"\";
            this._ConfigAreas[(int)EConfigLocation.SYSTEM_ROOT] = @"\" + "system" + @"\";
            this._ConfigAreas[(int)EConfigLocation.SYSTEM_APPLICATIONS] = @"\" + "applications" + @"\" + this._sAppName + @"\" + "system" + @"\";
            this._ConfigAreas[(int)EConfigLocation.SYSTEM_MACHINES] = @"\" + "machines" + @"\" + System.Environment.MachineName.ToLower() + @"\" + this._sAppName + @"\" + this._iInstance + @"\" + "system" + @"\";

            // Exit only tears down once this flag is set, so calling Exit without a prior Init
            // does nothing.
            this._Inited = true;
        }

        internal void Exit()
        {
            if (this._Inited)
            {
                if (Cynotor.CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                {
                    // Cancel runs under the same framework lock that Register and Unregister hold
                    // while they write, so it cannot interleave with one of their requests.
                    lock (cynotor.ng.synchronization)
                    {
                        this._ManagementConnection.Cancel();
                    }
                }

                // All stores are emptied and the flag is reset, so a later Init starts with no
                // stored values and no registrations.
                this._dbsNew.Clear();
                this._dbsActual.Clear();
                this._dbsInsert.Clear();
                this._dbsUpdOld.Clear();
                this._dbsUpdNew.Clear();
                this._dbsDelete.Clear();

                this._dbsRegistration.Clear();
                this._Inited = false;
            }
        }

        // Public interface to frameworkcore

        /// <summary>
        /// This interface is defined as OBSOLETE.
        /// Use the class ng::configurationV2
        /// </summary>
        /// <param name="eConfigLocation">The noted configuration location</param>
        /// <param name="sKey">A key below the afore mentioned configuration location to send new configuration data according.</param>
        /// <param name="cItf">The interface to call when new data has arrived.</param>
        /// <remarks>
        ///     This operation allows an application to register for a specific location (dependent on the EConfigLocation) and a certain
        ///     sub key to listen upon. When a change for a sub key is available (or an initial request is made) a construction call
        ///     is made to the application itself to confirm that the application is willing to accept new configuration data or that it
        ///     allows the framework to change the configuration (allows or denies the call). Depending on the application the (provided)
        ///     interface has to be registered by calling the framework with the Register method.
        /// </remarks>
        [Obsolete("Use namespace cynotor.ng.configurationV2")]
        public void Register(EConfigLocation eConfigLocation, string sKey, IConfigBindSet cItf)
        {
            // Forwards with a null result interface and a null client reference. The processing
            // code skips InitialDone and ChangesDone when the stored result interface is null.
            this.Register(eConfigLocation, sKey, cItf, null, null);
        }

        /// <summary>
        /// This interface is defined as OBSOLETE.
        /// Use the class ng::configurationV2
        /// </summary>
        /// <param name="eConfigLocation">The noted configuration location</param>
        /// <param name="sKey">A key below the afore mentioned configuration location to send new configuration data according.</param>
        /// <param name="cItf">The interface to call when new data has arrived.</param>
        /// <param name="cItfResult">The interface to call when initial configuration data has been delivered.</param>
        /// <param name="ClientRef">The reference delivered back within the above mentioned interface after delivery of initial data.</param>
        /// <remarks>
        ///     This operation allows an application to register for a specific location (dependent on the EConfigLocation) and a certain
        ///     sub key to listen upon. When a change for a sub key is available (or an initial request is made) a construction call
        ///     is made to the application itself to confirm that the application is willing to accept new configuration data or that it
        ///     allows the framework to change the configuration (allows or denies the call). Depending on the application the (provided)
        ///     interface has to be registered by calling the framework with the Register method.
        /// </remarks>
        [Obsolete("Use namespace cynotor.ng.configurationV2")]
        public void Register(EConfigLocation eConfigLocation, string sKey, IConfigBindSet cItf, IConfigRegister cItfResult, object ClientRef)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
                {
                    // Leading and trailing backslashes are trimmed from the relative key before it
                    // is appended to the location prefix. Example: HKEY_APPLICATIONS with "\db\"
                    // for application "demo" gives "\applications\demo\application\db". An empty
                    // sKey leaves just the prefix, trailing backslash included.
                    var sCompleteKey = this._ConfigAreas[(int)eConfigLocation] + sKey.TrimStart(new char[] { '\\' }).TrimEnd(new char[] { '\\' });

                    // If the combined key is empty, the key falls back to the root "\".
                    if (sCompleteKey.Length == 0)
                    {
                        sCompleteKey = "\\";
                    }

                    bool bNewRegistration;
                    RegistrationData.EStatus ExistingState;

                    // Save reports whether this is the first registration for the key. If it is
                    // not, Save also reports the state the existing registration is in, which
                    // decides below how this interface gets its data.
                    this._dbsRegistration.Save(sCompleteKey, cItf, cItfResult, ClientRef, out bNewRegistration, out ExistingState);

                    // Without a service connection the registration is only stored: no request is
                    // sent and no timer is started.
                    if (Cynotor.CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                    {
                        // Only the first registration for a key is sent to the service. A later
                        // message that carries a single register element is the one
                        // ProcessConfigurationData treats as initial data for that key.
                        if (bNewRegistration)
                        {
                            ConfigTrace.Trace("{0} First registration for key {{{1}}}", this, sCompleteKey);

                            this._TxMes.Clear();

                            this._TxMes.CMessageType.Present = true;
                            this._TxMes.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_REGISTER_FOR_CONFIGURATION;

                            this._TxMes.CMessageInfo.Present = true;
                            this._TxMes.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;

                            var cReg = new ManagementServiceMessage.RegisterElement();
                            cReg.bUnregister = false;
                            cReg.Present = true;
                            cReg.sKey = sCompleteKey;
                            cReg.sValueName = string.Empty;

                            this._TxMes.arrRegister.Add(cReg);

                            this._ManagementConnection.Write(this._TxMes);

                            ConfigTrace.Trace("Register request for location{{{0}}} Rel{{{1}}} AbsKey{{{2}}}", eConfigLocation, sKey, sCompleteKey);
                        }
                        else
                        {
                            ConfigTrace.Trace("{0} Second registration for key {{{1}}} State:{2}", this, sCompleteKey, ExistingState);

                            // While the first request for the key is still pending, this interface
                            // is left to the processing of that answer. Otherwise the key already
                            // has data in _dbsActual, and a timer is used to deliver it.
                            if (ExistingState == RegistrationData.EStatus.stInitialRequestPending)
                            {
                                ConfigTrace.Trace("Wait on initial data being passed to the application");
                            }
                            else
                            {
                                ConfigTrace.Trace("Start timer to asynchronous pass initial data to the application key[{0}]", sCompleteKey);

                                // The timer is started with a timeout of 0 and with the complete
                                // key as client reference. Its expiry, through ITimers.Expired,
                                // passes that key to ProcessInitialConfigurationData, so the
                                // stored data is delivered outside this call.
                                uint uTimeOut = 0;
                                object Ref;

                                cynotor.ng.timersv2.Start(uTimeOut, this, sCompleteKey, out Ref);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This interface is defined as OBSOLETE.
        /// Use the class ng::configurationV2
        /// </summary>
        /// <param name="eConfigLocation">The same location as during the Register method call.</param>
        /// <param name="sKey">The same sKey a used during the Register method call.</param>
        /// <param name="cItf">The same interface as below the Register method call.</param>
        /// <remarks>
        /// Remove the configuration data similar to the Register method. The interface cItf matching the parameters
        /// eConfigLocation and the sKey has to be passed back (for identification within the framework),
        /// </remarks>
        [Obsolete("Use namespace cynotor.ng.configurationV2")]
        public void Unregister(EConfigLocation eConfigLocation, string sKey, IConfigBindSet cItf)
        {
            // Forwards with a null result interface and a null client reference, matching the
            // short form of Register.
            this.Unregister(eConfigLocation, sKey, cItf, null, null);
        }

        /// <summary>
        /// This interface is defined as OBSOLETE.
        /// Use the class ng::configurationV2
        /// </summary>
        /// <param name="eConfigLocation">The same location as during the Register method call.</param>
        /// <param name="sKey">The same sKey a used during the Register method call.</param>
        /// <param name="cItf">The same interface as below the Register method call.</param>
        /// <param name="cItfRegister">The same interface as below the Register method call.</param>
        /// <param name="ClientRef">The same object as during the Register method call.</param>
        /// <remarks>
        /// Remove the configuration data similar to the Register method. The interface cItf matching the parameters
        /// eConfigLocation and the sKey has to be passed back (for identification within the framework),
        /// </remarks>
        [Obsolete("Use namespace cynotor.ng.configurationV2")]
        public void Unregister(EConfigLocation eConfigLocation, string sKey, IConfigBindSet cItf, IConfigRegister cItfRegister, object ClientRef)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
                {
                    // Trimmed on both sides as in Register, so the same key finds the registration
                    // Register stored.
                    var sCompleteKey = this._ConfigAreas[(int)eConfigLocation] + sKey.TrimStart(new char[] { '\\' }).TrimEnd(new char[] { '\\' });

                    if (sCompleteKey.Length == 0)
                    {
                        sCompleteKey = "\\";
                    }

                    bool bLastRegistration;

                    // Remove returns false when no matching registration exists, and then nothing
                    // is sent. bLastRegistration tells whether the key has no interfaces left.
                    if (this._dbsRegistration.Remove(sCompleteKey, cItf, cItfRegister, ClientRef, out bLastRegistration) && Cynotor.CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                    {
                        // The service gets an unregister element only when the last interface for
                        // the key is removed. Earlier removals only change the local store.
                        if (bLastRegistration)
                        {
                            this._TxMes.Clear();

                            this._TxMes.CMessageType.Present = true;
                            this._TxMes.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_REGISTER_FOR_CONFIGURATION;

                            this._TxMes.CMessageInfo.Present = true;
                            this._TxMes.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;

                            var cReg = new ManagementServiceMessage.RegisterElement();
                            cReg.bUnregister = true;
                            cReg.Present = true;
                            cReg.sKey = sCompleteKey;
                            cReg.sValueName = string.Empty;

                            this._TxMes.arrRegister.Add(cReg);

                            this._ManagementConnection.Write(this._TxMes);

                            ConfigTrace.Trace("Unregister request (final) for location{{{0}}} Rel{{{1}}} AbsKey{{{2}}}", eConfigLocation, sKey, sCompleteKey);
                        }
                        else
                        {
                            ConfigTrace.Trace("Unregister request (only interface) for location{{{0}}} Rel{{{1}}} AbsKey{{{2}}}", eConfigLocation, sKey, sCompleteKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// REMOVED use cynotor.ng.configurationV2 namespace
        /// </summary>
        /// <param name="eConfigLocation"></param>
        /// <param name="sKey"></param>
        /// <param name="sValueName"></param>
        /// <param name="sValue"></param>
        /// <param name="Itf"></param>
        [Obsolete("REMOVED use cynotor.ng.configurationV2 namespace")]
        public void SetValue(EConfigLocation eConfigLocation, string sKey, string sValueName, string sValue, IConfigSetChangeResult Itf)
        {
        }

        /// <summary>
        /// REMOVED use cynotor.ng.configurationV2 namespace
        /// </summary>
        /// <param name="eConfigLocation"></param>
        /// <param name="sKey"></param>
        /// <param name="sValueName"></param>
        /// <param name="iValue"></param>
        /// <param name="Itf"></param>
        [Obsolete("REMOVED use cynotor.ng.configurationV2 namespace")]
        public void SetValue(EConfigLocation eConfigLocation, string sKey, string sValueName, int iValue, IConfigSetChangeResult Itf)
        {
        }

        /// <summary>
        /// Sends one register message listing every stored key, so the service again knows all the
        /// keys this application listens on. HandleMessage calls it when an initial answer arrives
        /// while the object is already running.
        /// </summary>
        private void ReRegisterAllRegistrations()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                // The header is prepared before the emptiness checks. When there are no
                // registrations the method returns without writing, and the next sender clears the
                // buffer anyway.
                this._TxMes.Clear();

                this._TxMes.CMessageType.Present = true;
                this._TxMes.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_REGISTER_FOR_CONFIGURATION;

                this._TxMes.CMessageInfo.Present = true;
                this._TxMes.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;

                if (this._dbsRegistration.Count() == 0)
                {
                    return;
                }

                var arrKeys = this._dbsRegistration.FetchAllRegistrationKeys();

                if (arrKeys.Length == 0)
                {
                    return;
                }

                ConfigTrace.Trace("ReRegister all previous registrations");

                // All keys go into one message with one register element each; for example, two
                // registered keys produce a single write carrying two elements.
                foreach (var sKey in arrKeys)
                {
                    var cReg = new ManagementServiceMessage.RegisterElement();

                    cReg.bUnregister = false;
                    cReg.Present = true;
                    cReg.sKey = sKey;
                    cReg.sValueName = string.Empty;

                    this._TxMes.arrRegister.Add(cReg);

                    ConfigTrace.Trace("ReRegister->{0}", sKey);
                }

                this._ManagementConnection.Write(this._TxMes);
            }
        }

        /// <summary>
        /// Turns the message in the receive buffer into callbacks to the registered interfaces and
        /// updates the stored values. When the message answers a single key, it then delivers that
        /// key's initial data.
        /// </summary>
        private void ProcessConfigurationData()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                // The order matters. First the message is split into new and deleted values. Then
                // the new values are split into inserts and updates by comparing them with
                // _dbsActual. Listeners are notified while _dbsActual still holds the old state,
                // and only after that are the changes applied.
                this.FillNewAndDeleteDbs();
                this.FillUpdateDbs();

                // A message with exactly one register element is treated as the answer for that
                // one key. With zero or several elements, the changes are offered to every
                // registered key.
                var bInitialConfiguration = this._RxMes.arrRegister.Count == 1;

                // If the message changes nothing, for example because it repeats values already
                // stored, no change callbacks run and _dbsActual is left as it is.
                if ((this._dbsInsert.Count > 0) || (this._dbsUpdNew.Count > 0) || (this._dbsDelete.Count > 0))
                {
                    if (bInitialConfiguration)
                    {
                        // Only the listeners of the one answered key are offered the changes. The
                        // key from the message is lower-cased before it is looked up in the
                        // registration store.
                        var sKey = this._RxMes.arrRegister[0].sKey.Value.ToLower();

                        this.ProcessConfigurationChanges(sKey);
                    }
                    else
                    {
                        var sKeys = this._dbsRegistration.FetchAllRegistrationKeys();

                        if (sKeys != null)
                        {
                            foreach (var sKey in sKeys)
                            {
                                this.ProcessConfigurationChanges(sKey);
                            }
                        }
                    }

                    // The changes are applied after all notifications, because the per-interface
                    // steps build the current and enriched bindings from _dbsActual and would
                    // otherwise see the new values as already current.
                    this.FillActualWithChanges();
                }

                // This runs whether or not the message changed anything, and after _dbsActual has
                // been updated. The interfaces waiting on this key therefore get the full stored
                // data, including values that were already known.
                if (bInitialConfiguration)
                {
                    var sKey = this._RxMes.arrRegister[0].sKey.Value.ToLower();

                    this.ProcessInitialConfigurationData(sKey);
                }
            }
        }

        /// <summary>
        /// Splits the message's integer and string elements by operation. Inserts go to _dbsNew,
        /// where the first element for a key is kept and later ones are ignored; every other
        /// operation goes to _dbsDelete. Both sets are cleared first, so they only describe the
        /// current message.
        /// </summary>
        private void FillNewAndDeleteDbs()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                this._dbsNew.Clear();
                this._dbsDelete.Clear();

                foreach (var rDataElement in this._RxMes.arrIntData)
                {
                    var k = new ConfigKey((string)rDataElement.sKey, (string)rDataElement.sValueName);
                    // The int carries the DWORD's bits: one of 2^31 or more arrives negative.
                    var d = new ConfigData(unchecked((uint)(int)rDataElement.iData));

                    if (rDataElement.eOperation.Value == ManagementServiceMessage.EOperation.eO_INSERT)
                    {
                        if (!this._dbsNew.ContainsKey(k))
                        {
                            this._dbsNew.Add(k, d);
                        }
                    }
                    else
                    {
                        // For an integer delete, the recorded value is looked up in _dbsActual
                        // instead of taken from the message. That is the value the delete trace in
                        // FillActualWithChanges shows.
                        this._dbsActual.TryGetValue(k, out d);

                        this._dbsDelete.Add(k, d);
                    }
                }

                foreach (var rDataElement in this._RxMes.arrStringData)
                {
                    var k = new ConfigKey((string)rDataElement.sKey, (string)rDataElement.sValueName);
                    var d = new ConfigData((string)rDataElement.sData, (bool)rDataElement.bHideFromTrace);

                    if (rDataElement.eOperation.Value == ManagementServiceMessage.EOperation.eO_INSERT)
                    {
                        if (!this._dbsNew.ContainsKey(k))
                        {
                            this._dbsNew.Add(k, d);
                        }
                    }
                    else
                    {
                        // For a string delete, the value carried by the message is recorded as it
                        // is.
                        this._dbsDelete.Add(k, d);
                    }
                }
            }
        }

        /// <summary>
        /// Compares each new value with the stored value for the same key and value name. Example:
        /// stored Dword 5 and incoming Dword 5 give nothing. Incoming 7 puts 5 into _dbsUpdOld and
        /// 7 into _dbsUpdNew. Incoming string "5" counts as different because the types differ. A
        /// key not yet stored goes to _dbsInsert.
        /// </summary>
        private void FillUpdateDbs()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                this._dbsInsert.Clear();
                this._dbsUpdOld.Clear();
                this._dbsUpdNew.Clear();

                foreach (var data in this._dbsNew)
                {
                    if (this._dbsActual.ContainsKey(data.Key))
                    {
                        // Despite its name, this holds the stored value, which is the old side of
                        // a possible update.
                        var dNewData = this._dbsActual[data.Key];
                        var bValuesAreDifferent = false;

                        // Value types other than String and Dword fall through the default branch,
                        // so a same-typed value of another kind is never reported as changed.
                        if (dNewData.GetValueType == data.Value.GetValueType)
                        {
                            switch (data.Value.GetValueType)
                            {
                                case ConfigData.EValueType.String:
                                    // string.CompareTo compares by the current culture's rules,
                                    // not ordinally.
                                    bValuesAreDifferent = dNewData.StringVal.CompareTo(data.Value.StringVal) != 0;
                                    break;

                                case ConfigData.EValueType.Dword:
                                    bValuesAreDifferent = dNewData.DwordVal != data.Value.DwordVal;
                                    break;

                                default:
                                    break;
                            }
                        }
                        else
                        {
                            bValuesAreDifferent = true;
                        }

                        if (bValuesAreDifferent)
                        {
                            this._dbsUpdOld.Add(data.Key, dNewData);
                            this._dbsUpdNew.Add(data.Key, data.Value);
                        }
                    }
                    else
                    {
                        this._dbsInsert.Add(new ConfigKey(data.Key.Key ,data.Key.ValueName) , new ConfigData(data.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Inserts are added, updates overwrite and deletes remove, in that order. A key that one
        /// message both inserts and deletes therefore ends up absent.
        /// </summary>
        private void FillActualWithChanges()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                foreach (var data in this._dbsInsert)
                {
                    ConfigTrace.Trace("Adding key:{0} Name:{1} Value:{2}", data.Key.Key, data.Key.ValueName, data.Value);

                    this._dbsActual.Add(new ConfigKey(data.Key.Key, data.Key.ValueName), new ConfigData(data.Value));
                }

                foreach (var data in this._dbsUpdNew)
                {
                    ConfigTrace.Trace("Updating key:{0} Name:{1} Value:{2}", data.Key.Key, data.Key.ValueName, data.Value);

                    this._dbsActual[data.Key] = data.Value;
                }

                foreach (var data in this._dbsDelete)
                {
                    ConfigTrace.Trace("Deleting key:{0} Name:{1} Value:{2}", data.Key.Key, data.Key.ValueName, data.Value);

                    this._dbsActual.Remove(data.Key);
                }
            }
        }


        /// <summary>
        /// Notifies every interface listening for changes on the key. Each one gets inserts,
        /// updates and deletes in that order, and then its result interface, if it has one, is told
        /// ChangesDone with its client reference. A key without a registration or without listeners
        /// is only traced.
        /// </summary>
        private void ProcessConfigurationChanges(string sKey)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                ConfigTrace.Trace("Processing key:{0}", sKey);

                var cRegistrationData = this._dbsRegistration.Fetch(sKey);

                if (cRegistrationData == null)
                {
                    ConfigTrace.Trace("?? No configuration data for key:{0}", sKey);
                    return;
                }

                var itfDataList = cRegistrationData.ListeningForChangesList;

                if (itfDataList.Count == 0)
                {
                    ConfigTrace.Trace("No listeners for changes for key:{0}", sKey);
                    return;
                }

                foreach (var itfData in itfDataList)
                {
                    this.ProcessConfigurationChangesPerInterface(sKey, itfData.Itf);

                    if (itfData.ItfRegister != null)
                    {
                        itfData.ItfRegister.ChangesDone(itfData.ClientRef);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts, updates and deletes are separate passes, so one message can give one interface
        /// several callbacks for the same key.
        /// </summary>
        private void ProcessConfigurationChangesPerInterface(string sKey, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                this.ProcessInsertsPerInterface(sKey, Itf);
                this.ProcessUpdatesPerInterface(sKey, Itf);
                this.ProcessDeletesPerInterface(sKey, Itf);
            }
        }

        /// <summary>
        /// These keys are grouped into runs that share the same storage key. Grouping relies on the
        /// dictionary's enumeration order, which keeps equal keys adjacent only as they happen to
        /// be inserted. Matching looks for sKey, in lower case, as whole key names, so nested keys
        /// under sKey are included and a sibling whose name only starts with it is not.
        /// </summary>
        private void ProcessInsertsPerInterface(string sKey, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                var cQueryData = from cKey in this._dbsInsert.Keys where (cKey.Key + @"\").IndexOf(sKey.ToLower().TrimEnd('\\') + @"\") != -1 select cKey;
                var storageKey = string.Empty;
                var setKeys = new List<ConfigKey>();

                // A new storage key closes the running group. The closed group is passed
                // storageKey, which already holds the new key, but the callee takes the set's key
                // from keyList[0].Key, so each group is still delivered under its own key.
                foreach (var cKeyData in cQueryData)
                {
                    if (cKeyData.Key != storageKey)
                    {
                        storageKey = cKeyData.Key;

                        if (setKeys.Count != 0)
                        {
                            this.ProcessInsertBindSetPerInterface(storageKey, setKeys, Itf);
                            setKeys.Clear();
                        }

                        setKeys.Add(cKeyData);
                    }
                    else
                    {
                        setKeys.Add(cKeyData);
                    }
                }

                // The last group is flushed with sKey; the callee again takes the set's key from
                // the list, not from this argument.
                if (setKeys.Count > 0)
                {
                    this.ProcessInsertBindSetPerInterface(sKey, setKeys, Itf);
                }
            }
        }

        private void ProcessUpdatesPerInterface(string sKey, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                var cQueryData = from cKey in this._dbsUpdNew.Keys where (cKey.Key + @"\").IndexOf(sKey.ToLower().TrimEnd('\\') + @"\") != -1 select cKey;
                var storageKey = string.Empty;
                var setKeys = new List<ConfigKey>();

                // The same grouping as the insert pass, over the keys of _dbsUpdNew.
                foreach (var cKeyData in cQueryData)
                {
                    if (cKeyData.Key != storageKey)
                    {
                        storageKey = cKeyData.Key;

                        if (setKeys.Count != 0)
                        {
                            this.ProcessUpdateBindSetPerInterface(storageKey, setKeys, Itf);
                            setKeys.Clear();
                        }

                        setKeys.Add(cKeyData);
                    }
                    else
                    {
                        setKeys.Add(cKeyData);
                    }
                }

                if (setKeys.Count > 0)
                {
                    this.ProcessUpdateBindSetPerInterface(sKey, setKeys, Itf);
                }
            }
        }

        private void ProcessDeletesPerInterface(string sKey, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                var cQueryData = from cKey in this._dbsDelete.Keys where (cKey.Key + @"\").IndexOf(sKey.ToLower().TrimEnd('\\') + @"\") != -1 select cKey;
                var storageKey = string.Empty;
                var setKeys = new List<ConfigKey>();

                // The same grouping again, over _dbsDelete. Its callee also takes the set's key
                // from the first list entry.
                foreach (var cKeyData in cQueryData)
                {
                    if (cKeyData.Key != storageKey)
                    {
                        storageKey = cKeyData.Key;

                        if (setKeys.Count != 0)
                        {
                            this.ProcessDeletesBindSetPerInterface(storageKey, setKeys, Itf);
                            setKeys.Clear();
                        }

                        setKeys.Add(cKeyData);
                    }
                    else
                    {
                        setKeys.Add(cKeyData);
                    }
                }

                if (setKeys.Count > 0)
                {
                    this.ProcessDeletesBindSetPerInterface(sKey, setKeys, Itf);
                }
            }
        }

        /// <summary>
        /// Builds the binding the key would have after the inserts. The application constructs it,
        /// it is filled with every value stored under exactly this key, and the inserted values are
        /// set on top. It is then compared with the binding built from the stored values alone, to
        /// decide between initial data, a change or no callback.
        /// </summary>
        private void ProcessInsertBindSetPerInterface(string sKey, List<ConfigKey> keyList, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                string sStoredKey;

                // The callers in this file pass at least one key, so the set's key is the first
                // entry's storage key.
                if (keyList.Count > 0)
                {
                    sStoredKey = keyList[0].Key;
                }
                else
                {
                    sStoredKey = sKey;
                }

                // A null from the application's Construct means it takes no data for this key, and
                // the insert is dropped for this interface.
                var newConfigData = this.helpCreateNewSet(Itf, sStoredKey);

                if (newConfigData == null)
                {
                    ConfigTrace.Trace("Application interface does not return a newly constructed object for key:{0}", sStoredKey);
                    return;
                }

                // Enriching first keeps the values already stored under the key in the binding, so
                // inserting one value yields the full set, not just that value.
                this.helpEnrichConfigData(newConfigData, sStoredKey);

                foreach (var key in keyList)
                {
                    var data = this._dbsInsert[key];

                    switch (data.GetValueType)
                    {
                        case ConfigData.EValueType.String:
                            newConfigData.FrameWorkItf.SetValue(key.ValueName, data.StringVal, data.HideFromTrace);
                            break;

                        case ConfigData.EValueType.Dword:
                            newConfigData.FrameWorkItf.SetValue(key.ValueName, data.DwordVal);
                            break;
                    }
                }

                // An incomplete set, for example one with a mandatory value that is neither stored
                // nor inserted, produces no callback for this interface.
                if (!newConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                {
                    if (!newConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                    {
                        ConfigTrace.Trace("Not all required data is configured for key:{0}", sStoredKey);
                        return;
                    }
                }

                // Null here means the stored values alone do not form a complete set, or the
                // application constructed nothing. From the application's view the key is only now
                // complete, so it gets InitialData.
                var curData = this.helpCreateCurrentBindset(sStoredKey, Itf);

                if (curData == null)
                {
                    ConfigTrace.Trace("Delivering initial binding data to application");
                    this.helpInitialData(Itf, sStoredKey, newConfigData);
                }
                else
                {
                    // A complete current set that equals the enriched one means the inserted
                    // values match what the binding already held, for example its defaults, so no
                    // callback is made.
                    if (curData.Equals(newConfigData))
                    {
                        ConfigTrace.Trace("The inserted value(s) appear(s) to be configured as the default value so we do not notify the application");
                    }
                    else
                    {
                        ConfigTrace.Trace("Changed a one or more defaultvalues so we report a change");
                        this.helpChange(Itf, sStoredKey, curData, newConfigData);
                    }
                }
            }
        }

        /// <summary>
        /// Builds two bindings for the key from the stored values, sets the old values on one and
        /// the new values on the other, and reports Changed only when both are complete. If either
        /// construction returns null, or either set lacks a mandatory value, processing ends for
        /// this interface without a callback.
        /// </summary>
        private void ProcessUpdateBindSetPerInterface(string sKey, List<ConfigKey> keyList, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                string sStoredKey;

                if (keyList.Count > 0)
                {
                    sStoredKey = keyList[0].Key;
                }
                else
                {
                    sStoredKey = sKey;
                }

                var oldConfigData = this.helpCreateNewSet(Itf, sStoredKey);
                var newConfigData = this.helpCreateNewSet(Itf, sStoredKey);

                if (oldConfigData == null)
                {
                    ConfigTrace.Trace("Application interface does not return a newly constructed object for key:{0}", sStoredKey);
                    return;
                }

                if (newConfigData == null)
                {
                    ConfigTrace.Trace("Application interface does not return a newly constructed object for key:{0}", sStoredKey);
                    return;
                }

                // Both bindings start from the same stored values. Values outside this update are
                // therefore equal in old and new, and only the updated ones differ.
                this.helpEnrichConfigData(oldConfigData, sStoredKey);
                this.helpEnrichConfigData(newConfigData, sStoredKey);

                foreach (var key in keyList)
                {
                    var oldData = this._dbsUpdOld[key];

                    switch (oldData.GetValueType)
                    {
                        case ConfigData.EValueType.String:
                            oldConfigData.FrameWorkItf.SetValue(key.ValueName, oldData.StringVal, oldData.HideFromTrace);
                            break;

                        case ConfigData.EValueType.Dword:
                            oldConfigData.FrameWorkItf.SetValue(key.ValueName, oldData.DwordVal);
                            break;
                    }

                    var newData = this._dbsUpdNew[key];

                    switch (newData.GetValueType)
                    {
                        case ConfigData.EValueType.String:
                            newConfigData.FrameWorkItf.SetValue(key.ValueName, newData.StringVal, newData.HideFromTrace);
                            break;

                        case ConfigData.EValueType.Dword:
                            newConfigData.FrameWorkItf.SetValue(key.ValueName, newData.DwordVal);
                            break;
                    }
                }

                if (!oldConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                {
                    if (!oldConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                    {
                        ConfigTrace.Trace("Not all required olddata is configured for key:{0}", sStoredKey);
                        return;
                    }
                }

                if (!newConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                {
                    if (!newConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                    {
                        ConfigTrace.Trace("Not all required newdata is configured for key:{0}", sStoredKey);
                        return;
                    }
                }

                ConfigTrace.Trace("Delivering changed data to application");

                this.helpChange(Itf, sStoredKey, oldConfigData, newConfigData);
            }
        }

        /// <summary>
        /// Compares the set built from all stored values under the key with the same set minus the
        /// deleted values. If the current set is already incomplete, nothing is reported. If
        /// removing the values makes it incomplete, Deleted is sent with the current set. If both
        /// sets are equal, nothing is reported; otherwise Changed goes from current to remaining.
        /// </summary>
        private void ProcessDeletesBindSetPerInterface(string sKey, List<ConfigKey> keyList, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                var hasKeys = keyList.Count != 0;

                if (!hasKeys)
                {
                    ConfigTrace.Trace("There are no matching deletion keys to process for {{{0}}}", sKey);
                    return;
                }

                var sCurKey = keyList[0].Key;
                // Unlike the other queries, this one does not lower-case the key. It takes the
                // stored keys that contain the deleted key as a whole name, nested keys included.
                var curDatakeys = from cKey in this._dbsActual.Keys where (cKey.Key + @"\").IndexOf(sCurKey.TrimEnd('\\') + @"\") != -1 select cKey;

                // Because this runs before FillActualWithChanges, the values being deleted are
                // still in _dbsActual. If no stored key matches, processing ends here.
                if (curDatakeys.Count() == 0)
                {
                    ConfigTrace.Trace("The actual database does not contain entries???");
                    return;
                }

                var curDatabinding = this.helpCreateNewSet(Itf, sCurKey);

                if (curDatabinding == null)
                {
                    ConfigTrace.Trace("Application interface does not return a newly constructed object for key:{0}", sCurKey);
                    return;
                }

                var becomesDatainding = this.helpCreateNewSet(Itf, sCurKey);

                if (becomesDatainding == null)
                {
                    ConfigTrace.Trace("Application interface does not return a newly constructed object for key:{0}", sCurKey);
                    return;
                }

                foreach (var actKey in curDatakeys)
                {
                    // Each stored value goes into the current set, and only those not being
                    // deleted also go into the remaining set. Example: stored Host and Port with
                    // Host deleted give current {Host, Port} and remaining {Port}. If Host is
                    // mandatory, the remaining set is incomplete and Deleted is sent.
                    var thisDataDeleted = keyList.Contains(actKey);
                    var data = this._dbsActual[actKey];

                    switch (data.GetValueType)
                    {
                        case ConfigData.EValueType.String:
                            curDatabinding.FrameWorkItf.SetValue(actKey.ValueName, data.StringVal, data.HideFromTrace);

                            if (!thisDataDeleted)
                            {
                                becomesDatainding.FrameWorkItf.SetValue(actKey.ValueName, data.StringVal, data.HideFromTrace);
                            }
                            break;

                        case ConfigData.EValueType.Dword:
                            curDatabinding.FrameWorkItf.SetValue(actKey.ValueName, data.DwordVal);

                            if (!thisDataDeleted)
                            {
                                becomesDatainding.FrameWorkItf.SetValue(actKey.ValueName, data.DwordVal);
                            }
                            break;
                    }
                }

                if (!curDatabinding.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sCurKey))
                {
                    ConfigTrace.Trace("A delete of one of more values was discovered however the data was already incomplete for key:{{{0}}}", sCurKey);
                    return;
                }
                else
                {
                    if (!becomesDatainding.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sCurKey))
                    {
                        ConfigTrace.Trace("The bindset with deleted value(s) removed was incomplete so report a delete");
                        this.helpDelete(Itf, sCurKey, curDatabinding);
                    }
                    else
                    {
                        // Equal sets arise when a deleted value matched what the binding holds
                        // without it, for example an optional value whose default equals the value
                        // that was stored.
                        if (becomesDatainding.Equals(curDatabinding))
                        {
                            ConfigTrace.Trace("The bindset with deleted value(s) removed was the same as the current so nothing is reported for key:{{{0}}}", sCurKey);
                        }
                        else
                        {
                            ConfigTrace.Trace("Report a changed bindset due to deleted values(s) being removed for key:{{{0}}}", sCurKey);
                            this.helpChange(Itf, sCurKey, curDatabinding, becomesDatainding);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delivers the stored data for a key to each interface waiting on an initial request, then
        /// marks the registration as listening for changes. It is reached from
        /// ProcessConfigurationData for a single-key answer, and from the zero-timeout timer that a
        /// repeated Register starts.
        /// </summary>
        private void ProcessInitialConfigurationData(string sKey)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                ConfigTrace.Trace("Processing key:{0}", sKey);

                var cRegistrationData = this._dbsRegistration.Fetch(sKey);

                if (cRegistrationData == null)
                {
                    ConfigTrace.Trace("?? No configuration data for key:{0}", sKey);
                    return;
                }

                cRegistrationData.MyState = RegistrationData.EStatus.stListeningforChanges;

                // The list is taken before SetStateToListeningForChanges is called below, and the
                // loop iterates the list obtained here.
                var itfDataList = cRegistrationData.InitialRequestPendingList;

                if (itfDataList.Count == 0)
                {
                    ConfigTrace.Trace("No initial datarequest listeners for key:{0}", sKey);
                    return;
                }

                cRegistrationData.SetStateToListeningForChanges();

                foreach (var itfData in itfDataList)
                {
                    this.ProcessInitialConfigurationDataPerInterface(sKey, itfData.Itf);

                    if (itfData.ItfRegister != null)
                    {
                        // InitialDone is called after this interface's data has been delivered,
                        // with the client reference given at registration.
                        itfData.ItfRegister.InitialDone(itfData.ClientRef);
                    }
                }
            }
        }

        /// <summary>
        /// Groups the stored values under the key by storage key and builds one initial set per
        /// group, just as the change passes do, but over _dbsActual.
        /// </summary>
        private void ProcessInitialConfigurationDataPerInterface(string sKey, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                var cQueryData = from cKey in this._dbsActual.Keys where (cKey.Key + @"\").IndexOf(sKey.ToLower().TrimEnd('\\') + @"\") != -1 select cKey;
                var sCurKey = string.Empty;
                var setKeys = new List<ConfigKey>();

                foreach (var cKeyData in cQueryData)
                {
                    if (cKeyData.Key != sCurKey)
                    {
                        sCurKey = cKeyData.Key;

                        if (setKeys.Count != 0)
                        {
                            this.ProcessInitialBindSetPerInterface(sCurKey, setKeys, Itf);
                            setKeys.Clear();
                        }

                        setKeys.Add(cKeyData);
                    }
                    else
                    {
                        setKeys.Add(cKeyData);
                    }
                }

                // This is called even when no stored key matched. The set is then built under sKey
                // with no values, so an application whose mandatory values all have defaults still
                // gets InitialData, while an incomplete empty set returns without a callback.
                this.ProcessInitialBindSetPerInterface(sKey, setKeys, Itf);
            }
        }

        private void ProcessInitialBindSetPerInterface(string sKey, List<ConfigKey> keyList, IConfigBindSet Itf)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                string sStoredKey;

                if (keyList.Count > 0)
                {
                    sStoredKey = keyList[0].Key;
                }
                else
                {
                    sStoredKey = sKey;
                }

                var configData = this.helpCreateNewSet(Itf, sStoredKey);

                if (configData == null)
                {
                    ConfigTrace.Trace("Application interface does not return a newly constructed object for key:{0}", sStoredKey);
                    return;
                }

                foreach (var key in keyList)
                {
                    var data = this._dbsActual[key];

                    switch (data.GetValueType)
                    {
                        case ConfigData.EValueType.String:
                            configData.FrameWorkItf.SetValue(key.ValueName, data.StringVal, data.HideFromTrace);
                            break;

                        case ConfigData.EValueType.Dword:
                            configData.FrameWorkItf.SetValue(key.ValueName, data.DwordVal);
                            break;
                    }
                }

                // The trace is skipped for an empty list, because an empty set failing the
                // mandatory check is expected when nothing is stored for the key.
                if (!configData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sStoredKey))
                {
                    if (keyList.Count != 0)
                    {
                        ConfigTrace.Trace("Not all required data is configured for key:{0}", sStoredKey);
                    }

                    return;
                }

                ConfigTrace.Trace("Delivering initial binding data to application");
                this.helpInitialData(Itf, sStoredKey, configData);
            }
        }

        /// <summary>
        /// Returns the binding built from the stored values for the key. It returns null when the
        /// application constructs none or the stored values fail the mandatory check. The insert
        /// path uses it as the state before the change.
        /// </summary>
        private ConfigBinding helpCreateCurrentBindset(string sKey, IConfigBindSet cItf)
        {
            var sComparisonKey = sKey;
            var cConfigData = this.helpCreateNewSet(cItf, sComparisonKey);

            if (cConfigData == null)
            {
                return null;
            }

            // This uses the whole-name containment match, so values stored under nested keys are
            // set on the binding too. helpEnrichConfigData, by contrast, takes the exact key only.
            foreach (var configKey in from ky in this._dbsActual.Keys where (ky.Key + @"\").IndexOf(sComparisonKey.ToLower().TrimEnd('\\') + @"\") != -1 select ky)
            {
                var data = this._dbsActual[configKey];

                switch (data.GetValueType)
                {
                    case ConfigData.EValueType.String:
                        cConfigData.FrameWorkItf.SetValue(configKey.ValueName, data.StringVal, data.HideFromTrace);
                        break;

                    case ConfigData.EValueType.Dword:
                        cConfigData.FrameWorkItf.SetValue(configKey.ValueName, data.DwordVal);
                        break;
                }
            }

            if (cConfigData.FrameWorkItf.SetKeyNameAndCheckIfAllMandatoryValuesAreSet(sComparisonKey))
            {
                return cConfigData;
            }

            return null;
        }


        /// <summary>
        /// Sets each stored value whose storage key equals sKey exactly, compared with CompareTo,
        /// on the given binding. The insert and update paths use it so unchanged values survive in
        /// the new set.
        /// </summary>
        private void helpEnrichConfigData(ConfigBinding binding, string sKey)
        {
            var sComparisonKey = sKey;

            foreach (var configKey in from c in this._dbsActual.Keys where c.Key.CompareTo(sComparisonKey) == 0 select c)
            {
                var data = this._dbsActual[configKey];

                switch (data.GetValueType)
                {
                    case ConfigData.EValueType.String:
                        binding.FrameWorkItf.SetValue(configKey.ValueName, data.StringVal, data.HideFromTrace);
                        break;

                    case ConfigData.EValueType.Dword:
                        binding.FrameWorkItf.SetValue(configKey.ValueName, data.DwordVal);
                        break;
                }
            }
        }


        /// <summary>
        /// Reverses the prefixing done in Register, turning an absolute key back into a location
        /// and a key relative to it.
        /// </summary>
        private void TranslateLocation(string sAbsoluteKey, out EConfigLocation eLocation, out string sRelativeKey)
        {
            eLocation = EConfigLocation.HKEY_ROOT;
            sRelativeKey = sAbsoluteKey;

            // Index 0 is not tested. The first area from index 1 on that starts the key, ignoring
            // case, decides the location; if none does, the location stays HKEY_ROOT and the whole
            // key is the relative key. Example: "\applications\demo\application\db" matched
            // against area "\applications\demo\application\" gives relative key "db".
            for (int iWalk = 1; iWalk < this._ConfigAreas.Length; iWalk++)
            {
                if (sAbsoluteKey.IndexOf(this._ConfigAreas[iWalk], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    eLocation = (EConfigLocation)iWalk;
                    sRelativeKey = sAbsoluteKey.Substring(this._ConfigAreas[iWalk].Length);
                    break;
                }
            }
        }

        /// <summary>
        /// Every binding used here, whether current, old, new or remaining, comes fresh from the
        /// application's Construct, called with the location and relative key recovered from the
        /// absolute key.
        /// </summary>
        private ConfigBinding helpCreateNewSet(IConfigBindSet cItf, string sKey)
        {
            string sRelativeKey;
            EConfigLocation eLocation;

            this.TranslateLocation(sKey, out eLocation, out sRelativeKey);

            return cItf.Construct(eLocation, sRelativeKey);
        }

        /// <summary>
        /// Each of the three delivery helpers logs the binding and then calls the application with
        /// the recovered location and relative key.
        /// </summary>
        private void helpInitialData(IConfigBindSet cItf, string sKey, ConfigBinding initialData)
        {
            string sRelativeKey;
            EConfigLocation eLocation;

            this.TranslateLocation(sKey, out eLocation, out sRelativeKey);

            cynotor.ng.logtrace.Log("NG.Config(V1) Initial Data - {0}", initialData.ToString());

            cItf.InitialData(eLocation, sRelativeKey, initialData);
        }

        private void helpChange(IConfigBindSet cItf, string sKey, ConfigBinding oldData, ConfigBinding newData)
        {
            string sRelativeKey;
            EConfigLocation eLocation;

            this.TranslateLocation(sKey, out eLocation, out sRelativeKey);

            cynotor.ng.logtrace.Log("NG.Config(V1) Changed Data - New:{0}, Old:{1}", newData.ToString(), oldData.ToString());

            cItf.Changed(eLocation, sRelativeKey, oldData, newData);
        }

        private void helpDelete(IConfigBindSet cItf, string sKey, ConfigBinding data)
        {
            string sRelativeKey;
            EConfigLocation eLocation;

            this.TranslateLocation(sKey, out eLocation, out sRelativeKey);

            cynotor.ng.logtrace.Log("NG.Config(V1) Deleted Data - {0}", data.ToString());

            cItf.Deleted(eLocation, sRelativeKey, data);
        }

        /// <summary>
        /// Two states. Until the initial answer arrives, configuration messages are dropped; after
        /// it, they are processed.
        /// </summary>
        private enum ConfigState
        {
            eWaitingOnInitinalConfig,
            eRunning,
        };


        /// <summary>
        /// Set to waiting in the constructor and in Init. It becomes running in Init when there is
        /// no service connection, or when the first initial answer arrives.
        /// </summary>
        private ConfigState _eMyState;

        private bool _Inited = false;

        /// <summary>
        /// Handles a message delivered by the network layer.
        /// </summary>
        /// <param name="Message">The ManagementServiceMessage to handle</param>
        public void InsertConfiguration(ManagementServiceMessage Message)
        {
            // Both entry points clone the message into the shared receive buffer and then run the
            // same handling.
            this._RxMes.Clone(Message);

            this.HandleMessage();
        }

        private void HandleMessage()
        {
            ConfigTrace.Trace("Inbound Rx message {0}", this._RxMes);

            // Message types other than the two handled here are ignored.
            switch (this._RxMes.CMessageType.eMessageType.Value)
            {
                case ManagementServiceMessage.EMessageType.eMT_CONFIGURATION:
                    switch (this._eMyState)
                    {
                        case ConfigState.eWaitingOnInitinalConfig:
                            // Configuration that arrives before the initial answer is dropped, not
                            // queued.
                            break;

                        case ConfigState.eRunning:
                            this.ProcessConfigurationData();
                            break;
                    }
                    break;

                case ManagementServiceMessage.EMessageType.eMT_INITIAL_CONFIGURATION_ANSWER:
                    switch (this._eMyState)
                    {
                        case ConfigState.eWaitingOnInitinalConfig:
                            this._eMyState = ConfigState.eRunning;
                            break;

                        case ConfigState.eRunning:
                            // An initial answer that arrives while already running leads to all
                            // stored keys being registered again in one message.
                            this.ReRegisterAllRegistrations();
                            break;
                    }

                    // The event is set on every initial answer, in either state, so anyone waiting
                    // for the initial configuration is released after the first answer.
                    cynotor.ng._evInitialConfigurationAvailable.Set();

                    break;
            }
        }

        void IManagementServiceConnection.IManagementServiceConnection_MessageRxd(ManagementServiceMessage message)
        {
            this._RxMes.Clone(message);

            this.HandleMessage();
        }

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Config))
            {
                // ClientReference is the complete key given to the timer in Register.
                // ProcessInitialConfigurationData serves it from the stored values without asking
                // the service again.
                this.ProcessInitialConfigurationData(ClientReference as string);
            }
        }
    }
}
