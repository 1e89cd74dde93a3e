using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BralaNex.Tests")]
