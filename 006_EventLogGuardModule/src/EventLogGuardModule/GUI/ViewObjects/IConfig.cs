namespace EventLogGuardModule.GUI.ViewObjects
{
    /// <summary>
    /// Compares configuration content only, used to tell whether edited view objects differ from
    /// another instance.
    /// </summary>
    internal interface IConfig<T>
    {
        /// <summary>
        /// Checks if content equals content in Other
        /// </summary>
        /// <param name="Other">Object to compare to</param>
        /// <returns>true if equal, otherwise false</returns>
        bool ConfigEquals(T Other);
    }
}
