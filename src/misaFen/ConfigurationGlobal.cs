/*
 * Holds global configuration: the localization entries, each a key with per-language resources.
 */
namespace misaFen
{
    using System.Collections.Generic;

    class ConfigurationGlobal
    {
        public List<Localization> localization { get; set; }
    }
}
