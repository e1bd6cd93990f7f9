/*
 * Turns a write call into an MQwriteRequest carrying the writer callback, message, client
 * reference and queue label, hands it to the SureStore instance, and returns the request itself as
 * the caller's opaque writer reference. Cancel casts that reference back to the non-generic
 * MQwriteRequest and cancels it, throwing ArgumentException for anything else.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Storage.SureStore.Private;

namespace Cynotor.Ng.Storage.SureStore.Writer.Private
{
  class WriterImplementation : Writer
  {
    public void Start<TMessage>(object systemReferenceSureStore, IWriter<TMessage> interfaceWriter, object clientReference, out object systemReferenceWriter, TMessage message, string mQLabel) where TMessage : Messaging.CMessage, new()
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        SureStoreInstance<TMessage> ssw = systemReferenceSureStore as SureStoreInstance<TMessage>;
        MQwriteRequest<TMessage> writeRequest = new MQwriteRequest<TMessage>(interfaceWriter, message, clientReference, mQLabel);
        ssw.Write(writeRequest);
        // The request doubles as the writer reference, so Cancel reaches it again without any
        // lookup table.
        systemReferenceWriter = writeRequest;
      }
    }

    public void Cancel(object systemReferenceWriter)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        MQwriteRequest wr = systemReferenceWriter as MQwriteRequest;
        if (wr != null) {
          wr.Cancel();
        }
        else {
          throw new ArgumentException("systemReferenceWriter is not a valid SureStoreWriter reference");
        }
      }
    }

    internal static WriterImplementation Instance = new WriterImplementation();

  }
}
