/*
 * Target platform of an extension; the default value 0 is Unknown.
 */
namespace Evbetix.ClientAgent
{
    public enum ExtensionPlatform
    {
        Unknown = 0,
        X86 = 1,
        X64 = 2,
        AnyCPU = 3
    }
}
