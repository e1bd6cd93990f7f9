/*
 * Holds one configuration value that is either a string or an integer, tagged by Type. Two entries
 * are equal only when their types match and the value for that type matches; the other field is
 * ignored. GetHashCode follows the same rule, so entries can serve as dictionary keys.
 * HideFromTrace marks a string value that should be kept out of trace output; integer entries
 * always set it to false.
 */
using System;
using System.ServiceProcess;

using Cynotor.Ng.ConfigurationV2.Private;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace.Private;
using Cynotor.Ng.ConfigurationV2.Set.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.ConfigurationV2.Private
{
    internal class ConfigurationEntry : IEquatable<ConfigurationEntry>
    {
        public enum ConfigType
        {
            String,
            Integer
        }
        public const char pathSeparationCharacter = '\\';
        /// <summary>
        /// Leaves Type at its first member, String, with a null StringVal until the internal
        /// setters fill them in.
        /// </summary>
        internal ConfigurationEntry() { }
        public ConfigurationEntry(String val, bool hideFromTrace)
        {
            Type = ConfigType.String;
            StringVal = val;
            HideFromTrace = hideFromTrace;
        }
        public ConfigurationEntry(int val)
        {
            Type = ConfigType.Integer;
            IntegerVal = val;
            HideFromTrace = false;
        }
        public ConfigType Type { get; internal set; }
        public String StringVal { get; internal set; }
        public int IntegerVal { get; internal set; }
        public bool HideFromTrace { get; internal set; }

        public bool Equals(ConfigurationEntry other)
        {
            if (this.Type != other.Type)
            {
                return false;
            }
            switch (this.Type)
            {
                case ConfigType.String:
                    // String.Compare uses the current culture and is case-sensitive; two null
                    // strings compare equal, and null compares unequal to any non-null value.
                    return String.Compare(StringVal, other.StringVal) == 0;
                case ConfigType.Integer:
                    return IntegerVal == other.IntegerVal;
                default:
                    // The enum defines only String and Integer, so this branch is reached only by
                    // a value outside those members.
                    return true;
            }
        }
        public override bool Equals(object obj)
        {
            ConfigurationEntry entry = obj as ConfigurationEntry;
            if (entry == null)
            {
                return false; ;
            }
            return this.Equals(entry);
        }
        public override int GetHashCode()
        {
            // Hash follows Equals: only the value for the entry's type contributes.
            switch (this.Type)
            {
                case ConfigType.String:
                    // Uses the same current-culture comparison as String.Compare in Equals, so
                    // culture-equal strings hash alike; a null value hashes to 0.
                    return StringVal == null ? 0 : StringComparer.CurrentCulture.GetHashCode(StringVal);
                case ConfigType.Integer:
                    return IntegerVal;
                default:
                    return (int)this.Type;
            }
        }
    }
}
