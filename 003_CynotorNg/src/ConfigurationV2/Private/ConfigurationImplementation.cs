/*
 * Keeps an in-memory copy of the configuration pushed by the local management service and serves
 * reads and subscriptions from it. Init opens the connection and asks for the initial set. Every
 * answer or pushed change goes through ApplyConfiguration, which builds a new store, swaps it in
 * and then calls each affected registration with the old and new values. Start registers a
 * subscriber, tells the service about each new absolute key, binds the current store at once and
 * returns the registration as the handle for Cancel. Reads and subscription changes lock
 * cynotor.ng.synchronization, and Exit drops the connection, the registrations and the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.ConfigurationV2.Get.Private;
using Cynotor.Ng.ConfigurationV2.Remove.Private;
using Cynotor.Ng.ConfigurationV2.Set.Private;
using Cynotor.Ng.ConfigurationV2.SubScribe.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.ConfigurationV2.Private
{
    /// <summary>
    /// The configuration V2 engine behind cynotor.ng.configurationV2. It keeps a local copy of the
    /// configuration received from the local management service, stored by lower case absolute key
    /// and value name, binds it onto the subscribers' classes and passes every change on.
    /// </summary>
    internal class ConfigurationImplementation : Configuration, IManagementServiceConnection
    {
        /// <summary>
        /// Single shared engine; the set, get, remove and subscribe properties hand out the
        /// singletons of the other parts.
        /// </summary>
        public static readonly ConfigurationImplementation Instance = new ConfigurationImplementation();

        /// <summary>
        /// Maps absolute key (lower case, no trailing separator) to value name to entry, with value
        /// names compared case-insensitively. ApplyConfiguration replaces the whole list instead of
        /// editing it, so a reference taken earlier keeps the old values.
        /// </summary>
        private SortedList<string, SortedList<string, ConfigurationEntry>> _Dbs = new SortedList<string, SortedList<string, ConfigurationEntry>>();
        /// <summary>
        /// Holds only registrations that have a subscriber interface; several may share one
        /// absolute key, which the service is told about once.
        /// </summary>
        private List<RegistrationInstance> _Registrations = new List<RegistrationInstance>();
        /// <summary>
        /// Manual reset: once set, every later wait passes until Init resets it.
        /// </summary>
        private ManualResetEvent _InitialConfigurationReceived = new ManualResetEvent(false);
        private ManagementServiceConnection _ManagementConnection;

        public Cynotor.Ng.ConfigurationV2.Set.Set set { get { return SetImplementation.Instance; } }
        public Cynotor.Ng.ConfigurationV2.Get.Get get { get { return GetImplementation.Instance; } }
        public Cynotor.Ng.ConfigurationV2.Remove.Remove remove { get { return RemoveImplementation.Instance; } }
        public Cynotor.Ng.ConfigurationV2.SubScribe.SubScribe subscribe { get { return SubScribeImplementation.Instance; } }

        /// <summary>
        /// Connects to the management service and asks for the initial configuration of this
        /// application instance, keyed as "app\instance" like configuration V1 does.
        /// </summary>
        internal void Init()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // Cleared before the request goes out, so a wait after this Init blocks for this
                // request's answer and not an earlier one.
                _InitialConfigurationReceived.Reset();
                _ManagementConnection = new ManagementServiceConnection();
                // Passes this object as receiver, so incoming messages arrive at
                // IManagementServiceConnection_MessageRxd.
                _ManagementConnection.Start(this);

                ManagementServiceMessage message = new ManagementServiceMessage();
                message.CMessageType.Present = true;
                message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_INITIAL_CONFIGURATION_REQUEST;
                message.CMessageInfo.Present = true;
                message.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;
                message.CInitial.Present = true;
                // Name is lower-cased and instance left as is: MyApp with instance 2 gives
                // myapp\2, while the application info below gives MyApp[2].
                message.CInitial.sKey = string.Format("{0}\\{1}", cynotor.ng.ApplicationName.ToLower(), cynotor.ng.ApplicationInstance);
                message.CApplicationInfo.Present = true;
                message.CApplicationInfo.sApplicationName = string.Format("{0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance);
                message.CApplicationInfo.sApplicationVersion = cynotor.ng.ApplicationVersion;
                _ManagementConnection.Write(message);
            }
        }

        internal void Exit()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                lock (cynotor.ng.synchronization)
                {
                    if (_ManagementConnection != null)
                    {
                        _ManagementConnection.Cancel();
                        // With the connection null, WriteRegistration sends nothing from here on.
                        _ManagementConnection = null;
                    }
                    foreach (var registration in _Registrations)
                    {
                        // No unregister message goes out for these, since the connection is
                        // already gone.
                        registration.Cancel();
                    }
                    _Registrations.Clear();
                    // A fresh empty store, so reads return their defaults from now on.
                    _Dbs = new SortedList<string, SortedList<string, ConfigurationEntry>>();
                }
            }
        }

        /// <summary>
        /// Blocks, with no timeout, until the management service has answered the initial
        /// configuration request.
        /// </summary>
        internal void WaitOnInitialConfigurationReceived()
        {
            _InitialConfigurationReceived.WaitOne();
        }

        /// <summary>
        /// The prefix of each location, lower case, starting and ending with a backslash, built as
        /// configuration V1 builds its areas.
        /// </summary>
        public string GetLocationString(EConfigLocation location)
        {
            string app = cynotor.ng.ApplicationName.ToLower();
            // Machine paths hold the lower-case machine and application names and the instance as
            // given: on PC1 with MyApp instance 2, MACHINE_SYSTEM gives
            // \machines\pc1\myapp\2\system\.
            string machine = @"\machines\" + System.Environment.MachineName.ToLower() + @"\" + app + @"\" + cynotor.ng.ApplicationInstance + @"\";
            switch (location)
            {
                case EConfigLocation.APPLICATIONS:
                    return @"\applications\";
                case EConfigLocation.MACHINE_SYSTEM:
                    return machine + @"system\";
                case EConfigLocation.MACHINE_APPLICATION:
                    return machine + @"application\";
                case EConfigLocation.FRAMEWORK:
                    return @"\system\";
                case EConfigLocation.APPLICATIONS_SYSTEM:
                    return @"\applications\" + app + @"\system\";
                case EConfigLocation.APPLICATIONS_APPLICATION:
                    return @"\applications\" + app + @"\application\";
                // Any other value maps to the root.
                default:
                    return @"\";
            }
        }

        public int GetInteger(EConfigLocation location, string key, string name, int defaultValueWhenNotFound)
        {
            lock (cynotor.ng.synchronization)
            {
                ConfigurationEntry entry = Find(location, key, name);
                int value;
                if (entry == null)
                {
                    return defaultValueWhenNotFound;
                }
                // An integer entry is returned as stored; a string entry is parsed, so "42" gives
                // 42 while "abc" gives the default, as a missing value does.
                if (entry.Type == ConfigurationEntry.ConfigType.Integer)
                {
                    return entry.IntegerVal;
                }
                return int.TryParse(entry.StringVal, out value) ? value : defaultValueWhenNotFound;
            }
        }

        public string GetString(EConfigLocation location, string key, string name, string defaultValueWhenNotFound)
        {
            lock (cynotor.ng.synchronization)
            {
                ConfigurationEntry entry = Find(location, key, name);
                if (entry == null)
                {
                    return defaultValueWhenNotFound;
                }
                // Integer entries are turned into text, so 42 comes back as "42".
                return entry.Type == ConfigurationEntry.ConfigType.Integer ? entry.IntegerVal.ToString() : entry.StringVal;
            }
        }

        public void Start<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe, object clientReference, out object systemReferenceSubScribe,
                                        out IEnumerable<BindingClass> config, EConfigLocation location, string key) where BindingClass : new()
        {
            lock (cynotor.ng.synchronization)
            {
                // The registration doubles as the handle the caller later passes to Cancel.
                RegistrationInstance<BindingClass> registration = Register(interfaceSubScribe, clientReference, location, key);
                systemReferenceSubScribe = registration;
                // Binds what the store already holds, so the caller gets the current values at
                // once instead of waiting for the next change.
                config = registration.TryBinding(_Dbs);
            }
        }

        /// <summary>
        /// The keys handed back are relative to the location, so they can be passed to Start again.
        /// </summary>
        public void Start<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe, object clientReference, out object systemReferenceSubScribe,
                                        out IEnumerable<SubScribe.Config<BindingClass>> config, EConfigLocation location, string key) where BindingClass : new()
        {
            lock (cynotor.ng.synchronization)
            {
                RegistrationInstance<BindingClass> registration = Register(interfaceSubScribe, clientReference, location, key);
                systemReferenceSubScribe = registration;
                // The location prefix lets the binding strip it from each absolute key.
                config = registration.TryBinding(GetLocationString(location), _Dbs);
            }
        }

        /// <summary>
        /// The management service is told to stop sending a key when its last subscription ends.
        /// </summary>
        public void Cancel(object systemReferenceSubScribe)
        {
            lock (cynotor.ng.synchronization)
            {
                RegistrationInstance registration = systemReferenceSubScribe as RegistrationInstance;
                // Null, a foreign object, a handle registered without an interface or one already
                // cancelled is ignored, so calling Cancel twice is harmless.
                if (registration == null || !_Registrations.Remove(registration))
                {
                    return;
                }
                registration.Cancel();
                // Other subscriptions on the same absolute key keep it registered with the
                // service.
                if (!_Registrations.Any(r => r.AbsoluteKey == registration.AbsoluteKey))
                {
                    WriteRegistration(registration.AbsoluteKey, true);
                }
            }
        }

        #region Private
        private static string NormalizeKey(string key)
        {
            key = key.ToLower();
            // Lower-cases and strips trailing separators, but a single-character key such as the
            // root is kept whole so it never turns empty.
            return key.Length > 1 ? key.TrimEnd(ConfigurationEntry.pathSeparationCharacter) : key;
        }

        private ConfigurationEntry Find(EConfigLocation location, string key, string name)
        {
            SortedList<string, ConfigurationEntry> values;
            ConfigurationEntry entry;
            // Location prefix plus the caller's key without surrounding backslashes:
            // APPLICATIONS_APPLICATION, app MyApp and key \Db\ give
            // \applications\myapp\application\db.
            if (_Dbs.TryGetValue(NormalizeKey(GetLocationString(location) + key.Trim('\\')), out values) && values.TryGetValue(name, out entry))
            {
                return entry;
            }
            return null;
        }

        private RegistrationInstance<BindingClass> Register<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe, object clientReference, EConfigLocation location, string key) where BindingClass : new()
        {
            // Built exactly as in Find, so a subscription and a read of the same location and key
            // meet the same store entry.
            string absoluteKey = NormalizeKey(GetLocationString(location) + key.Trim('\\'));
            RegistrationInstance<BindingClass> registration = new RegistrationInstance<BindingClass>(interfaceSubScribe, clientReference, absoluteKey, location, key);
            // Without an interface the caller only reads the current values: nothing to tell later.
            if (interfaceSubScribe == null)
            {
                return registration;
            }
            // Checked before Add, so only the first subscriber of an absolute key sends a register
            // message.
            bool bNewKey = !_Registrations.Any(r => r.AbsoluteKey == absoluteKey);
            _Registrations.Add(registration);
            if (bNewKey)
            {
                WriteRegistration(absoluteKey, false);
            }
            return registration;
        }

        private void WriteRegistration(string absoluteKey, bool bUnregister)
        {
            // Before Init or after Exit nothing is sent.
            if (_ManagementConnection == null)
            {
                return;
            }
            ManagementServiceMessage message = new ManagementServiceMessage();
            message.CMessageType.Present = true;
            message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_REGISTER_FOR_CONFIGURATION;
            message.CMessageInfo.Present = true;
            message.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;
            var element = new ManagementServiceMessage.RegisterElement();
            element.Present = true;
            element.sKey = absoluteKey;
            element.sValueName = string.Empty;
            // The same message shape registers or unregisters, chosen by this flag.
            element.bUnregister = bUnregister;
            message.arrRegister.Add(element);
            _ManagementConnection.Write(message);
        }

        /// <summary>
        /// Applies the inserted and deleted values of a message to a copy of the store, makes the
        /// copy current and then tells every subscription under a changed key: name/value
        /// subscriptions per changed key, tree subscriptions per changed child of their key.
        /// </summary>
        private void ApplyConfiguration(ManagementServiceMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                var oldDbs = _Dbs;
                var newDbs = new SortedList<string, SortedList<string, ConfigurationEntry>>();
                // Each inner list is copied so the old snapshot stays untouched and can be handed
                // to subscribers next to the new one.
                foreach (var pair in oldDbs)
                {
                    newDbs.Add(pair.Key, new SortedList<string, ConfigurationEntry>(pair.Value, StringComparer.OrdinalIgnoreCase));
                }
                // A key touched by several elements is checked only once.
                var touchedKeys = new SortedSet<string>();
                foreach (var element in message.arrIntData)
                {
                    string key = NormalizeKey((string)element.sKey);
                    touchedKeys.Add(key);
                    // An insert stores the value; any other operation deletes the name.
                    Store(newDbs, key, (string)element.sValueName, element.eOperation.Value == ManagementServiceMessage.EOperation.eO_INSERT ? new ConfigurationEntry((int)element.iData) : null);
                }
                foreach (var element in message.arrStringData)
                {
                    string key = NormalizeKey((string)element.sKey);
                    touchedKeys.Add(key);
                    Store(newDbs, key, (string)element.sValueName, element.eOperation.Value == ManagementServiceMessage.EOperation.eO_INSERT ? new ConfigurationEntry((string)element.sData, (bool)element.bHideFromTrace) : null);
                }
                // Only keys whose value set really differs count, so a re-sent identical value or
                // a delete of a missing name notifies nobody; a key absent on one side compares as
                // an empty list.
                var changedKeys = touchedKeys.Where(k => !SameValues(Values(oldDbs, k), Values(newDbs, k))).ToList();
                // Made current before any subscriber is called, so a read from a callback sees the
                // new values.
                _Dbs = newDbs;
                foreach (var key in changedKeys)
                {
                    cynotor.ng.logtrace.Log("NG.Config(V2) Changed key:{0}", key);
                }

                // Iterates over a copy because a callback may cancel registrations; the Contains
                // checks below skip the ones already cancelled.
                foreach (var registration in _Registrations.ToList())
                {
                    string prefix = registration.AbsoluteKey + ConfigurationEntry.pathSeparationCharacter;
                    if (registration.Tree)
                    {
                        // Maps each changed key to the direct child of the subscribed key: with
                        // prefix P, changes at P+a and at P+a+separator+b both give P+a, reported
                        // once.
                        var children = changedKeys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal))
                                                  .Select(k => prefix + k.Substring(prefix.Length).Split(ConfigurationEntry.pathSeparationCharacter)[0])
                                                  .Distinct().ToList();
                        foreach (var child in children)
                        {
                            // A child existed in a store if that key or any key under it was
                            // there: before and after gives Update, only before gives Remove, only
                            // after gives Add.
                            bool bOld = oldDbs.Keys.Any(k => k == child || k.StartsWith(child + ConfigurationEntry.pathSeparationCharacter, StringComparison.Ordinal));
                            bool bNew = newDbs.Keys.Any(k => k == child || k.StartsWith(child + ConfigurationEntry.pathSeparationCharacter, StringComparison.Ordinal));
                            if (_Registrations.Contains(registration) && (bOld || bNew))
                            {
                                registration.UpdateConfig(child, registration.AbsoluteKey, oldDbs, newDbs,
                                    bOld ? (bNew ? RegistrationInstance.ChangeType.Update : RegistrationInstance.ChangeType.Remove) : RegistrationInstance.ChangeType.Add);
                            }
                        }
                    }
                    else
                    {
                        // A plain subscription hears about its own key and each changed key below
                        // it, once per key, with that key's old and new values.
                        foreach (var key in changedKeys.Where(k => k == registration.AbsoluteKey || k.StartsWith(prefix, StringComparison.Ordinal)))
                        {
                            if (_Registrations.Contains(registration))
                            {
                                registration.UpdatedClassData(key, Values(oldDbs, key), Values(newDbs, key));
                            }
                        }
                    }
                }
            }
        }

        private static void Store(SortedList<string, SortedList<string, ConfigurationEntry>> dbs, string key, string name, ConfigurationEntry entry)
        {
            SortedList<string, ConfigurationEntry> values;
            if (!dbs.TryGetValue(key, out values))
            {
                // Deleting under an unknown key does nothing and leaves no empty entry behind.
                if (entry == null)
                {
                    return;
                }
                values = new SortedList<string, ConfigurationEntry>(StringComparer.OrdinalIgnoreCase);
                dbs.Add(key, values);
            }
            if (entry == null)
            {
                values.Remove(name);
                // A key whose last value is deleted is removed, so Values reports it empty and the
                // tree checks treat it as gone.
                if (values.Count == 0)
                {
                    dbs.Remove(key);
                }
            }
            else
            {
                values[name] = entry;
            }
        }

        private static SortedList<string, ConfigurationEntry> Values(SortedList<string, SortedList<string, ConfigurationEntry>> dbs, string key)
        {
            SortedList<string, ConfigurationEntry> values;
            // A missing key yields a new empty list, so comparisons and callbacks never get null.
            return dbs.TryGetValue(key, out values) ? values : new SortedList<string, ConfigurationEntry>(StringComparer.OrdinalIgnoreCase);
        }

        private static bool SameValues(SortedList<string, ConfigurationEntry> a, SortedList<string, ConfigurationEntry> b)
        {
            ConfigurationEntry other;
            // Equal when both hold the same names and each entry Equals its counterpart; two empty
            // lists are equal.
            return a.Count == b.Count && a.All(pair => b.TryGetValue(pair.Key, out other) && pair.Value.Equals(other));
        }
        #endregion Private

        #region IManagementServiceConnection
        /// <summary>
        /// The initial answer and every configuration message, whether the answer to a registration
        /// or a pushed change, carry values that are applied the same way.
        /// </summary>
        void IManagementServiceConnection.IManagementServiceConnection_MessageRxd(ManagementServiceMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                switch (message.CMessageType.eMessageType.Value)
                {
                    // Other message types are ignored.
                    case ManagementServiceMessage.EMessageType.eMT_CONFIGURATION:
                        ApplyConfiguration(message);
                        break;
                    case ManagementServiceMessage.EMessageType.eMT_INITIAL_CONFIGURATION_ANSWER:
                        ApplyConfiguration(message);
                        // Set only after the answer is applied, so a caller released from
                        // WaitOnInitialConfigurationReceived reads the initial values.
                        _InitialConfigurationReceived.Set();
                        break;
                }
            }
        }
        #endregion IManagementServiceConnection
    }
}
