/*
 * Turns the current item and its related lists into PDF content. Init runs once and registers one
 * ListItemsService per configured list, plus the current list, with its three request events bound
 * to this class. GetDocument adds the title and renders from the first registered list. If that
 * list is not the current list, a climb up the parent relations first finds the root ID, which
 * becomes that list's filter. Rendering then descends through GetSubItems, one level deeper for
 * each child list.
 */
namespace misaFen
{
    using System;
    using System.Collections.Generic;

    class ListService: ContextBase
    {

        /// <summary>
        /// Keeps registration order, so listnames[0] is the first list and child lists are visited
        /// in configuration order.
        /// </summary>
        private List<string> listnames = new List<string>();
        private Dictionary<string, ListItemsService> lists = new Dictionary<string, ListItemsService>();

        private ListItemsService currentList;
        private List<PDFContentItem> finallist = new List<PDFContentItem>();
        private PDFContentDocument document;

        /// <summary>
        /// Set by GetRootID when the climb reaches the first list. If it never does, it stays null
        /// and GetDocument adds only the title.
        /// </summary>
        private string RootID;

        private void Init()
        {
            if (currentList == null)
            {
                // currentList gets no event handlers; it records the current list's name, and once
                // it is non-null Init does nothing more.
                currentList = new ListItemsService(new ListQuery() { ListName = context.List.Title, Field = "ID", Value = context.ItemID , context = context});
                if (context.Configuration.document.lists != null)
                {
                    foreach (Lists relation in context.Configuration.document.lists)
                    {
                        // Dictionary.Add throws on a repeated list name, so configured names must
                        // be unique.
                        AddList(relation.listname);
                    }
                }

                // Added last unless configured, so listnames[0] names a configured list whenever
                // any exists.
                if (!listnames.Contains(context.List.Title)) { AddList(context.List.Title); }
            }
        }

        public void GetDocument(PDFContentDocument doc)
        {
            this.document = doc;

            Init();
  
            document.AddDocumentTitle(context.GetLocalizedString(context.ViewName));

            if (lists.Count > 0) {
                var p = lists[listnames[0]];
                if (string.Compare(listnames[0], currentList.query.ListName) != 0)
                {
                    lists[currentList.query.ListName].GetRootID();   // Compute RootID and set it as Filter of the next query Condition-Value!
                    p.query.Value = RootID;
                    p.query.Field = "ID";
                }
                if (!string.IsNullOrEmpty(p.query.Value))
                {
                    p.GetFieldValueList(document, 0);
                }
            }
        }

        public void AddList(String ListName)
        {
            ListItemsService l;
            ListQuery query = new ListQuery();
            query.ListName = ListName;
            query.Field = "ID";
            query.Value = context.ItemID;
            query.context = context;
            l = new ListItemsService(query);
            l.RequestParentID += GetParentID;
            l.RequestSubItems += GetSubItems;
            l.RequestRootID += GetRootID;
            lists.Add(ListName,l);
            listnames.Add(ListName);
        }

        /// <summary>
        /// Climbs one step: it filters the parent list on relation.parentfield equal to args.ID and
        /// continues the climb from there. Only the first list's ID field becomes RootID.
        /// </summary>
        private void GetRootID(object src, RequestParentIDEventArgs args)
        {
            ListItemsService l = lists[args.relation.parentlist];
            l.query.Field = args.relation.parentfield; l.query.Value = args.ID;
            l.GetRootID();
            if (string.Compare(args.relation.parentlist, listnames[0])==0) {   // Root-ID is the ID for the first list (i.e. main list of items!)
                RootID = l.GetFieldValue("ID");
            }


        }   

        /// <summary>
        /// Renders each non-start list whose parent is the requesting list at args.level + 1; for
        /// example, the children of a level-0 list render at level 1.
        /// </summary>
        private void GetSubItems(object src, RequestSubItemsEventArgs args)
        {
            foreach (var name in listnames)
            {
                var l = lists[name];
                Lists e = context.GetListConfigByList(name);
                if (e.isstartconfig) continue;
                if (string.Compare(l.relation.parentlist, args.ListName) != 0) continue;
                l.GetFieldValueList(document, args.level + 1);
            }
        }

        /// <summary>
        /// Answers by writing args.ID, which becomes the parent list's current value of
        /// relation.parentfield.
        /// </summary>
        private void GetParentID(object src, RequestParentIDEventArgs args)
        {
            ListItemsService l = lists[args.relation.parentlist];
            args.ID = l.GetFieldValue(args.relation.parentfield);
        }


    }
}
