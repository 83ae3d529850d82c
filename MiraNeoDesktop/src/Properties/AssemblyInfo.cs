using System.Runtime.CompilerServices;

// The licensing bootstrapper and the connector helpers are internal; the tests drive them as MainController does.
[assembly: InternalsVisibleTo("MiraNeo.Tests")]
