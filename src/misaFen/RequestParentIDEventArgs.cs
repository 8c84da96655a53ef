/*
 * Carries a list relation and IDs; GetParentID writes its answer into ID.
 */
namespace misaFen
{
    using System;

    class RequestParentIDEventArgs : EventArgs
    {
        public Lists relation { get; set; }
        public string ParentID { get; set; }
        public string ID { get; set; }
    }
}
