/*
 * Holds the string that a string binding writes its received or default value into.
 */
using System;

namespace Cynotor.Ng.Configuration
{
    public class StringBind
    {
        private String _sValue;

        public String Value
        {
            get { return _sValue; }
            set { _sValue = value; }
        }
    }
}
