namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Values are implicit from 0, so Cynotor is the default. Raw adds no header, which leaves
    /// message boundaries unmarked on the wire.
    /// </summary>
    public enum DataProtocol
    {
        /// <summary>
        /// Cynotor Header (8 bytes)
        /// 
        /// 0..3 : Cynotor20091231 (unsigned integer)
        /// 4..7 : Number of Data bytes (unsigned integer)
        /// </summary>
        Cynotor,

        /// <summary>
        /// TPKT Header (4 bytes)
        /// 
        /// 0 : Always 03 (byte)
        /// 1..3 : Number of Data bytes (unsigned integer)
        /// </summary>
        Tpkt,

        /// <summary>
        /// No protocol header at all.
        /// </summary>
        Raw,

        /// <summary>
        /// Length field is 2 bytes (TLV)
        /// </summary>
        TwoByteLength,

        /// <summary>
        /// Length field is 3 bytes (TLV)
        /// </summary>
        ThreeByteLength
    }
}
