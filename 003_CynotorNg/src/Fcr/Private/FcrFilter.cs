/*
 * Decides whether a status message may be sent by checking it against configured filter entries.
 * Init loads the bindings from the machine-system "fcrfilters" configuration, and the ISubScribe
 * callbacks add, replace or remove them. All of these share one dictionary keyed by registration
 * key. Each binding becomes an entry with an error code and up to six field/value pairs. SendOk
 * returns false once an entry with the message's error has every pair matched by the message's key
 * fields.
 */
using System;
using System.Collections.Generic;
using static cynotor;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Fcr.Private
{
    class FcrFilter : ISubScribe<FcrFilterBinding>
    {
        /// <summary>
        /// Shared instance; the constructor is public, so any other instance keeps its own separate
        /// filter set.
        /// </summary>
        public static readonly FcrFilter Instance = new FcrFilter();

        /// <summary>
        /// Handle returned by Start; once it is set, later Init calls load nothing.
        /// </summary>
        object _SystemRefSubscription;
        private class FilterEntry
        {
            public FilterEntry(StatusInterfaceData.EError error)
            {
                Error = error;
                KeyFields = new List<FieldValue>();
            }
            public StatusInterfaceData.EError Error { get; private set; }
            public List<FieldValue> KeyFields;
        }
        private struct FieldValue
        {
            public StatusInterfaceData.EField field;
            public string Value;
        }
        Dictionary<string, FilterEntry> _FilterData;
        public FcrFilter()
        {
            // Registration keys compare without regard to case, so keys differing only in case
            // share one entry.
            _FilterData = new Dictionary<string, FilterEntry>(StringComparer.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Example: an entry for the message's error holds A="x" and B="y"; key fields A="X" then
        /// B="y" bring the counter from 2 to 1 to 0, so the result is false. Non-key fields are
        /// never compared.
        /// </summary>
        public bool SendOk(StatusMessage mes)
        {
            foreach (var entry in _FilterData.Values)
            {
                if (entry.Error == mes.Error)
                {
                    // Starts at the entry's pair count, which SaveBinding makes at least one, and
                    // drops once per matching pair.
                    int cntr = entry.KeyFields.Count;
                    foreach (var fi in mes.Fields)
                    {
                        if (fi.Key)
                        {
                            foreach (var fie in entry.KeyFields)
                            {
                                // Values match ignoring case against the string form of the
                                // message field's value.
                                if (fie.field == fi.Name && string.Compare(fie.Value, fi.Value.ToString(), true) == 0)
                                {
                                    cntr--;
                                }
                            }
                            // Checked after each key field, so a full match returns at once
                            // without looking at later fields or entries.
                            if (cntr == 0)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // Also reached when there are no entries or none has the message's error.
            return true;
        }
        internal void Init()
        {
            if (_SystemRefSubscription == null && InitParameters.ConnectToManagementService)
            {
                IEnumerable<FcrFilterBinding> bindings;
                // Takes the subscription handle and the bindings already configured, which are
                // stored before anything else reads the dictionary.
                this.Start(null, out _SystemRefSubscription, out bindings, EConfigLocation.MACHINE_SYSTEM, "fcrfilters");
                foreach (var bi in bindings)
                {
                    SaveBinding(bi);
                }
            }
        }
        private void SaveBinding(FcrFilterBinding binding)
        {
            FilterEntry entry;
            if (!_FilterData.TryGetValue(binding.RegistrationKey, out entry))
            {
                // A new entry takes the binding's error; a reused entry keeps its old error and
                // only has its pairs rebuilt.
                entry = new FilterEntry(binding.Error);
                _FilterData.Add(binding.RegistrationKey, entry);
            }
            else
            {
                entry.KeyFields.Clear();
            }
            // The first pair is always stored, even with an empty value.
            entry.KeyFields.Add(new FieldValue() { field = binding.Field1, Value = binding.Value1 });
            // Pairs 2 to 6 are stored only when their value is non-empty, so defaulted fields with
            // an empty value are left out.
            if (!string.IsNullOrEmpty(binding.Value2))
            {
                entry.KeyFields.Add(new FieldValue() { field = binding.Field2, Value = binding.Value2 });
            }
            if (!string.IsNullOrEmpty(binding.Value3))
            {
                entry.KeyFields.Add(new FieldValue() { field = binding.Field3, Value = binding.Value3 });
            }
            if (!string.IsNullOrEmpty(binding.Value4))
            {
                entry.KeyFields.Add(new FieldValue() { field = binding.Field4, Value = binding.Value4 });
            }
            if (!string.IsNullOrEmpty(binding.Value5))
            {
                entry.KeyFields.Add(new FieldValue() { field = binding.Field5, Value = binding.Value5 });
            }
            if (!string.IsNullOrEmpty(binding.Value6))
            {
                entry.KeyFields.Add(new FieldValue() { field = binding.Field6, Value = binding.Value6 });
            }
        }
        private void DeleteBinding(FcrFilterBinding binding)
        {
            _FilterData.Remove(binding.RegistrationKey);
        }

        #region ISubScribe<FcrFilterBinding> Members

        void ISubScribe<FcrFilterBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, FcrFilterBinding newConfig)
        {
            SaveBinding(newConfig);
        }

        void ISubScribe<FcrFilterBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, FcrFilterBinding oldConfig, FcrFilterBinding newConfig)
        {
            // Removing the old key first means SaveBinding builds a fresh entry, so a changed
            // error code takes effect even when the registration key stays the same.
            DeleteBinding(oldConfig);
            SaveBinding(newConfig);
        }

        void ISubScribe<FcrFilterBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, FcrFilterBinding deletedConfig)
        {
            DeleteBinding(deletedConfig);
        }
        #endregion
    }

    /// <summary>
    /// One filter as read from configuration: an error code and six field/value pairs, of which
    /// only the first pair has no default.
    /// </summary>
    class FcrFilterBinding
    {

        [ConfigRegistrationKey]
        public string RegistrationKey { get; private set; }
        [ConfigNameValue("error")]
        public StatusInterfaceData.EError Error { get; private set; }
        [ConfigNameValue("Field1")]
        public StatusInterfaceData.EField Field1 { get; private set; }
        [ConfigNameValue("Value1")]
        public string Value1 { get; private set; }
        /// <summary>
        /// Pairs 2 to 6 default to a description field with an empty value, which SaveBinding
        /// skips.
        /// </summary>
        [ConfigNameValue("Field2", DefaultValue = "eFieldDescription")]
        public StatusInterfaceData.EField Field2 { get; private set; }
        [ConfigNameValue("Value2", DefaultValue = "")]
        public string Value2 { get; private set; }
        [ConfigNameValue("Field3", DefaultValue = "eFieldDescription")]
        public StatusInterfaceData.EField Field3 { get; private set; }
        [ConfigNameValue("Value3", DefaultValue = "")]
        public string Value3 { get; private set; }
        [ConfigNameValue("Field4", DefaultValue = "eFieldDescription")]
        public StatusInterfaceData.EField Field4 { get; private set; }
        [ConfigNameValue("Value4", DefaultValue = "")]
        public string Value4 { get; private set; }
        [ConfigNameValue("Field5", DefaultValue = "eFieldDescription")]
        public StatusInterfaceData.EField Field5 { get; private set; }
        [ConfigNameValue("Value5", DefaultValue = "")]
        public string Value5 { get; private set; }
        [ConfigNameValue("Field6", DefaultValue = "eFieldDescription")]
        public StatusInterfaceData.EField Field6 { get; private set; }
        [ConfigNameValue("Value6", DefaultValue = "")]
        public string Value6 { get; private set; }

    }
}
