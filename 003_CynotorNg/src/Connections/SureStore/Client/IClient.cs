/*
 * Tells the owner when the named store client goes up or down.
 */
namespace Cynotor.Ng.Connections.SureStore.Client
{
    public interface IClient
    {
        void IClient_Up(object SystemReferenceClient, object clientReference, string Name);
        void IClient_Down(object SystemReferenceClient, object clientReference, string Name);
    }
}
