namespace ZENNETRA.Portal.PControl
{
    /// <summary>
    /// Answer of GetTerminalServerStatus: no answer or a bad one, nobody connected, or the
    /// remote desktop session that is connected.
    /// </summary>
    public interface IGetTerminalServerStatus
    {
        void Failed(object systemReference, object clientReference);
        void SuccessNoRemoteSession(object systemReference, object clientReference);
        void SuccessRemoteSession(object systemReference, object clientReference, string username, string clientname, string clientaddress, uint sessionID);
    }

    /// <summary>
    /// Answer of LogoffTerminalServerSession.
    /// </summary>
    public interface ILogoffTerminalServerSession
    {
        void Failed(object systemReference, object clientReference);
        void Success(object systemReference, object clientReference);
    }
}
