/*
 * Holds what one dependency subscription needs: the callback interface, its own copy of the
 * watched dependency names, the client reference, and a state that starts at NotCreated, moves to
 * Created, then switches among Up, Down and EnforcedDown as dependencies change.
 */
namespace Cynotor.Ng.DependencyV2.Private
{
    using System;
    using Cynotor.Ng.DependencyV2;

    /// <summary>
    /// This class holds all data stored for one subscription.
    /// State is used internally to ensure function.
    /// </summary>
    internal class DependencySubscription
    {
        internal enum State
        {
            NotCreated,
            Created,
            Up,
            Down,
            EnforcedDown
        }

        public IDependency InterfaceDependency;
        public string[] Dependencies;
        public object ClientReference;
        public State MyState;

        public DependencySubscription(IDependency interfaceDependency, string[] dependencies, object clientReference)
        {
            ClientReference = clientReference;
            InterfaceDependency = interfaceDependency;
            Dependencies = new string[dependencies.Length];
            // Copying keeps later changes to the caller's array from altering which names are
            // watched.
            Array.Copy(dependencies, Dependencies, dependencies.Length);
            MyState = State.NotCreated;
        }
    }
}
