using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace Cynotor.Ng.Connections.MsMQ
{
    /// <summary>
    /// Queue message counts read through the native MSMQ management API. All public getters return
    /// UInt32.MaxValue when the count cannot be read, so callers must tell that apart from a real
    /// count.
    /// </summary>
    public static class MessageQueueExtensions
    {
        /// <summary>
        /// VARIANT empty value data type constant.
        /// </summary>
        private const byte VT_NULL = 1;

        /// <summary>
        /// VARIANT 32-bit unsigned type.
        /// </summary>
        private const byte VT_UI4 = 19;

        /// <summary>
        /// Queue property id for message count.
        /// </summary>
        private const int PROPID_MGMT_QUEUE_MESSAGE_COUNT = 7;

        /// <summary>
        /// The MQMgmtGetInfo function retrieves statistics and health information for a Message Queuing object.
        /// </summary>
        /// <param name="computerName">Name of the computer. Null gets the information for the local computer.</param>
        /// <param name="objectName">Name of the object being formed.</param>
        /// <param name="mgmtProps">A pointer to an MQMGMTPROPS structure.</param>
        /// <returns>
        /// The function can return one of the values listed in Return Values.
        /// </returns>
        [DllImport("mqrt.dll", EntryPoint = "MQMgmtGetInfo")]
        private static extern int MQMgmtGetInfo(
           [MarshalAs(UnmanagedType.BStr)] String computerName,
           [MarshalAs(UnmanagedType.BStr)] String objectName,
           ref MQMGMTPROPS mgmtProps);

        /// <summary>
        /// The MQPROPVariant contains a value and its intended data type. Since this structure is similar to the standard VARIANT used by COM, 
        /// MQPROPVariant is also called a variant structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct MQPROPVariant
        {
            //https://msdn.microsoft.com/en-us/library/ms701590(v=vs.85)
            // VARIANT and PROPVARIANT must exactly map to the structures acceptable as input and output of COM methods. 
            // It is important to realize that these structures cannot be arbitrarily redefined. 
            // They must match exactly the definitions found in the Windows Header Files. 
            // Failure to match any part of these structures can result in a crash of both the application and the operating system.
            /// <summary>
            /// VARIANT data type indicator.
            /// </summary>
            public byte vt;
            /// <summary>
            /// Padding to align data on 32-bit boundary.
            /// </summary>
            public byte spacer;
            /// <summary>
            /// Padding to align data on 32-bit boundary.
            /// </summary>
            public short spacer2;
            /// <summary>
            /// Padding to align data on 32-bit boundary.
            /// </summary>
            public int spacer3;
            /// <summary>
            /// 32-bit unsigned variant value.
            /// </summary>
            public uint ulVal;
            /// <summary>
            /// Padding to align data on a 64-bit boundary by providing 64 bits of data (not visible in MSMQ)
            /// </summary>
            public Int64 spacer4;
            /// <summary>
            /// Padding to set aside 64 bits of space which is only visible in the wtypes.h header for new (8 byte large) VARIANT types.
            /// </summary>
            public Int64 spacer5;
        }

        /// <summary>
        /// Statistics and health information for a MSMQ object.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MQMGMTPROPS
        {
            /// <summary>
            /// Number of properties in the aPropID, aPropVar, and, if present, apStatus arrays.
            /// </summary>
            public UInt32 cProp;
            /// <summary>
            /// Pointer to an array of property IDs that identify the Message Queuing object information. 
            /// For more information on these identifiers, see Monitoring Properties of the MQMGMTPROPS Structure.
            /// </summary>
            public IntPtr aPropID;
            /// <summary>
            /// Pointer to an array of MQPROPVariant values in which statistics and health information for the Message Queuing object is returned. 
            /// For more information on these values, see Monitoring Properties of the MQMGMTPROPS Structure.
            /// </summary>
            public IntPtr aPropVar;
            /// <summary>
            /// Pointer to an array of HRESULT values in which validation errors are returned. This parameter can be set to NULL.
            /// </summary>
            public IntPtr status;
        }

        /// <summary>
        /// Get the number of messages in a Message Queuing queue.
        /// </summary>
        /// <param name="sQueueName">The queue to get the message count for</param>
        /// <returns>Message count. If count could not be retrieved UInt32.MaxValue; MSMQ error.</returns>
        public static UInt32 GetLocalCount(string sQueueName)
        {
            // The queue name is lower-cased so the path matches the form used when sending. The
            // leading dot addresses the local machine.
            return Count($"OS:.\\Private$\\{sQueueName.ToLower()}");
        }
        
        /// <summary>
        /// When no address is given, the machine name also serves as the computer passed to
        /// MQMgmtGetInfo. Otherwise the address is used for that.
        /// </summary>
        public static UInt32 GetRemoteCount(string sMachineName, string sQueueName, string sAddress = null)
        {
            // The queue path always uses the machine name, while the management call may go to a
            // different address.
            return Count($"OS:{sMachineName}\\Private$\\{sQueueName.ToLower()}", string.IsNullOrEmpty(sAddress) ? sMachineName : sAddress);
        }

        /// <summary>
        /// Mirrors MQDestination.GetPath, so the count is taken on the same format name the
        /// destination writes to.
        /// </summary>
        public static UInt32 GetOutboundCount(string sAddress, string sQueueName)
        {
            try
            {
                // IPAddress.Parse throws on host names, and that exception is what selects the OS:
                // form below.
                var ipAddress = IPAddress.Parse(sAddress);
                return Count($"TCP:{ipAddress.ToString()}\\Private$\\{sQueueName.ToLower()}");
            }
            catch (Exception)
            {
                // A value that is not an IP address is treated as a machine name and addressed
                // through the OS: protocol.
                return Count($"OS:{sAddress}\\Private$\\{sQueueName.ToLower()}");
            }
        }

        /// <summary>
        /// Get the number of messages in a Message Queuing queue.
        /// </summary>
        /// <param name="queuePath">The queue path</param>
        /// <param name="machineName">The machine that runs the queuing service (optional, default value is the local machine)</param>
        /// <returns>Message count. UInt32.MaxValue On error.</returns>
        private static UInt32 Count(string queuePath, String machineName = null)
        {
            // local
            // FormatName:DIRECT=OS:.\Private$\QueueName
            // remote
            // FormatName:DIRECT=OS:RemoteMachineName\Private$\QueueName
            // TCP
            // FormatName:DIRECT=TCP:IpAddress\Private$\QueueName
            var mgmtProps = new MQMGMTPROPS
            {
                // Number of properties to retrieve.
                cProp = 1u
            };
            // All three native buffers are freed in finally, whichever of the returns below is
            // taken.
            try
            {
                // One Int32 property id, matching cProp = 1.
                mgmtProps.aPropID = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
                Marshal.WriteInt32(mgmtProps.aPropID, PROPID_MGMT_QUEUE_MESSAGE_COUNT);

                mgmtProps.aPropVar = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MQPROPVariant)));
                // The variant is sent in as VT_NULL so MSMQ allocates and types the result itself.
                // The false flag means there is no earlier structure to release.
                Marshal.StructureToPtr(new MQPROPVariant { vt = VT_NULL }, mgmtProps.aPropVar, false);

                // Per-property status is zeroed first, so any nonzero value read back comes from
                // the call.
                mgmtProps.status = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
                Marshal.WriteInt32(mgmtProps.status, 0);
                // Each queue path is prefixed with "queue=Direct=". For example,
                // "OS:.\Private$\orders" becomes "queue=Direct=OS:.\Private$\orders".
                int je;
                try
                {
                    je = MQMgmtGetInfo(machineName, "queue=Direct=" + queuePath, ref mgmtProps);
                }
                catch (DllNotFoundException)
                {
                    // No native MSMQ (Mono): count the messages through the queue itself.
                    return (UInt32)new System.Messaging.MessageQueue("FormatName:DIRECT=" + queuePath).GetAllMessages().Length;
                }
                // Either a failing call result or a failing property status is reported as
                // UInt32.MaxValue.
                if (je != 0 || Marshal.ReadInt32(mgmtProps.status) != 0)
                {
                    return UInt32.MaxValue;
                }

                var var = (MQPROPVariant)Marshal.PtrToStructure(mgmtProps.aPropVar, typeof(MQPROPVariant));
                // A result that is not VT_UI4 is reported as 0 messages, not as an error.
                if (var.vt != VT_UI4)
                {
                    return 0u;
                }

                return var.ulVal;
            }
            finally
            {
                // FreeHGlobal is also reached for pointers that were never allocated if an
                // allocation throws. Those fields are still IntPtr.Zero at that point.
                Marshal.FreeHGlobal(mgmtProps.aPropID);
                Marshal.FreeHGlobal(mgmtProps.aPropVar);
                Marshal.FreeHGlobal(mgmtProps.status);
            }
        }
    }
}
