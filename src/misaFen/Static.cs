/*
 * Holds static version values set once in the static constructor, plus a cached check result.
 */
namespace misaFen
{
    internal class Static
    {
        public static string version;
        public static string released;
        private static bool _validlicense = false;

        public static bool ValidLicense
        {
            get
            {
                // Only a true result is cached; while the result is false, each read calls
                // Lic.LicValid again with released.
                if (!_validlicense)
                    _validlicense = Lic.LicValid("SHAREPOINTPDFSERVICE", released);

                return _validlicense;
            }
        }

        static Static()
        {
            version = "1.1 Build 20150401";
            released = "2015-04-01";
        }
    }
}
