/*
 * Keeps one ordered list of typed value bindings for a configuration key and routes incoming
 * values into holder objects owned by the caller. ConfigBinding adds bindings through the typed
 * AddBinding overloads. SetValue then finds the first binding whose lower-cased name matches and
 * calls its string or dword Set, which writes the holder and marks the binding as set. After
 * loading, SetKeyNameAndCheckIfAllMandatoryValuesAreSet records the key and reports whether every
 * mandatory binding got a value. ToString and Equals walk the same list in order, so two sets
 * compare equal only when their bindings line up position by position.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Cynotor.Ng.Configuration.Private
{
    internal class BindingFunctions
    {
        /// <summary>
        /// Empty until SetKeyNameAndCheckIfAllMandatoryValuesAreSet stores a key; it is read only
        /// by GetKey and the ToString trace text.
        /// </summary>
        private String _sKey;
        /// <summary>
        /// Insertion order matters here: SetValue and IsSet stop at the first name match, and
        /// Equals pairs entries by index.
        /// </summary>
        private List<BindingInfo> _lAllBindings = new List<BindingInfo>();

        public BindingFunctions()
        {
            _sKey = String.Empty;
        }

        #region Internal class BindingInfo
        /// <summary>
        /// Describes a basic definition of a configuration value
        /// </summary>
        internal abstract class BindingInfo
        {
            /// <summary>
            /// Give the class a values
            /// </summary>
            /// <param name="value">The string value</param>
            /// <param name="hideFromTrace">If an item is marked as sensitive the value will not be shown in debug traces</param>
            public abstract void Set(String value, Boolean hideFromTrace);
            /// <summary>
            /// Give the class a values
            /// </summary>
            /// <param name="value">The dword value</param>
            public abstract void Set(UInt32 value);

            /// <summary>
            /// The name to be uses to fetch the value
            /// </summary>
            public String ValueName { get; set; }
            /// <summary>
            /// Bindings built with a default value never set this, so it stays false and they can
            /// never fail the mandatory check.
            /// </summary>
            public Boolean Mandatory { get; protected set; }
            /// <summary>
            /// Each subclass's value setter turns this on, including when a constructor applies a
            /// default value.
            /// </summary>
            public Boolean IsSet { get; set; }
            /// <summary>
            /// Only the string Set overloads change this, so a later dword update keeps whatever
            /// flag the last string update left.
            /// </summary>
            public Boolean HideFromTrace { get; protected set; }
            public BindingInfo()
            {
                Mandatory = false;
                IsSet = false;
            }

            /// <summary>
            /// Abstract so each binding kind has to supply its own "name=value" trace text.
            /// </summary>
            public abstract override string ToString();

        }
        /// <summary>
        /// General value type, the configuration could be string or dword, but there is no check if the client 
        /// is listening for a specific type.
        /// </summary>
        public sealed class BindingInfoValue : BindingInfo
        {
            private ValueBind _Value;
            /// <summary>
            /// Example for a set binding named "host" holding "abc": with HideFromTrace it returns
            /// "host=******(string)", otherwise "host=abc[string](string)", because the ValueBind
            /// text carries its own type tag before the fixed suffix.
            /// </summary>
            public override string ToString()
            {
                if (IsSet == false)
                {
                    return String.Format("{0}=(not set)", ValueName);
                }

                if (HideFromTrace)
                {
                    return String.Format("{0}=******(string)", ValueName);
                }

                return String.Format("{0}={1}(string)", ValueName, _Value.ToString());
            }

            /// <summary>
            /// Leaves IsSet false; the binding only counts as set once a Set call writes into the
            /// ValueBind.
            /// </summary>
            public BindingInfoValue(Boolean Mandatory, String sValueName, ValueBind Value)
                : base()
            {
                this.Mandatory = Mandatory;
                this.ValueName = sValueName;
                _Value = Value;
            }

            /// <summary>
            /// Reading throws InvalidCastException from ValueBind unless the held value is a
            /// string; writing switches the ValueBind to string and marks the binding set.
            /// </summary>
            public String StringValue
            {
                get { return _Value.StringValue; }
                set
                {
                    _Value.StringValue = value;
                    IsSet = true;
                }
            }
            public ValueBind.ValueTypeEnum ValueType
            {
                get { return _Value.ValueType; }
            }
            /// <summary>
            /// Same rule as StringValue, for the dword side of the ValueBind.
            /// </summary>
            public UInt32 DWordValue
            {
                get { return _Value.DWordValue; }
                set
                {
                    _Value.DWordValue = value;
                    IsSet = true;
                }
            }
            /// <summary>
            /// ValueBind accepts either kind, so no type check happens here; the value is stored
            /// first, then the trace flag.
            /// </summary>
            public override void Set(String value, Boolean hideFromTrace)
            {
                this.StringValue = value;
                this.HideFromTrace = hideFromTrace;
            }
            public override void Set(UInt32 value)
            {
                this.DWordValue = value;
            }
        }

        /// <summary>
        /// A configuration value of type string
        /// </summary>
        public sealed class BindingInfoString : BindingInfo
        {
            private StringBind _Value;
            public override string ToString()
            {
                if (IsSet == false)
                {
                    return String.Format("{0}=(not set)", ValueName);
                }

                if (HideFromTrace)
                {
                    return String.Format("{0}=******(string)", ValueName);
                }

                return String.Format("{0}={1}(string)", ValueName, Value);
            }

            public BindingInfoString(Boolean Mandatory, String sValueName, StringBind Value)
                : base()
            {
                this.Mandatory = Mandatory;
                this.ValueName = sValueName;
                _Value = Value;
            }

            /// <summary>
            /// Writing through the Value property stores the default and sets IsSet, so the binding
            /// already counts as configured before any database value arrives; a later Set
            /// overwrites it.
            /// </summary>
            public BindingInfoString(String sValueName, StringBind Value, String sDefaultValue)
                : base()
            {
                this.ValueName = sValueName;
                _Value = Value;
                this.Value = sDefaultValue;
            }
            public String Value
            {
                get { return _Value.Value; }
                set
                {
                    _Value.Value = value;
                    IsSet = true;
                }
            }
            public override void Set(String value, Boolean hideFromTrace)
            {
                this.Value = value;
                this.HideFromTrace = hideFromTrace;
            }
            /// <summary>
            /// A dword sent to a string binding is not stored; the holder and IsSet stay as they
            /// were and the mismatch is passed to cynotor.ng.guard.SendMailToProgrammer.
            /// </summary>
            public override void Set(UInt32 value)
            {
                cynotor.ng.guard.SendMailToProgrammer("While processing a binding value a Dword value {0} was received while expecting a String", value);
            }
        }

        /// <summary>
        /// A configuration value of type dword.
        /// </summary>
        public sealed class BindingInfoDword : BindingInfo
        {
            private DwordBind _Value;
            /// <summary>
            /// There is no masking branch here: a set dword binding always prints its number, e.g.
            /// "port=8080(dword)".
            /// </summary>
            public override string ToString()
            {
                if (IsSet == false)
                {
                    return String.Format("{0}=(not set)", ValueName);
                }
                return String.Format("{0}={1}(dword)", ValueName, Value);
            }
            public BindingInfoDword(Boolean Mandatory, String sValueName, DwordBind Value)
                : base()
            {
                this.Mandatory = Mandatory;
                this.ValueName = sValueName;
                _Value = Value;
            }

            /// <summary>
            /// As with the string default constructor, IsSet becomes true at once, so the default
            /// stays in the holder if the database never sends the value.
            /// </summary>
            public BindingInfoDword(String sValueName, DwordBind Value, UInt32 dwDefaultValue)
                : base()
            {
                this.ValueName = sValueName;
                _Value = Value;
                this.Value = dwDefaultValue;
            }
            public UInt32 Value
            {
                get { return _Value.Value; }
                set
                {
                    _Value.Value = value;
                    IsSet = true;
                }
            }
            /// <summary>
            /// A string sent to a dword binding is dropped without parsing; the holder keeps its
            /// current value.
            /// </summary>
            public override void Set(String value, Boolean hideFromTrace)
            {
                cynotor.ng.guard.SendMailToProgrammer("While processing a binding value a String value {0} was received while expecting an Integer", value);
            }
            public override void Set(UInt32 value)
            {
                this.Value = value;
            }

        }
        #endregion


        /// <summary>
        /// All bindings are loaded, it is now time to check that all the mandatory bindings are set
        /// </summary>
        /// <param name="sKey">The specific key, for trace output</param>
        /// <returns>If false an mandatory value was not set</returns>
        public Boolean SetKeyNameAndCheckIfAllMandatoryValuesAreSet(string sKey)
        {
            // The key is stored before the check, so it is recorded even when the result is false.
            _sKey = sKey;

            // Stops at the first unset mandatory binding, so only that one is traced; an empty
            // list returns true.
            foreach (BindingInfo b in _lAllBindings)
            {
                if (b.Mandatory == true)
                {
                    if (b.IsSet == false)
                    {
                        ConfigTrace.Trace("Mandatory value {0} was not configured", b.ValueName);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// None of the overloads checks for an existing binding with the same name; a duplicate is
        /// appended behind it and SetValue never reaches it.
        /// </summary>
        public void AddBinding(BindingInfoString info)
        {
            _lAllBindings.Add(info);
        }

        public void AddBinding(BindingInfoDword info)
        {
            _lAllBindings.Add(info);
        }

        public void AddBinding(BindingInfoValue info)
        {
            _lAllBindings.Add(info);
        }

        /// <summary>
        /// Example: key "app" with a dword "port" set to 80 and an unset string "host" gives
        /// "Config BindingSet for Key{app} - {port=80(dword)} - {host=(not set)}"; doubled braces
        /// in the format strings print literal braces.
        /// </summary>
        public override String ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Config BindingSet for ");
            result.Append(String.Format("Key{{{0}}}", _sKey));

            foreach (BindingInfo b in _lAllBindings)
            {
                result.Append(String.Format(" - {{{0}}}", b.ToString()));
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns true whenever a binding with that name exists, even if its Set refused the type;
        /// false means no binding matched.
        /// </summary>
        public bool SetValue(String sValueName, UInt32 dwValue)
        {
            foreach (BindingInfo b in _lAllBindings)
            {
                // ConfigBinding stores names lower-cased, so lower-casing the argument makes the
                // lookup case-insensitive; a CompareTo result of 0 counts as a match.
                if (b.ValueName.CompareTo(sValueName.ToLower()) == 0)
                {
                    b.Set(dwValue);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same lookup as the dword overload; a dword binding's string Set ignores both the value
        /// and hideFromTrace.
        /// </summary>
        public bool SetValue(String sValueName, String sValue, Boolean hideFromTrace)
        {
            foreach (BindingInfo b in _lAllBindings)
            {
                if (b.ValueName.CompareTo(sValueName.ToLower()) == 0)
                {
                    b.Set(sValue,hideFromTrace);
                    return true;
                }
            }

            return false;
        }

        public String GetKey
        {
            get { return _sKey; }
        }

        /// <summary>
        /// Reports the IsSet flag of the first binding with that name, or false when no binding has
        /// that name.
        /// </summary>
        public Boolean IsSet(String sValueName)
        {
            foreach (BindingInfo b in _lAllBindings)
            {
                if (b.ValueName.CompareTo(sValueName.ToLower()) == 0)
                {
                    if (b.IsSet)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }            
            return false;
        }

        /// <summary>
        /// Compares only the list count and, at each index, the concrete binding type, IsSet and
        /// the stored value; names and Mandatory flags are not compared.
        /// </summary>
        public override bool Equals(Object obj)
        {
            BindingFunctions bindingFunctions = obj as BindingFunctions;

            // A non-BindingFunctions argument is never equal.
            if (bindingFunctions == null || _lAllBindings.Count != bindingFunctions._lAllBindings.Count)
            {
                return false;
            }
            // Each entry matches exactly one of the three type checks below; for the other two
            // both casts give null and nothing is compared.
            for (int i = 0; i < _lAllBindings.Count; i++)
            {
                    BindingInfoDword myValDword = _lAllBindings[i] as BindingInfoDword;
                    BindingInfoDword otherValDword = bindingFunctions._lAllBindings[i] as BindingInfoDword;
                    if ((myValDword != null && otherValDword == null) || (myValDword == null && otherValDword != null))
                    {
                        return false;
                    }
                    if (myValDword != null && otherValDword != null)
                    {
                        if (myValDword.IsSet != otherValDword.IsSet)
                        {
                            return false;
                        }
                        // Runs even when both bindings are unset, so two unset dword bindings
                        // whose holders contain different numbers are unequal.
                        if (myValDword.Value != otherValDword.Value)
                        {
                            return false;
                        }

                    }
                    BindingInfoString myValString = _lAllBindings[i] as BindingInfoString;
                    BindingInfoString otherValString = bindingFunctions._lAllBindings[i] as BindingInfoString;
                    if ((myValString != null && otherValString == null) || (myValString == null && otherValString != null))
                    {
                        return false;
                    }
                    if (myValString != null && otherValString != null)
                    {
                        if (myValString.IsSet != otherValString.IsSet)
                        {
                            return false;
                        }
                        // String != compares the text by ordinal value, and two null strings count
                        // as equal.
                        if (myValString.Value != otherValString.Value)
                        {
                            return false;                            
                        }

                    }
                    BindingInfoValue myValValue = _lAllBindings[i] as BindingInfoValue;
                BindingInfoValue otherValValue = bindingFunctions._lAllBindings[i] as BindingInfoValue;
                if ((myValValue != null && otherValValue == null) || (myValValue == null && otherValValue != null))
                    {
                        return false;
                    }
                    if (myValValue != null && otherValValue != null)
                    {
                        if (myValValue.IsSet != otherValValue.IsSet)
                        {
                            return false;
                        }
                        // When both are unset the values are not read, which also avoids the
                        // InvalidCastException an Undefined ValueBind would throw.
                        if(myValValue.IsSet == false && otherValValue.IsSet == false)
                        {
                            continue;
                        }
                        // Set entries compare by the kind each holds; entries of different kinds
                        // differ.
                        if (myValValue.ValueType != otherValValue.ValueType)
                        {
                            return false;
                        }
                        // The ValueType check above guarantees that these getters match the stored
                        // kind and do not throw.
                        if (myValValue.ValueType == ValueBind.ValueTypeEnum.String && myValValue.StringValue != otherValValue.StringValue)
                        {
                            return false;
                        }
                        if (myValValue.ValueType == ValueBind.ValueTypeEnum.Dword && myValValue.DWordValue != otherValValue.DWordValue)
                        {
                            return false;
                        }

                    }
            }

            // Also reached when both lists are empty.
            return true;
        }
      
        public override int GetHashCode()
        {
                return base.GetHashCode();
        }
    }
}
