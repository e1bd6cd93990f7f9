/*
 * Registry of named dependencies and their watchers: a provider registers a dependency with
 * Created and signals it up or down, while a consumer subscribes to a set of names with an
 * IDependency callback and gets back a subscription reference that Unsubscribe later takes. Every
 * call that takes dependency names comes in a string and a System.Enum overload, and
 * QuerySystemReference looks an object up by such a name.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.DependencyV2
{
    public interface Dependency
    {
        void Created(string dependencyName, object systemRefOfDependency, string configurationName = "");
        void Created(System.Enum dependencyName, object systemRefOfDependency, string configurationName = "");

        void SignalUp(string dependencyName);
        void SignalUp(System.Enum dependencyName);

        void SignalDown(string dependencyName);
        void SignalDown(System.Enum dependencyName);

        void UserEnforcedDown(bool down);

        /// <summary>
        /// Through params a subscriber can list any number of dependency names in one call; the out
        /// reference identifies this subscription and is the only thing Unsubscribe needs.
        /// </summary>
        void Subscribe(IDependency interfaceDependency, object clientReference,
                       out object systemReferenceSubscription,
                       params string[] dependencies);
        void Subscribe(IDependency interfaceDependency, object clientReference,
                       out object systemReferenceSubscription,
                       params System.Enum[] dependencies);
        void Unsubscribe(object systemReferenceSubscription);

        object QuerySystemReference(string dependencyName);
        object QuerySystemReference(System.Enum dependencyName);
    }
    public interface IDependency
    {
        // Initially also a IDependencyDown or IDependencyUp, but the created can be used to distinguish
        // that the first up/down is a initial one.
        void IDependency_Created(object systemReferenceDependency, object clientReference,
                                 Dictionary<string,object> dependenciesAndSystemReferences);
        void IDependency_Up(object systemReferenceDependency, object clientReference);
        void IDependency_Down(object systemReferenceDependency, object clientReference);
    }
}
