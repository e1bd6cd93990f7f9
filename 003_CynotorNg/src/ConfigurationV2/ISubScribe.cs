namespace Cynotor.Ng.ConfigurationV2
{
    /// <summary>
    /// Every change of configuration sets results in an event.
    /// </summary>
    /// <typeparam name="BindingClass">Binding for configurations</typeparam>
    public interface ISubScribe<BindingClass>
    {
        void ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, BindingClass newConfig);
        /// <summary>
        /// Changed passes both the previous and the replacement binding, so a handler can compare
        /// them without keeping its own copy.
        /// </summary>
        void ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, BindingClass oldConfig, BindingClass newConfig);
        void ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, BindingClass deletedConfig);
    }
}
