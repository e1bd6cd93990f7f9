/*
 * Result of one store write: Ok with an optional endpoint message, a rejection during server
 * pre-processing, or another error, each with its description and the client reference.
 */
namespace Cynotor.Ng.Connections.SureStore.Client.Writer
{
    public interface IWriter
    {
        void IWriter_Ok(object systemReferenceWriter, object clientReference, byte[] OptionalEndpointMessageFromClient);
        void IWriter_ServerPreProcessingError(object systemReferenceWriter, object clientReference, string errorDescription);
        void IWriter_Error(object systemReferenceWriter, object clientReference, string errorDescription);
    }
}
