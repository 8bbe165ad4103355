/*
 * Kinds of extension, each given an explicit number from 0 to 6.
 */
namespace Evbetix.ClientAgent
{
    public enum ExtensionType
    {
        TraditionalAddOn = 0,
        LightweightAddOn = 1,
        MultipleVersionAddOn = 2,
        XApp = 3,
        LightweightAddOnXApp = 4,
        EVBETIXScript = 5,
        NativeAddOn = 6
    }
}
