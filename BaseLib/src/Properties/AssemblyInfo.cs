using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BaseLib.Tests")]
