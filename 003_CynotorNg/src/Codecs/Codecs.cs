/*
 * Maps each ECodec value to two fixed numbers: the RTP payload type to put on the wire, and the
 * byte size of one 20 ms frame. The two lookups are separate static switches with no shared state,
 * and both return 0 for any codec they do not list.
 */
namespace Cynotor.Ng.Codecs
{
    public class Codecs
    {
        /// <summary>
        /// Classic codecs get payload types below 96, and the others get numbers of 96 and above.
        /// iLBC and Silk_16khz both return 98, so the result alone cannot tell those two codecs
        /// apart.
        /// </summary>
        public static byte GetRtpPayloadType(ECodec eCodec)
        {
            switch (eCodec)
            {
                case ECodec.G711A:
                    return 8;
                case ECodec.G711U:
                    return 0;
                case ECodec.G723:
                    return 4;
                case ECodec.G729a:
                    return 18;
                case ECodec.GsmFr:
                    return 3;
                case ECodec.iLBC:
                    return 98;
                case ECodec.G722:
                    return 9;
                case ECodec.G726:
                    return 2;
                case ECodec.Silk_8khz:
                    return 96;
                case ECodec.Silk_12khz:
                    return 97;
                case ECodec.Silk_16khz:
                    return 98;

                // Every AMR octet-aligned rate returns 114, so the payload type does not carry the
                // rate, and a caller cannot recover the rate from it.
                case ECodec.AMR_OA_12K2:
                    return 114;
                case ECodec.AMR_OA_10K2:
                    return 114;
                case ECodec.AMR_OA_7K95:
                    return 114;
                case ECodec.AMR_OA_7K4:
                    return 114;
                case ECodec.AMR_OA_6K7:
                    return 114;
                case ECodec.AMR_OA_5K9:
                    return 114;
                case ECodec.AMR_OA_5K15:
                    return 114;
                case ECodec.AMR_OA_4K75:
                    return 114;

                case ECodec.GsmEfr:
                    return 115;

                #region eAMR_BE (Bandwidth Efficent)
                // The bandwidth-efficient AMR rates also return 114, the same as the octet-aligned
                // ones, so the payload type does not show which packing is used.
                case ECodec.AMR_BE_12K2:
                    return 114;
                case ECodec.AMR_BE_10K2:
                    return 114;
                case ECodec.AMR_BE_7K95:
                    return 114;
                case ECodec.AMR_BE_7K4:
                    return 114;
                case ECodec.AMR_BE_6K7:
                    return 114;
                case ECodec.AMR_BE_5K9:
                    return 114;
                case ECodec.AMR_BE_5K15:
                    return 114;
                case ECodec.AMR_BE_4K75:
                    return 114;
                #endregion

                // A result of 0 is also G711U's value, so 0 does not prove the codec was G711U.
                default:
                    return 0;   // Static payload types are 0 -> 95.
            }
        }

        /// <summary>
        /// Returns the size of the payload for a 20 ms frame.
        /// </summary>
        /// <param name="eCodec"></param>
        /// <returns></returns>
        public static uint GetCodecPayloadSize20msFrame(ECodec eCodec)
        {
            // Sizes are in bytes. A result of 0 means the size is not fixed or the codec is not
            // listed, so callers must not use 0 as a real frame length.
            switch (eCodec)
            {
                // G711, fixed size
                case ECodec.G711A:
                    // 8000 samples/s × 0.02 s × 1 byte per sample gives 160 bytes.
                    return 160;

                // G711, fixed size
                case ECodec.G711U:
                    return 160;

                case ECodec.G723:
                    return 16;

                case ECodec.G729a:
                    return 20;

                case ECodec.GsmFr:
                    return 33;

                case ECodec.iLBC:
                    return 38;

                case ECodec.G722:
                    // 64 kbit/s times 20 ms gives 160 bytes.
                    return 160;

                // 80 bytes in 20 ms is 32 kbit/s: 32000 × 0.02 / 8 = 80.
                case ECodec.G726:
                    return 80;

                // Variable size, same concept as GsmEfr
                case ECodec.Silk_8khz:
                    // Silk frames have no fixed size, so 0 is returned here as for unknown codecs.
                    return 0;
                case ECodec.Silk_12khz:
                    return 0;
                case ECodec.Silk_16khz:
                    return 0;

                // Variable size, fixed for each peer, either AMR_OA or AMR_BE as below.
                case ECodec.AMR_OA_12K2:
                    // Each octet-aligned size is exactly one byte more than the matching
                    // bandwidth-efficient size below, for example 12K2 gives 33 here against 32,
                    // and 4K75 gives 14 against 13.
                    return 33;
                case ECodec.AMR_OA_10K2:
                    return 28;
                case ECodec.AMR_OA_7K95:
                    return 22;
                case ECodec.AMR_OA_7K4:
                    return 21;
                case ECodec.AMR_OA_6K7:
                    return 19;
                case ECodec.AMR_OA_5K9:
                    return 17;
                case ECodec.AMR_OA_5K15:
                    return 15;
                case ECodec.AMR_OA_4K75:
                    return 14;

                // This is the same size as AMR_BE_12K2.
                case ECodec.GsmEfr:
                    return 32;

                #region eAMR_BE (Bandwidth Efficent)
                case ECodec.AMR_BE_12K2:
                    return 32;
                case ECodec.AMR_BE_10K2:
                    return 27;
                case ECodec.AMR_BE_7K95:
                    return 21;
                case ECodec.AMR_BE_7K4:
                    return 20;
                case ECodec.AMR_BE_6K7:
                    return 18;
                case ECodec.AMR_BE_5K9:
                    return 16;
                case ECodec.AMR_BE_5K15:
                    return 14;
                case ECodec.AMR_BE_4K75:
                    return 13;
                #endregion

                default:
                    return 0;   // Unknown.
            }
        }
    }
}
