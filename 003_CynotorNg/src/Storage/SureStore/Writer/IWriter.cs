/*
 * Completion callbacks for one write: success, or an error carrying a message and a description.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Storage.SureStore.Writer
{
    public interface IWriter<TMessage> where TMessage : CMessage, new()
    {
        void IWriter_Success(object systemReferenceWriter, object clientReference);
        void IWriter_Error(object systemReferenceWriter, object clientReference, TMessage Message, string description);
    }
}
