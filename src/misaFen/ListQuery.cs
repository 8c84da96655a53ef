/*
 * Holds the parameters of a query on one list field: the list name, the display and internal field
 * names, a type and a value. It has no behaviour of its own.
 */
using Microsoft.SharePoint;
using System;

namespace misaFen
{
    class ListQuery:ContextBase
    {
        public string ListName { get; set; }
        public string Field { get; set; }
        public string FieldInternal { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

    }



}
