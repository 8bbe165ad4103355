// The agent's files use the logger without naming its namespace.
global using Evbetix.Logger;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
