/*
 * Names a list and the columns taken from it.
 */
namespace misaFen
{
    using System.Collections.Generic;

    class PDFContentList
    {
        public string listname { get; set; }
        public List<string> columns { get; set; }
    }
}
