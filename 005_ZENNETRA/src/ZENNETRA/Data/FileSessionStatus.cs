namespace ZENNETRA.Data
{
        /// <summary>
        /// State of a file copy or fetch session
        /// </summary>
        public enum FileSessionStatus
        {
            FILECOPY_NULL = 0,
            BUSY = 1,
            SUCCESS = 2,
            FAILED = 3,
            CANCELLED = 4,
            FINISHED_FAILED = 5,
            FINISHED_SUCCESS = 6,
        }
}
