/*
 * Looks up localized strings in embedded resources, preferring the Android-specific table, then
 * the shared table, and finally the key itself.
 */
using System.Reflection;
using System.Resources;

namespace Galvira.InAppPurchase
{
    internal sealed class Txt
    {
        private const string BASENAME = "Galvira.InAppPurchase";
        private const string RESOURCE = "Text";
        private const string PLATFORM = "Android";

        static Txt()
        {
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            // Each resource name combines the namespace, an optional platform part and the table
            // name.
            g_aSharedTextResource = new ResourceManager(BASENAME + '.' + RESOURCE, aAssembly);
            g_aPlatformTextResource = new ResourceManager(BASENAME + '.' + PLATFORM + '.' + RESOURCE, aAssembly);
        }

        public static string Get(string sResName)
        {
            if (string.IsNullOrEmpty(sResName))
            {
                return null;
            }

            // Unknown keys return the key, so a missing translation shows its identifier instead
            // of null.
            return TryGet(sResName) ?? sResName;
        }

        public static string TryGet(string sResName)
        {
            if (string.IsNullOrEmpty(sResName))
            {
                return null;
            }

            // Platform entries override shared entries with the same key.
            return g_aPlatformTextResource.GetString(sResName) ?? g_aSharedTextResource.GetString(sResName);
        }

        public static string Format(string sResName, params object[] vaParams)
        {
            // Arguments are formatted with the current culture; when the key is missing, the key
            // itself serves as the format string.
            return string.Format(Get(sResName), vaParams);
        }

        private static ResourceManager g_aSharedTextResource;
        private static ResourceManager g_aPlatformTextResource;
    }
}
