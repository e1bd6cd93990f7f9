namespace EventLogGuardModule.GUI
{
    using System.Windows.Controls;

    /// <summary>
    /// Validates the value of a field
    /// </summary>
    /// <param name="value">Value to validate</param>
    /// <returns>Result of the validation</returns>
    public delegate ValidationResult ValidateField(object value);
}
