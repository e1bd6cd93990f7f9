namespace Cynotor.Ng.Velocity {
    /// <summary>
    /// Velocity Synchronisation Result Container
    /// </summary>
    public class ResultSynchronisation
    {
        /// <summary>
        /// Flag
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Failure Container otherwise.
        /// </summary>
        public Failure Failure { get; private set; }
        
        /// <summary>
        /// Container Constructor
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        public ResultSynchronisation(bool success, Failure failure = null)
        {
            // On success any failure passed in is dropped, so Failure is null exactly when Success
            // is true.
            if (success) {
                Success = true;
                Failure = null;
            } else {
                Success = false;
                Failure = failure;
            }
        }
    }
}
