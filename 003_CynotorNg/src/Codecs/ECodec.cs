namespace Cynotor.Ng.Codecs
{
    /// <summary>
    /// media codec.
    /// </summary>
    public enum ECodec
    {
        // 
        //  Defaults
        //
        G711A=1, 
        /// <summary>
        /// Only G711A has an explicit value, 1, and each later member is one more than the one
        /// before. Inserting a member renumbers everything after it, and 0 names no member.
        /// </summary>
        G711U, 
        G723, 
        G726, 
        G729a, 
        GsmFr, 
        iLBC, 
        G722,
        Silk_8khz,
        Silk_12khz,
        Silk_16khz,

        //
		// ANNEX-A Open Access (OA)
		//

		// 12.2 kb/s
		AMR_OA_12K2,

		// 10.2 kb/s
		AMR_OA_10K2,

		// 7.95 kb/s
		AMR_OA_7K95,

		// 7.4 kb/s
		AMR_OA_7K4,
		
		// 6.7 kb/s
		AMR_OA_6K7,

		// 5.9 kb/s
		AMR_OA_5K9,

		// 5.15 kb/s
		AMR_OA_5K15,

		// 4.75 kb/s
		AMR_OA_4K75,
		
		
		
		
		//
		// Other codecs
		//

		// GSM EFR
		GsmEfr,

		//
		// ANNEX-B Bandwidth Efficient (BE)
		//

		// 12.2 kb/s
		AMR_BE_12K2,

		// 10.2 kb/s
		AMR_BE_10K2,

		// 7.95 kb/s
		AMR_BE_7K95,

		// 7.4 kb/s
		AMR_BE_7K4,

		// 6.7 kb/s
		AMR_BE_6K7,

		// 5.9 kb/s
		AMR_BE_5K9,

		// 5.15 kb/s
		AMR_BE_5K15,

		// 4.75 kb/s
		AMR_BE_4K75,

        // T38 fake Codec
        T38,
        
        /// <summary>
        /// OPUS gets the next implicit value after T38, so its number depends on every member
        /// declared above it.
        /// </summary>
        OPUS,
        
        //
        // Alternative to the detailed Open Access/Bandwidth Efficient modes above
        //

        AMR_NB_OA, 
        AMR_NB_BE, 
        AMR_WB_OA, 
        AMR_WB_BE,
        
        //
        // Alternative to the detailed Silk rates above
        //
        SILK,
        G722_1
    }
}
