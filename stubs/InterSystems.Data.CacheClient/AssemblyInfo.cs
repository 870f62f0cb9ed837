// Stand-in for the database client library: its assembly identity (the name and version the callers ask for).
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]
