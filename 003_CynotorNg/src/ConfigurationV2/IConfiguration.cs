namespace Cynotor.Ng.ConfigurationV2
{
    /// <summary>
    /// Some methods gives back some info on the outcome.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Both callbacks pass back the system reference returned by Start and the caller's own
        /// client reference.
        /// </summary>
        void IConfiguration_Success(object systemReferenceConfiguration, object clientReference);
        void IConfiguration_Failed(object systemReferenceConfiguration, object clientReference, string errorDescription);
    }
}
