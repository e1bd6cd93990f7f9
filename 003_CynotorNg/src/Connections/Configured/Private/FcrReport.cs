/*
 * Builds Fcr status messages for TCP connection events and sends each one through cynotor.ng.fcr.
 * Every message carries the configuration registration key as its key field, plus the connection
 * name, address and port; the error reports add a description holding the caller's error text. The
 * success reports reuse the error codes with an OK type, pairing each success with the code of the
 * matching failure report.
 */
using System;

using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Configured.Private
{
    class FcrReport
    {
        //--------------------------------------------------------------------
        public static void ReportClientConnectError(string registrationKey, string connectionName, string address, int port, string error)
        {
            // The registration key is the only key field; the rest are plain fields. The
            // description wraps the caller's text, so error "timeout" yields "NG_Framework:Could
            // not create a tcp connection, error:timeout".
            Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed);
            statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, registrationKey);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, connectionName);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, address);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, port);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:Could not create a tcp connection, error:{0}", error));

            cynotor.ng.fcr.Send(statusMessage);
        }



        //--------------------------------------------------------------------
        public static void ReportClientDisconnectError(string registrationKey, string connectionName, string address, int port, string error)
        {
            // Same fields as the connect error, but under the connection-lost code and with its
            // own description.
            Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectionLost);
            statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, registrationKey);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, connectionName);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, address);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, port);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:The tcp connection was disconnected, error:{0}", error));

            cynotor.ng.fcr.Send(statusMessage);
        }

        //--------------------------------------------------------------------
        public static void ReportClientConnected(string registrationKey, string connectionName, string address, int port)
        {
            Cynotor.Ng.Fcr.StatusMessage statusMessage;

            // A successful connect is sent twice with the OK type: first under the connection-lost
            // code, then under the connect-failed code, matching the codes used by the two client
            // error reports.
            statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectionLost);
            statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, registrationKey);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, connectionName);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, address);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, port);

            cynotor.ng.fcr.Send(statusMessage);

            // Only Error changes on the same object; the key field and fields from the first send
            // are kept for the second.
            statusMessage.Error = Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed;
            cynotor.ng.fcr.Send(statusMessage);
        }

        //--------------------------------------------------------------------
        public static void ReportServerListening(string registrationKey, string connectionName, System.Net.IPEndPoint listenEndpoint)
        {
            Cynotor.Ng.Fcr.StatusMessage statusMessage;

            // OK under the listen-failed code, the code ReportServerFailedListening uses for its
            // error; no description is added here.
            statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
            statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, registrationKey);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, connectionName);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, listenEndpoint.Address.ToString());
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, listenEndpoint.Port);

            cynotor.ng.fcr.Send(statusMessage);
        }

        //--------------------------------------------------------------------
        public static void ReportServerFailedListening(string registrationKey, string connectionName, System.Net.IPEndPoint listenEndpoint, string error)
        {
            Cynotor.Ng.Fcr.StatusMessage statusMessage;

            // Error type and code mirror the OK report of ReportServerListening, with the error
            // text appended in the description field.
            statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
            statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, registrationKey);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, connectionName);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, listenEndpoint.Address.ToString());
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, listenEndpoint.Port);
            statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:The server failed listening on the specified adapter/port, error:{0}", error));

            cynotor.ng.fcr.Send(statusMessage);
        }


    }
}
