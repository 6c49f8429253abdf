using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RalveLix.Tests")]
