using System;

namespace Cynotor.Ng.Configuration.Private
{
    /// <summary>
    /// Identifies a setting by path and value name. Both are lower-cased, and trailing backslashes
    /// are trimmed from the path, so "A\B\" equals "a\b".
    /// </summary>
    internal class ConfigKey : IComparable
    {
        /// <summary>
        /// Stores the configuration path (in crude lower cases)
        /// </summary>
        private String _sKey;

        /// <summary>
        /// Stores the name of the variable (in crude lower cases)
        /// </summary>
        private String _sValueName;

        /// <summary>
        /// Constructor, will be removing "\" from the end if sKey and converting key and valueName to lower cases.
        /// </summary>
        /// <param name="sKey">The Key</param>
        /// <param name="sValueName">The Key Name</param>
        public ConfigKey(String sKey, String sValueName)
        {
            _sKey = sKey.ToLower().TrimEnd(new char[] { '\\' });
            _sValueName = sValueName.ToLower();
        }

        //Properties
        public String Key { get { return _sKey; } }
        public String ValueName { get { return _sValueName; } }

        //Operators, so Key's can easily be compared.
        public static Boolean operator ==(ConfigKey cKey1, ConfigKey cKey2)
        {
            // A null operand throws, so Equals(null) or a non-ConfigKey argument throws rather
            // than returning false.
            if ((cKey1.Key == cKey2.Key) &&
                (cKey1.ValueName == cKey2.ValueName))
            {
                return true;
            }
            return false;
        }

        public static Boolean operator !=(ConfigKey cKey1, ConfigKey cKey2)
        {
            if ((cKey1.Key != cKey2.Key) ||
                (cKey1.ValueName != cKey2.ValueName))
            {
                return true;
            }
            return false;
        }

        public override Boolean Equals(Object obj)
        {
            return this == (obj as ConfigKey);
        }

        public override int GetHashCode()
        {
            return _sKey.GetHashCode() + _sValueName.GetHashCode(); 
        }

        public int CompareTo(Object oKey)
        {
            //IComparable implementation
            ConfigKey cKey = oKey as ConfigKey;
            // Backslashes become spaces so that the separator sorts below letters and digits,
            // which puts a parent path right before its children.
            String sLongest = _sKey.Replace('\\', ' ');
            String sShortest = cKey.Key.Replace('\\', ' ');
            int CompareResult = sLongest.CompareTo(sShortest);
            if (CompareResult == 0)
            {
                // The operands are swapped, so value names sort in descending order within a path.
                return cKey.ValueName.CompareTo(_sValueName);
            }
            else
            {
                return CompareResult;
            }
        }

        public override String ToString()
        {
            String id = base.ToString();
            return String.Format("{0} Key{{{1}}} ValueName{{{2}}}", id, _sKey, _sValueName);
        }
    }
}
