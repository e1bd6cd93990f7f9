using System;

namespace Cynotor.Ng.Configuration.Private
{
    /// <summary>
    /// Contains a configuration user for a registration (and the corresponding configuration mask). 
    /// </summary>
    internal class InterfaceData
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="Itf">The internal configuration use for a registration</param>
        /// <param name="ItfRegister">The configuration user for a registration</param>
        /// <param name="ClientRef">Untyped object reference, see IConfigRegister.Create or OnConfigurationChanged</param>
        public InterfaceData(IConfigBindSet Itf, IConfigRegister ItfRegister, Object ClientRef)
        {
            this.Itf = Itf;
            State = EItfState.stateItf_InitialRequestPending;
            this.ItfRegister = ItfRegister;
            this.ClientRef = ClientRef;
        }

        /// <summary>
        /// The internal interface for this configuration user.
        /// Mind you it's dangerous to hold references to the user because
        /// you may avoid the correct destruction of the user object this way.
        /// </summary>
        public IConfigBindSet Itf { get; set; }

        /// <summary>
        /// The state for the configuration user. This is either InitialRequestPending or
        /// ListeningForChanges.
        /// </summary>
        public EItfState State { get; set; }

        /// <summary>
        /// Untyped object reference, see IConfigRegister.Create or OnConfigurationChanged
        /// </summary>
        public Object ClientRef { get; set; }

        public IConfigRegister ItfRegister { get; set; }

        /// <summary>
        /// An override for the system isEqual, compares the internal interface only
        /// </summary>
        /// <param name="obj">Reference to the InterfaceData to compare</param>
        /// <returns>true if registration is equal</returns>
        public override Boolean Equals(Object obj)
        {
            InterfaceData id = obj as InterfaceData;
            // Only Itf is compared; ItfRegister and ClientRef are ignored. A non-InterfaceData
            // argument throws NullReferenceException.
            return (Itf == id.Itf);
        }

        /// <summary>
        /// An override for the system getHashCode
        /// </summary>
        /// <returns>The hash code for the registration</returns>
        public override int GetHashCode()
        {
            return Itf.GetHashCode();
        }

        /// <summary>
        /// The state for a interface registration.
        /// </summary>
        public enum EItfState
        {
            /// <summary>
            /// The configuration user is awaiting the initial configuration values for a key.
            /// </summary>
            stateItf_InitialRequestPending,

            /// <summary>
            /// The configuration user is listening for changes on the configuration key.
            /// </summary>
            stateItf_ListeningForChanges
        }

    }
}
