/*
 * UDP endpoint callbacks: up, down with a description, and received data, where DataSize gives the
 * count of valid bytes.
 */
using System.Net.Sockets;





namespace Cynotor.Ng.Connections.Udp
{
    public interface IUdp
    {
        void Up(object systemReference, object clientReference);
        void Down(object systemReference, object clientReference, string description);
        void Data(object systemReference, object clientReference, byte[] Data, int DataSize);
    }
}
