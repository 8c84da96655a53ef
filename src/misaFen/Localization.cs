/*
 * Pairs a localization key with its resources, one value per language entry.
 */
namespace misaFen
{
    using System.Collections.Generic;
    class Localization
    {
        public string key { get; set; }
        public List<Resource> resources { get; set; }
    }
}
