using System.Collections.Generic;
using System.Management.Automation.Runspaces;
using System.Net.NetworkInformation;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Callbacks of the ZENNETRA workers in this namespace. Each worker calls back on its own
    /// thread, under cynotor.ng.synchronization, once with _Done or _Error.
    /// </summary>
    internal interface IPing
    {
        /// <summary>
        /// Besides Done or Error, a ping can report Status.
        /// </summary>
        void IPing_Done(bool Success, PingCompletedEventArgs e);
        void IPing_Error();
        void IPing_Status(PingCompletedEventArgs e);
    }

    internal interface IPingV2
    {
        /// <summary>
        /// Success and Error both carry the two references given by the caller.
        /// </summary>
        void IPing_Success(object systemReference, object clientReference, PingCompletedEventArgs e);
        void IPing_Error(object systemReference, object clientReference);
    }

    internal interface IMapDrive
    {
        void IMapDrive_Done(bool success);
        void IMapDrive_Error(string error);
    }

    internal interface IUMapDrive
    {
        /// <summary>
        /// IUMapDrive, IRemoteDesktop and IOpenDrive have no _Error, so every outcome arrives
        /// through _Done.
        /// </summary>
        void IUMapDrive_Done(bool Success);
    }

    internal interface IGetFileInfo
    {
        void IGetFileInfo_Done(Cynotor.Ng.Zennetra.Session.FileInfoEx result);
        void IGetFileInfo_Error(string error);
    }

    internal interface ICreateDirectory
    {
        void ICreateDirectory_Done();
        void ICreateDirectory_Error(string error);
    }

    internal interface IPuttySSH
    {
        void IPuttySSH_Done();
        void IPuttySSH_Error();
    }

    internal interface IPuttyTelnet
    {
        void IPuttyTelnet_Done();
        void IPuttyTelnet_Error();
    }

    internal interface ITightVNC
    {
        void ITightVNC_Done();
        void ITightVNC_Error();
    }

    internal interface IWinSCP
    {
        void IWinSCP_Done();
        void IWinSCP_Error();
    }

    internal interface ISinglePowerShell
    {
        void ISinglePowerShell_Done();
        void ISinglePowerShell_Error();
    }

    internal interface IGSI
    {
        void IGSI_Done();
        void IGSI_Error();
    }

    internal interface IRemoteDesktop
    {
        void IRemoteDesktop_Done(string status);
    }

    internal interface IInitPowerShell
    {
        /// <summary>
        /// The receiver takes over the open runspace and has to close it. InitPowerShell never
        /// closes a runspace it has handed over.
        /// </summary>
        void IInitPowerShell_Done(Runspace remoteRunspace);
        void IInitPowerShell_Error(string error);
    }

    internal interface IGetRDPUserIP
    {
        /// <summary>
        /// Both results hand the runspace back, and GetRDPUserIP does not close it.
        /// </summary>
        void IGetRDPUserIP_Done(Runspace remoteRunspace, string IP);
        void IGetRDPUserIP_Error(Runspace remoteRunspace, string error);
    }

    internal interface IGetRDPUserName
    {
        /// <summary>
        /// GetRDPUserName only calls this with a non-empty name. A missing name arrives as _Error.
        /// </summary>
        void IGetRDPUserName_Done(string clientname);
        void IGetRDPUserName_Error(string error);
    }

    internal interface IKickRDPUser
    {
        void IKickRDPUser_Done(Runspace remoteRunspace);
        void IKickRDPUser_Error(Runspace remoteRunspace, string error);
    }

    internal interface IFileCopyEx
    {
        void IFileCopyEx_Done();
        void IFileCopyEx_Error(string error);
    }

    internal interface IGetFileList
    {
        /// <summary>
        /// GetFileList gives full paths in the "\\host\share\dir\name" form, sorted
        /// case-insensitively. The list may be empty.
        /// </summary>
        void IGetFileList_Done(List<string> Files);
        void IGetFileList_Error(string error);
    }

    internal interface IOpenDrive
    {
        void IOpenDrive_Done();
    }
}
