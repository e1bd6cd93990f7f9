/*
 * Builds status messages about the TCP connection to the management service and to the master
 * management service, and hands each one to FcrControl.Instance.Send. Each message is keyed by a
 * connection name and, where an endpoint is known, by its IP address and port, with a description
 * prefixed "NG_Framework:". Success and failure reports use the same error code and the same key
 * fields and differ only in error type, eOk versus eError. The master resolve report has no
 * endpoint, so it carries only the connection name and uses the eRepeating type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.Configuration.Private
{
    internal class ConfigurationFcrReport
    {
        /// <summary>
        /// The SocketError name, for example "ConnectionRefused", is appended to the description so
        /// the cause of the failure shows in the report.
        /// </summary>
        public static void ReportManagementConnectError(SocketError error, IPEndPoint endpoint)
        {
            StatusMessage sMessage = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorTcpIpConnectFailed);
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldConnectionName, "ManagementService");
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, endpoint.Address.ToString());
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, endpoint.Port);
            sMessage.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:Could not create a tcp connection to the management service, socketError:{0}", error.ToString()));
            FcrControl.Instance.Send(sMessage);
        }
        /// <summary>
        /// Keeps eErrorTcpIpConnectFailed but with eOk, and uses the same three key fields as
        /// ReportManagementConnectError for the same endpoint.
        /// </summary>
        public static void ReportManagementConnectOk(IPEndPoint endpoint)
        {
            StatusMessage sMessage = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorTcpIpConnectFailed);
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldConnectionName, "ManagementService");
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, endpoint.Address.ToString());
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, endpoint.Port);
            sMessage.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:Successfully created a tcp connection to the management service"));
            FcrControl.Instance.Send(sMessage);
        }

        /// <summary>
        /// Same message as ReportManagementConnectError, but keyed as "MasterManagementService"
        /// with its own description text.
        /// </summary>
        public static void ReportMasterManagementConnectError(SocketError error, IPEndPoint endpoint)
        {
            StatusMessage sMessage = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorTcpIpConnectFailed);
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldConnectionName, "MasterManagementService");
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, endpoint.Address.ToString());
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, endpoint.Port);
            sMessage.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:Could not create a tcp connection to the master management service, socketError:{0}", error.ToString()));
            FcrControl.Instance.Send(sMessage);
        }

        /// <summary>
        /// The caller's error text is placed unchanged after the "NG_Framework:" prefix; no IP or
        /// port key fields are added.
        /// </summary>
        public static void ReportMasterManagementResolveError(String sError)
        {
            StatusMessage sMessage = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorTcpIpConnectFailed);
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldConnectionName, "MasterManagementService");
            sMessage.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:{0}", sError));
            FcrControl.Instance.Send(sMessage);
        }
        /// <summary>
        /// Counterpart of ReportMasterManagementConnectError, using eOk and a fixed description.
        /// </summary>
        public static void ReportMasterManagementConnectOk(IPEndPoint endpoint)
        {
            StatusMessage sMessage = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorTcpIpConnectFailed);
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldConnectionName, "MasterManagementService");
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, endpoint.Address.ToString());
            sMessage.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, endpoint.Port);
            sMessage.AddField(StatusInterfaceData.EField.eFieldDescription, "NG_Framework:Successfully created a tcp connection to the master management service");
            FcrControl.Instance.Send(sMessage);
        }
    }
}
