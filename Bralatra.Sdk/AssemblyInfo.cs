using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Bralatra.Sdk.Tests")]
