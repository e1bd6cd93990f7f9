namespace Cynotor.Ng.ConfigurationV2
{
    /// <summary>
    /// The location for the configuration entry.
    /// </summary>
    public enum EConfigLocation
    {
        /// <summary>
        /// Values are implicit from 0 in declaration order, so ROOT is the default.
        /// </summary>
        ROOT,
        APPLICATIONS,

        MACHINE_SYSTEM,
        MACHINE_APPLICATION,

        FRAMEWORK,

        APPLICATIONS_SYSTEM,
        APPLICATIONS_APPLICATION,
    }
}
