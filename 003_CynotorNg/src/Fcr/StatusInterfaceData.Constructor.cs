namespace Cynotor.Ng.Fcr {
    // CLASS FOR DATA
    public partial class StatusInterfaceData {
        /// <summary>
        /// Parameterless constructor sets nothing; other parts of the partial class supply the
        /// rest.
        /// </summary>
        public StatusInterfaceData () {
        }
    }
}
