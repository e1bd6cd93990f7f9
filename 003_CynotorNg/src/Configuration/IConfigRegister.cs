/*
 * Tells a client, passed back as ClientRef, that initial data or later changes are done.
 */
using Cynotor.Ng.Configuration; // config interfaces

namespace Cynotor.Ng.Configuration
{
    public interface IConfigRegister
    {
        void InitialDone(object ClientRef);
        void ChangesDone(object ClientRef);
    }
}
