using System;
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Ng.Configuration
{
    /// <summary>
    /// Used by clients to tell the library where to put the configuration values.
    /// </summary>
    public class ConfigBinding
    {
        /// <summary>
        /// Implements all functionality, but cannot be used by external clients
        /// </summary>
        internal BindingFunctions _fFramework;

        public ConfigBinding()
        {
            _fFramework = new BindingFunctions();
        }

        /// <summary>
        /// Adds the specified value to be received and adds it to the Value-bind set.
        /// </summary>
        /// <remarks>Make sure that the variables used for binding have long enough life to be used</remarks>
        /// <param name="Mandatory">If true then the binding is not considered done without the value</param>
        /// <param name="Binding">Reference for where the value is to be stored</param>
        /// <param name="sValueName">Name of the value in the database</param>
        public void SetValueBinding(Boolean Mandatory, ValueBind Binding, String sValueName)
        {
            // Value names are lower-cased here, and lookups lower-case the incoming name as well,
            // so matching ignores case. A null name throws NullReferenceException.
            _fFramework.AddBinding(new BindingFunctions.BindingInfoValue(Mandatory, sValueName.ToLower(), Binding));
        }

        /// <summary>
        /// Adds the specified dword to be received and adds it to the Dword-bind set. 
        /// </summary>
        /// <remarks>Make sure that the variables used for binding have long enough life to be used</remarks>
        /// <param name="Mandatory">If true then the binding is not considered done without the value</param>
        /// <param name="Binding">Reference for where the value is to be stored</param>
        /// <param name="sValueName">Name of the value in the database</param>
        public void SetValueBinding(Boolean Mandatory, DwordBind Binding, String sValueName)
        {
            _fFramework.AddBinding(new BindingFunctions.BindingInfoDword(Mandatory, sValueName.ToLower(), Binding));
        }

        /// <summary>
        /// Adds the specified dword to be received and adds it to the Dword-bind set,
        /// in case the value isn't defined in the database the default value will be used.
        /// </summary>
        /// <param name="Binding">Reference for where the value is to be stored</param>
        /// <param name="sValueName">Name of the value in the database</param>
        /// <param name="dwDefaultValue">Default value to be used in case the value isn't defined in the database</param>
        public void SetValueBinding(DwordBind Binding, String sValueName, UInt32 dwDefaultValue)
        {
            // The default is written into Binding immediately, which marks it as set. A later
            // update from the service overwrites it.
            _fFramework.AddBinding(new BindingFunctions.BindingInfoDword(sValueName.ToLower(), Binding, dwDefaultValue));
        }

        /// <summary>
        /// Adds the specified string to be received and adds it to the String-bind set. 
        /// </summary>
        /// <remarks>Make sure that the variables used for binding have long enough life to be used</remarks>
        /// <param name="Mandatory">If true then the binding is not considered done without the value</param>
        /// <param name="Binding">Reference for where the value is to be stored</param>
        /// <param name="sValueName">Name of the value in the database</param>
        public void SetValueBinding(Boolean Mandatory, StringBind Binding, String sValueName)
        {
            _fFramework.AddBinding(new BindingFunctions.BindingInfoString(Mandatory, sValueName.ToLower(), Binding));
        }
        /// <summary>
        /// Adds the specified string to be received and adds it to the String-bind set,
        /// in case the value isn't defined in the database the default value will be used.
        /// </summary>
        /// <param name="Binding">Reference for where the value is to be stored</param>
        /// <param name="sValueName">Name of the value in the database</param>
        /// <param name="sDefaultValue">Default value to be used in case the value isn't defined in the database</param>
        public void SetValueBinding(StringBind Binding, String sValueName, String sDefaultValue)
        {
            // Same as the dword overload: sDefaultValue is stored and counts as set straight away,
            // so this binding is never mandatory.
            _fFramework.AddBinding(new BindingFunctions.BindingInfoString(sValueName.ToLower(), Binding, sDefaultValue));
        }

        /// <summary>
        /// Updates the property with a new string value
        /// </summary>
        /// <param name="sValueName">The key that was changed</param>
        /// <param name="sValue">The new string value</param>
        /// <param name="hideFromTrace">If an item is marked as sensitive the value will not be shown in debug traces</param>
        public void UpdateValue(String sValueName, String sValue, bool hideFromTrace)
        {
            // If no binding has this name, the update is silently ignored; the bool result is
            // dropped here.
            _fFramework.SetValue(sValueName, sValue, hideFromTrace);
        }

        /// <summary>
        /// Updates the property with a new dword value
        /// </summary>
        /// <param name="sValueName">The key that was changed</param>
        /// <param name="iValue">The new dword value</param>
        public void UpdateValue(String sValueName, UInt32 iValue)
        {
            _fFramework.SetValue(sValueName, iValue);
        }

        #region Icomparable

        public String GetKey
        {
            get { return _fFramework.GetKey; }
        }
        internal BindingFunctions FrameWorkItf
        {
            get { return _fFramework; }
        }
        /// <summary>
        /// Compares the bindings of two configuration binding sets.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            ConfigBinding cBinding = obj as ConfigBinding;
            if (cBinding == null)
            {
                // If parameter cannot be cast to ConfigBinding return false.
                return false;
            }
            else
            {
                // Two sets are equal when their bindings match in order, kind, set-state and
                // value. The key is not compared.
                return _fFramework.Equals(cBinding._fFramework);
            }
        }
        
        public override int GetHashCode()
        {
            // The hash is reference-based while Equals compares content. Equal sets can hash
            // differently, so do not use these as dictionary keys.
            return base.GetHashCode();
        }

        public override String ToString()
        {
            return _fFramework.ToString();
        }
        #endregion

        
    }
}
