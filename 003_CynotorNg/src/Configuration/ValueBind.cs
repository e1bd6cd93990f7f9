/*
 * Holds either a string or a UInt32, tagged by ValueType. Each setter switches the tag and stores
 * its value; each getter throws InvalidCastException unless the tag matches, so a new instance,
 * which starts Undefined, rejects both reads. A value of the other kind stays in its field but
 * cannot be read once the tag has changed.
 */
using System;

namespace Cynotor.Ng.Configuration
{
    public class ValueBind
    {
        private String _sValue;
        private UInt32 _dwValue;

        public enum ValueTypeEnum
        {
            Undefined,
            Dword,
            String
        }

        public ValueBind()
        {
            ValueType = ValueTypeEnum.Undefined;
        }

        /// <summary>
        /// Example: a dword 80 gives "80[dword]", a string "abc" gives "abc[string]", and an
        /// Undefined instance gives "[undefined]".
        /// </summary>
        public override String ToString()
        {
            switch(ValueType)
            {
                case ValueTypeEnum.Dword :
                    return String.Format("{0}[dword]", DWordValue);
                case ValueTypeEnum.String :
                    return String.Format("{0}[string]", StringValue);
                default:
                    return String.Format("[undefined]");
            }
        }

        /// <summary>
        /// The public setter lets the tag change without a value being stored; the matching getter
        /// then returns whatever its field last held.
        /// </summary>
        public ValueTypeEnum ValueType
        {
            get;
            set;
        }

        public String StringValue
        {
            get
            {
                if (ValueType != ValueTypeEnum.String)
                {
                    throw new InvalidCastException("The value is not of the correct type");
                }

                return _sValue;
            }
            set
            {
                ValueType = ValueTypeEnum.String;
                _sValue = value;
            }
        }

        public UInt32 DWordValue
        {
            get
            {
                if (ValueType != ValueTypeEnum.Dword)
                {
                    throw new InvalidCastException("The value is not of the correct type");
                }

                return _dwValue;
            }
            set
            {
                ValueType = ValueTypeEnum.Dword;
                _dwValue = value;
            }
        }
    }
}
