using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DocumentTextInternal.Tests")]
[assembly: InternalsVisibleTo("DocumentText")]
