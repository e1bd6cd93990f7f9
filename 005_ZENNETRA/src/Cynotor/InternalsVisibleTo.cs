// The session classes are internal; the tests drive them directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Cynotor.Tests")]
