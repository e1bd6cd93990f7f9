namespace Cynotor.Ng.Dependency
{
    /// <summary>
    /// This class contains information for a single registered dependency.
    /// </summary>
    internal class DependencyReference
    {
        /// <summary>
        /// Property for registered name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Property holding any dependency client reference
        /// </summary>
        public object ClientReference { get; private set; }

        /// <summary>
        /// Property holding state
        /// </summary>
        public EDependencyState State { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ClientReference">Reference given by client to pass on status and notification</param>
        /// <param name="Name">Name of the dependent resource, must be unique in the computer</param>
        internal DependencyReference(object ClientReference, string Name)
        {
            this.ClientReference = ClientReference;
            this.Name = Name;
            // Every dependency starts Down until Up is called for it.
            this.State = EDependencyState.Down;
        }
    }

    /// <summary>
    /// This class holds all data for a fast subscription.
    /// </summary>
    internal class SubscriptionReference
    {
        public IDependency IDependency { get; private set; }
        public object ClientReference { get; private set; }

        public SubscriptionReference(IDependency IDependency, object ClientReference)
        {
            this.IDependency = IDependency;
            this.ClientReference = ClientReference;
        }
    }
}
