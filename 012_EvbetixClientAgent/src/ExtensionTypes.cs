/*
 * Converts extension types between the ExtensionType enum and numeric or text codes. Unlike
 * ExtensionPlatforms.Parse, Parse rejects unknown input with an exception instead of returning a
 * default.
 */
using System;

namespace Evbetix.ClientAgent
{
    class ExtensionTypes
    {
        /// <summary>
        /// Text codes are compared exactly and case-sensitively, so "LightAddOn", "LightAddOnMV"
        /// and "LightAddOnXApp" are three different types.
        /// </summary>
        public const string Lightweight = "LightAddOn";
        public const string Compatible = "AddOn";
        public const string MultpleVersion = "LightAddOnMV";
        public const string EVBETIXScript = "EVBETIXScript";
        public const string XApp = "XApp";
        public const string LightweightXApp = "LightAddOnXApp";

        public static ExtensionType Parse(string value)
        {
            // Numeric codes 0 to 5 map, in that order, to TraditionalAddOn, LightweightAddOn,
            // MultipleVersionAddOn, XApp, LightweightAddOnXApp and EVBETIXScript, which is not the
            // order of the text constants. A number outside that range, such as "6", throws
            // ArgumentOutOfRangeException.
            long i = -1;
            bool b = long.TryParse(value, out i);
            if (b)
            {
                switch (i)
                {
                    case 0:
                        return ExtensionType.TraditionalAddOn;
                    case 1:
                        return ExtensionType.LightweightAddOn;
                    case 2:
                        return ExtensionType.MultipleVersionAddOn;
                    case 3:
                        return ExtensionType.XApp;
                    case 4:
                        return ExtensionType.LightweightAddOnXApp;
                    case 5:
                        return ExtensionType.EVBETIXScript;
                }
                throw new ArgumentOutOfRangeException("value");
            }

            switch (value)
            {
                case Lightweight:
                    return ExtensionType.LightweightAddOn;
                case MultpleVersion:
                    return ExtensionType.MultipleVersionAddOn;
                case Compatible:
                    return ExtensionType.TraditionalAddOn;
                case EVBETIXScript:
                    return ExtensionType.EVBETIXScript;
                case XApp:
                    return ExtensionType.XApp;
                case LightweightXApp:
                    return ExtensionType.LightweightAddOnXApp;
            }

            // Reached for null and for any unrecognised text, for example "addon" in lower case.
            throw new ArgumentOutOfRangeException("value");
        }

        public static string ToString(ExtensionType type)
        {
            switch (type)
            {
                case ExtensionType.TraditionalAddOn:
                    return Compatible;
                case ExtensionType.LightweightAddOn:
                    return Lightweight;
                case ExtensionType.MultipleVersionAddOn:
                    return MultpleVersion;
                case ExtensionType.EVBETIXScript:
                    return EVBETIXScript;
                case ExtensionType.XApp:
                    return XApp;
                case ExtensionType.LightweightAddOnXApp:
                    return LightweightXApp;
            }
            // An enum value without a mapping yields an empty string rather than an exception, so
            // Parse(ToString(x)) throws for such a value.
            return "";
        }
    }
}
