using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Resources.Tests")]
