namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Values start at 1, so default(ProtocolType), which is 0, names no member.
    /// </summary>
    public enum ProtocolType
    {
        PlainTCP = 1,

        LengthHeader = 2,


        /// <summary>
        /// two byte length field in message header
        /// </summary>
        CynotorHeader = 3
    }
}
