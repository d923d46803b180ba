using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ELeetX.Tests")]
