/*
 * Converts extension platforms between the enum, single-letter codes and numeric codes, and checks
 * whether a platform suits the client's bitness.
 */
namespace Evbetix.ClientAgent
{
    class ExtensionPlatforms
    {
        public const string Unknown = "U";
        public const string X86 = "N";
        public const string X64 = "X";
        public const string AnyCPU = "A";

        public static ExtensionPlatform Parse(string value)
        {
            // Numeric text is tried first: "0" to "3" map in order to Unknown, X86, X64 and
            // AnyCPU. Any other number, such as "7" or "-1", gives Unknown instead of an error.
            long i = -1;
            bool b = long.TryParse(value, out i);
            if (b)
            {
                switch (i)
                {
                    case 0:
                        return ExtensionPlatform.Unknown;
                    case 1:
                        return ExtensionPlatform.X86;
                    case 2:
                        return ExtensionPlatform.X64;
                    case 3:
                        return ExtensionPlatform.AnyCPU;
                }
                return ExtensionPlatform.Unknown;
            }

            // Letter codes are matched case-sensitively, so "x" and null both fall through to
            // Unknown.
            switch (value)
            {
                case Unknown:
                    return ExtensionPlatform.Unknown;
                case X86:
                    return ExtensionPlatform.X86;
                case X64:
                    return ExtensionPlatform.X64;
                case AnyCPU:
                    return ExtensionPlatform.AnyCPU;
            }

            return ExtensionPlatform.Unknown;
        }

        public static string ToString(ExtensionPlatform platform)
        {
            switch (platform)
            {
                case ExtensionPlatform.Unknown:
                    return Unknown;
                case ExtensionPlatform.X86:
                    return X86;
                case ExtensionPlatform.X64:
                    return X64;
                case ExtensionPlatform.AnyCPU:
                    return AnyCPU;
                default:
                    return Unknown;
            }
        }

        /// <summary>
        /// AnyCPU suits any bitness, X86 only 32 and X64 only 64. Unknown never matches, which is
        /// why an Unknown platform has to be resolved before this is called.
        /// </summary>
        public static bool IsPlatformMatched(ExtensionPlatform platform, int clientBitness)
        {
            bool matched = false;
            if (platform == ExtensionPlatform.AnyCPU ||
                (platform == ExtensionPlatform.X86 && clientBitness == 32) ||
                (platform == ExtensionPlatform.X64 && clientBitness == 64))
            {
                matched = true;
            }

            return matched;
        }
    }
}
