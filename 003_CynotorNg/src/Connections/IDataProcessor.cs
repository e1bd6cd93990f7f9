/*
 * Internal sink for received traffic: typed message payload slices, or an error description.
 */
namespace Cynotor.Ng.Connections
{
    internal interface IDataProcessor
    {
        void Error(string description);
        void Data(DataProtocolHeader.EMessageType messageType, byte[] Data, int Offset, int Count);
    }
}
