/*
 * One localized value and the language it belongs to.
 */
namespace misaFen
{
    class Resource
    {
        public string language { get; set; }
        public string value { get; set; }

    }
}
