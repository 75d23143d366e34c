using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PerseusLib.Tests")]
