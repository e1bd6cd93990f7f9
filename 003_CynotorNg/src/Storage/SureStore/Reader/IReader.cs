/*
 * Callback through which a started reader hands over a message wrapped as Data.
 */
using Cynotor.Ng.Messaging;
using log4net;

namespace Cynotor.Ng.Storage.SureStore.Reader
{
    public interface IReader<TMessage> where TMessage : CMessage, new()
    {
        void IReader_Data(object systemReferenceReader, object clientReference, Data<TMessage> data);
    }
}
