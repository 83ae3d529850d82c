using System.Runtime.CompilerServices;

// The controllers and watchers are internal; the tests drive them through the hub as the program does.
[assembly: InternalsVisibleTo("MiraNeo.Tests")]
