using System;
using Cynotor.Ng.LogTrace;


namespace Cynotor.Ng.Connections.Udp
{
    // '<summary>
    // 'This class is a server UDP listener implementation. 
    // 
    // ' The class contain 4 methods. A 'Start' method that shall be used 
    // ' to start the listener, a 'Cancel' method to stop the listener, 
    // ' a 'Send' method used to send UDP datagrams, and a 'DisableTraceOnData' 
    // ' method to control tracing of data.
    // '
    // ' Received datagrams are received through indications defined in the 
    // ' UdpInterface interface. This interface must be implemented by a client 
    // ' using this class.
    // '</summary>
    // 
    internal class UdpImplementation : Udp
    {
        // <summary>
        // The singleton instance
        // </summary>
        private UdpImplementation() { }
        /// <summary>
        /// One shared stateless instance; each listener's state lives in the UdpInstance that Start
        /// returns.
        /// </summary>
        internal static readonly UdpImplementation Instance = new UdpImplementation();

        // <summary>
        // 'Start an UDP listener. The listener will process datagrams sent to 
        // ' the reserved interface on the specified UDP port. 
        // ' All received datagrams will be delivered to the 'RxDataInd' method. 
        // </summary>
        // ' <params name="Interface">Interface pointer, shall point at an instance 
        // ' of the UdpInterface interface</params>
        // ' <params name="ClientReference">Call back reference to be handed over 
        // ' in indications related to this UDP socket</params>
        // ' <params name="systemReference">System reference (system must provide 
        // ' this in indications related to this UDP socket.
        // ' Client must supply this in all other calls)</params>
        // ' <params name="Host">Name of the interface to process datagrams</params>
        // ' <params name="Port">UDP port to process datagrams</params>
        // 
        void Udp.Start(IUdp interFace, object clientReference, out object systemReference, string host, int port)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
				// Each Start creates its own UdpInstance, which is handed back as the opaque
				// systemReference used by all later calls.
				UdpInstance Udp=new UdpInstance();
				Udp.Start(host,port,interFace,clientReference);
				// systemReference is assigned only after Start on the instance returns, so if that
				// call throws, the caller gets no reference.
				systemReference=Udp;
            }

        }

        // <summary>
        //This method will stop a UDP listener and close the listener 
        // ' socket.
        // </summary>
        // ' <params name="systemReference">System reference obtained in Start 
        // ' call</params>
        // 
        void Udp.Cancel(ref object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
				(systemReference as UdpInstance).Cancel();
				// The caller's reference is set to null so it cannot be used on the cancelled
				// listener again.
				systemReference=null;
            }

        }

        // <summary>
        // 'This method is used to send an UDP datagram from the defined interface. 
        // ' </summary>
        // ' <params name="systemReference">System reference for listener</params>
        // ' <params name="data">Buffer to send</params>
        // ' <params name="count">The actual number of bytes to send</params>
        // 
        void Udp.Send(object systemReference, byte[] data, int count)
        {
			(systemReference as UdpInstance).Send(data,count) ;
        }

        /// <summary>
        /// The value is stored as given in DisableTraceOnData, so the meaning of true is whatever
        /// UdpInstance takes it to be.
        /// </summary>
        void Udp.DisableTraceOnData(object systemReference, bool Enable)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                (systemReference as UdpInstance).DisableTraceOnData = Enable;
            }
        }

    }
}
