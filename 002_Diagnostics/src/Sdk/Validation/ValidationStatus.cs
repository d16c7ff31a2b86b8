namespace Diagnostics.Sdk.Validation
{
    /// <summary>
    /// How bad a validation result is, from no problem up to the worst.
    /// </summary>
    public enum ValidationStatus
    {
        Okay,
        Information,
        Warning,
        Error
    }
}
