// The session engine and its workers are internal; the tests drive them directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Cynotor.Tests")]
