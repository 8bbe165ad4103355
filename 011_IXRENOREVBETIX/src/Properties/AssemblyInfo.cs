using System.Runtime.CompilerServices;

// The framework (B1Interface.dll) impersonates with the launcher's ImpersonateUtil.
[assembly: InternalsVisibleTo("B1Interface")]
