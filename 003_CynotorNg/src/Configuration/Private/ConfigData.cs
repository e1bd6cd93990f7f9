using System;

namespace Cynotor.Ng.Configuration.Private
{
    /// <summary>
    /// A tagged string-or-dword value. The sensitive flag only applies to strings.
    /// </summary>
    internal class ConfigData
    {
        /// <summary>
        /// Stores the string value
        /// </summary>
        private String _sValue;

        /// <summary>
        /// Stores the dword value
        /// </summary>
        private UInt32 _dwValue;

        public enum EValueType
        {
            /// <summary>
            /// No value was set
            /// </summary>
            NotSet,

            /// <summary>
            /// This is a string value
            /// </summary>
            String,

            /// <summary>
            /// This is a dword value
            /// </summary>
            Dword
        }

        /// <summary>
        /// Save the type of data
        /// </summary>
        private EValueType _eType;

        /// <summary>
        /// Constructor, used to create a "uninitialized" ConfigData element
        /// </summary>
        public ConfigData()
        {
            _eType = EValueType.NotSet;
            HideFromTrace = false;
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="orgConfig"></param>
        public ConfigData(ConfigData orgConfig)
        {
            _eType = orgConfig.GetValueType;
            HideFromTrace = orgConfig.HideFromTrace;
            // Only the active field is copied; the other one keeps its default.
            switch (_eType)
            {
                case EValueType.String:
                    _sValue = orgConfig.StringVal;
                    break;
                case EValueType.Dword:
                    _dwValue = orgConfig.DwordVal;
                    break;
            }
        }

        /// <summary>
        /// Constructor, used when dealing with string values
        /// </summary>
        /// <param name="sValue">the String value</param>
        /// <param name="hideFromTrace">If an item is marked as sensitive the value will not be shown in debug traces, defaults to false</param>
        public ConfigData(String sValue, bool hideFromTrace = false)
        {
            _eType = EValueType.String;
            _sValue = sValue;
            HideFromTrace = hideFromTrace;
        }

        /// <summary>
        /// Constructor, used when dealing with Dword values
        /// </summary>
        /// <param name="dwValue">the Dword Value</param>
        public ConfigData(UInt32 dwValue)
        {
            _eType = EValueType.Dword;
            _dwValue = dwValue;
            HideFromTrace = false;
        }

        /// <summary>
        /// Returns the type currently set
        /// </summary>
        public EValueType GetValueType
        {
            get { return _eType; }
        }

        /// <summary>
        /// Returns the string value
        /// </summary>
        public String StringVal
        {
            get
            {
                return _sValue;
            }
        }

        /// <summary>
        /// Returns the Dword value
        /// </summary>
        public UInt32 DwordVal
        {
            get
            {
                return _dwValue;
            }
        }

        public Boolean HideFromTrace 
        {
            get;
            private set; 
        }

        public override String ToString()
        {
            String id = base.ToString();
            switch (GetValueType)
            {
                case EValueType.Dword:
                    return String.Format("{0} value(dword):{{{1}}}", id, _dwValue);
                case EValueType.String:
                    if (HideFromTrace)
                    {
                        return String.Format("{0} value(string):******", id);
                    }
                    else
                    {
                        return String.Format("{0} value(string):{{{1}}}", id, _sValue);
                    }
            }
            return String.Format("{0} value(not set)", id);
        }

    }
}
