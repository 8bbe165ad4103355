using System;

namespace Tool.Version
{
    public static class VersionUtility
    {
        /// <summary>
        /// Compares dotted version numbers part by part, a missing part counting as 0; null is lower than any
        /// version. Returns a negative number, 0 or a positive number.
        /// </summary>
        public static int compareVersion(string v1, string v2)
        {
            if (v1 == null || v2 == null)
            {
                return (v1 == null ? 0 : 1) - (v2 == null ? 0 : 1);
            }

            string[] parts1 = v1.Split('.');
            string[] parts2 = v2.Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                int p1 = i < parts1.Length && parts1[i].Length > 0 ? int.Parse(parts1[i]) : 0;
                int p2 = i < parts2.Length && parts2[i].Length > 0 ? int.Parse(parts2[i]) : 0;
                if (p1 != p2)
                {
                    return p1.CompareTo(p2);
                }
            }
            return 0;
        }
    }
}
