// The LSR stand-in (stubs/LsrStandIn) reads the status messages with the framework's own coder
// (Cynotor.Ng.Fcr.Private.StatusMessageCoder).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LsrStandIn")]
