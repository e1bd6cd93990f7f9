namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Collections.Generic;
    using ZENNETRA.Data;

    /// <summary>
    /// A Session reports through Finished(id) to the SessionList that started it.
    /// </summary>
    public interface ISession
    {
        void Finished(int id);
    }

    /// <summary>
    /// Told once a SessionList has no queued and no running sessions left.
    /// </summary>
    public interface ISessionList
    {
        void Finished(Object ClientReference);
    }

    // Client callbacks of the sessions. ClientReference is the value given to the session's
    // constructor; these carry the same names as some worker callbacks of Cynotor.Ng.Connections.

    public interface IPing
    {
        void Status(Object ClientReference, String status);
        void Success(Object ClientReference, String result);
        void Error(Object ClientReference);
    }

    public interface IRemoteDesktop
    {
        void Error(Object ClientReference);
    }

    public interface INetUse
    {
        void Success(Object ClientReference);
        void Error(Object ClientReference, String error);
    }

    public interface ITelnet
    {
        void Error(Object ClientReference, String error);
    }

    public interface ISinglePowerShell
    {
        void Error(Object ClientReference, String error);
    }

    public interface ISSH
    {
        void Error(Object ClientReference, String error);
    }

    public interface IVNC
    {
        void Error(Object ClientReference, String error);
    }

    public interface IWinSCP
    {
        void Error(Object ClientReference, String error);
    }

    public interface IUnmapDrive
    {
        void Success(Object ClientReference);
    }

    public interface IEventLogGuard
    {
        void Success(Object ClientReference);
    }

    internal interface IGetFileInfo
    {
        void Status(Object ClientReference, Status status);
        void Error(Object ClientReference, String error);
        void Success(Object ClientReference, FileInfoEx result);
    }

    /// <summary>
    /// SystemReference is the FileCopy session itself (its FilesToCopy and Progress are read).
    /// </summary>
    internal interface IFileCopy
    {
        void Status(Object SystemReference, Object ClientReference, String status, FileSessionStatus state);
        void Error(Object SystemReference, Object ClientReference, String error);
        void Progress(Object SystemReference, Object ClientReference);
    }

    internal interface IFetchFiles
    {
        void Status(Object SystemReference, Object ClientReference, String status, FileSessionStatus state);
        void Error(Object SystemReference, Object ClientReference, String error);
        void Progress(Object SystemReference, Object ClientReference);
        void GetFileListStatus(Object SystemReference, Object ClientReference, List<FetchFiles.FileToCopy> Files);
    }

    public interface IExecutePowerShellCommand
    {
        void Error(Object ClientReference, String error);
        void Success(Object ClientReference, String result);
    }
}
