namespace ZENNETRA
{
    /// <summary>
    /// Told by ZENNETRASession when a job it started ends; ClientReference names the job ("RDP", "NetUse", ...).
    /// </summary>
    public interface IIFMSession
    {
        void IIFMSession_Done(object ClientReference);
        void IIFMSession_Error(object ClientReference, string error);
    }

    /// <summary>
    /// Told when the ping window closes.
    /// </summary>
    public interface IPingWindow
    {
        void Closed();
    }

    /// <summary>
    /// Receives the machine names another running copy hands over to ping (ZENNETRA.RPC).
    /// </summary>
    public interface IIFMRemotableObserver
    {
        void NotifyPing(string sMachine);
    }

    /// <summary>
    /// The answer of the "someone is connected" question: true to go on (and log that user off).
    /// </summary>
    public interface IRDPConnectionWindow
    {
        void IRDPConnectionWindow_Done(bool result);
    }

    /// <summary>
    /// The live update prompt's answers: update now, or ask again after the given milliseconds.
    /// </summary>
    public interface ILiveUpdate
    {
        void Update();
        void PostPone(int time);
    }
}
