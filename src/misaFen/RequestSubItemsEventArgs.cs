/*
 * Names the requesting list and its level; ListService renders children at level + 1.
 */
namespace misaFen
{
    using System;

    class RequestSubItemsEventArgs: EventArgs
    {
        public string ListName { get; set; }
        public int level { get; set; }
    }
}
