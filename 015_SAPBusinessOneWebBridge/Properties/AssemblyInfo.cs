using System.Runtime.CompilerServices;

// the web host that imports the connectors, and the tests
[assembly: InternalsVisibleTo("WebBridgeHost")]
[assembly: InternalsVisibleTo("Tests")]
