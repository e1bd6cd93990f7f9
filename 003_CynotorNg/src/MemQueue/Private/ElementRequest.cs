/*
 * Records one pending read registered through StartRead: the callback interface, the client's
 * reference and a cancelled flag. The delivery thread drops cancelled requests and clears Itf and
 * ClientReference after calling back.
 */
namespace Cynotor.Ng.MemQueue.Private
{
    /// <summary>
    /// Handling a request for an element
    /// </summary>
    internal class ElementRequest<T>
    {
        public ElementRequest( IMemQueueReader<T> itf, object ClientReference)
        {
            Itf = itf;
            this.ClientReference = ClientReference;
            Cancelled = false;
        }

        public IMemQueueReader<T> Itf { get; set; }
        
        public bool Cancelled { get; set; }

        public object ClientReference { get; set; }
    }
}
