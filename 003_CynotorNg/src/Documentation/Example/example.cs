/*
 * Template of the framework's call pattern: Start returns a system reference through out, which
 * Cancel takes, and the outcome arrives as Success or Failed with a description.
 */
using Cynotor.Ng.ThreadPool;


using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Settings;

namespace Cynotor.Ng.Documentation.Example
{
    public interface Example
    {
        void Start(IExample interFace, object clientReference, out object systemReference, string optionalData1, 
                   int optionalData2);
        void Cancel(object systemReference);
    }
    public interface IExample
    {
        void Success (object systemReferenceClient, object clientReferenceClient);
        void Failed  (object systemReferenceClient, object clientReferenceSender, string description);
    }
}
