/*
 * Queries one SharePoint list through a chosen view and writes each item's view-field values into
 * either a PDFContentDocument or a flat list of PDFContentItem. Lists are chained through events.
 * Before querying, Init raises RequestParentID so a handler can supply the parent id used as the
 * filter value. After each item's columns, RequestSubItems is raised so child lists can be written
 * beneath it while that item is still selected. GetRootID goes the other way, raising
 * RequestRootID with the first match's lookup id. The query object is changed in place by Init and
 * GetItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Globalization;
using System.Security;
using Microsoft.SharePoint;

namespace misaFen
{
    internal class ListItemsService
    {
        private SPList _list = null;
        private SPView view = null;
        private StringCollection fields = null;
        private SPListItem selecteditem = null;

        public SPList list { get { return this._list; } set { this._list = value; } }
        public ListQuery query { get; set; }
        public Lists relation { get; set; }

        // event which invokes method to request parent list id
        public event EventHandler<RequestParentIDEventArgs> RequestParentID;

        public ListItemsService(ListQuery initquery)
        {
            this.query = initquery;

            // _list starts null, so the list is always taken from the context web by ListName;
            // assigning list later does not change the view or fields chosen here.
            if (this._list == null)
            {
                this._list = query.context.Web.Lists[query.ListName];
            }

            this.view = this._list.DefaultView;

            // get view
            foreach (SPView v in this._list.Views)
            {
                // A case-sensitive title match against the request's View value; when none
                // matches, the default view set above is kept, and its fields become the columns
                // written later.
                if (string.Compare(v.Title, query.context.ViewName) == 0)
                {
                    this.view = v;
                    break;
                }
            }

            // view fields
            this.fields = view.ViewFields.ToStringCollection();

            // get relational configuration
            if (relation == null)
            {
                // relation is always null during construction, so it is loaded from the
                // configuration entry for ListName; an object initializer can only replace it
                // afterwards.
                relation = query.context.GetListConfigByList(query.ListName);
            }
        }

        public event EventHandler<RequestSubItemsEventArgs> RequestSubItems;

        public string GetFieldValue(string Field)
        {
            if (selecteditem != null)
            {
                return selecteditem[Field].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the lookup id when the value parses as a lookup with a positive id, e.g.
        /// "12;#Berlin" gives "12". Otherwise, including when parsing throws, the plain string form
        /// is kept. Returns an empty string when no item is selected.
        /// </summary>
        private string GetFieldOrLookupValue(string Field)
        {
            if (selecteditem != null)
            {
                string value = Convert.ToString(selecteditem[Field]);
                try
                {
                    SPFieldLookupValue lv = new SPFieldLookupValue(selecteditem[Field].ToString());
                    int nval = lv.LookupId;
                    if (nval > 0) value = nval.ToString();
                }
                catch
                {
                }

                return value;
            }
            else
            {
                return "";
            }
        }

        public event EventHandler<RequestParentIDEventArgs> RequestRootID;

        /// <summary>
        /// Queries by id, ignoring any Eq condition in the view, and selects the first result. If
        /// the relation names a parent list, RequestRootID is raised with that item's lookup id
        /// from relation.field. With no results or no parent list, nothing is raised.
        /// </summary>
        public void GetRootID()
        {
            // get the items
            SPListItemCollection items = GetItems(true);

            // suceed to a root list
            if (items.Count > 0)
            {
                selecteditem = items[0];

                if (!string.IsNullOrEmpty(relation.parentlist))
                {
                    EventHandler<RequestParentIDEventArgs> handler = this.RequestRootID;
                    RequestParentIDEventArgs rpa = new RequestParentIDEventArgs();
                    rpa.relation = relation;
                    rpa.ID = GetFieldOrLookupValue(relation.field);

                    if (handler != null)
                    {
                        handler(this, rpa);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Get parent ID
        /// </summary>
        private void Init()
        {
            // if not root request parant id and append variables to the query
            if (!string.IsNullOrEmpty(relation.parentlist))
            {
                // A handler is expected to fill rpa.ID; query.Value is overwritten with rpa.ID
                // even when no handler is attached. Lists without a parentlist keep their existing
                // Field and Value, which is how the root list is queried.
                EventHandler<RequestParentIDEventArgs> handler = RequestParentID;
                RequestParentIDEventArgs rpa = new RequestParentIDEventArgs();
                rpa.relation = relation;

                if (handler != null)
                {
                    handler(this, rpa);
                }

                query.Value = rpa.ID;

                // set query filter
                query.Field = relation.field;
            }
        }

        /// <summary>
        /// Query the results
        /// </summary>
        /// <param name="level">Level</param>
        public void GetFieldValueList(PDFContentDocument document, int level)
        {
            // init
            this.Init();

            // Init must run first so that query.Field and query.Value hold the relation filter
            // that GetItems builds from.
            SPListItemCollection items = GetItems(false);

            // write header
            if (items.Count > 0)
            {
                document.AddListTitle(query.ListName, level);
            }

            // iterate the list and write to document
            foreach (SPListItem item in items)
            {
                // add row to document
                document.AddRow(level);

                // change selected item
                selecteditem = item;

                // write view field results
                for (int j = 0; j < fields.Count; j++)
                {
                    SPField field = list.Fields.GetField(fields[j]);
                    // title is read before the try so the finally block has it. Any failure while
                    // reading leaves value, def and dd at their defaults.
                    string title = field.Title;
                    string value = string.Empty;
                    decimal decval = 0;
                    decimal? def = null;
                    double? od = null;
                    var dd = DateTime.MinValue;

                    try
                    {
                        // regular text format
                        value = field.GetFieldValueAsText(item[field.StaticName]);
                        // def holds a numeric form: a double converts directly; otherwise the text
                        // after ";#" is parsed with invariant culture, e.g. "3;#12.5" gives 12.5.
                        // The separator must not be at index zero.
                        od = item[field.StaticName] as double?;
                        if (od != null)
                        {
                            def = (decimal?)od;
                        }
                        else
                        {
                            string strval = item[field.StaticName].ToString();
                            int separator = strval.IndexOf(";#");
                            if (separator > 0 && Decimal.TryParse(strval.Substring(separator + 2), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out decval))
                                def = decval;
                        }

                        // Only DateTime fields set dd; all other fields pass DateTime.MinValue.
                        if (field.Type == SPFieldType.DateTime)
                        {
                            var ddt = item[field.StaticName] as DateTime?;
                            if (ddt.HasValue) dd = ddt.Value;
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Runs in finally, so each view field adds one column per item even when
                        // reading its value threw.
                        document.AddColumnItem(query.ListName, title, value, item.UniqueId, level, field, def, dd);
                    }
                }

                // sub
                var handler = RequestSubItems;
                // Raised after the item's columns and before selecteditem moves on, so a handler
                // sees this item through GetFieldValue; level is passed as is.
                var requestsub = new RequestSubItemsEventArgs();
                requestsub.ListName = query.ListName;
                requestsub.level = level;

                if (handler != null)
                {
                    handler(this, requestsub);
                }
            }
        }

        /// <summary>
        /// Same flow as the document overload, but it collects PDFContentItem entries. Values are
        /// read from the item by field title rather than static name, and a failed read yields
        /// empty text.
        /// </summary>
        public void GetFieldValueList(List<PDFContentItem> items, int level)
        {
            // init
            this.Init();

            // get the list
            SPListItemCollection itemscol = this.GetItems(false);

            // add the list title to documents list
            if (itemscol.Count > 0)
            {
                items.Add(new PDFContentItem
                {
                    Text = query.ListName,
                    Type = PDFContentType.ListTitle,
                    Level = level
                });
            }

            // iterate the list
            foreach (SPListItem item in itemscol)
            {

                // change selected item
                selecteditem = item;

                // write view field results
                for (int j = 0; j < fields.Count; j++)
                {
                    string title = list.Fields.GetField(fields[j]).Title;
                    string text = "";
                    try
                    {
                        text = list.Fields.GetField(fields[j]).GetFieldValueAsText(item[title]);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        items.Add(new PDFContentItem
                        {
                            Column = title,
                            Text = text,
                            Type = PDFContentType.Text,
                            Level = level
                        });
                    }
                }

                // sub
                var handler = RequestSubItems;
                var requestsub = new RequestSubItemsEventArgs();
                requestsub.ListName = query.ListName;
                requestsub.level = level;

                if (handler != null)
                {
                    handler(this, requestsub);
                }
            }
        }

        /// <summary>
        /// Returns all the items. If querybyid is set to true will query using ?ID parameter (root ID).
        /// </summary>
        /// <param name="querybyid">Inidicates wether or not to append column filter via querystring.</param>
        /// <returns>List of items.</returns>
        private SPListItemCollection GetItems(bool querybyid)
        {
            // get the field
            SPField field = this.list.Fields.GetField(this.query.Field);

            // set the internal name
            this.query.FieldInternal = field.InternalName;

            // set the type
            this.query.Type = field.TypeAsString;

            // fix for lookup field from configuration
            string append = string.Empty;
            // With LookupId='TRUE', the CAML condition compares the lookup id instead of its
            // display text. The field's internal name and type were just recorded on the shared
            // query.
            if (this.query.Type == SPFieldType.Lookup.ToString())
            {
                append = "LookupId='TRUE'";
            }

            // get the items
            SPQuery spquery = new SPQuery(this.view);

            // Finds the first Eq element of the view's CAML query, if any, so that condition can
            // be swapped for the relation filter.
            int eqstart = spquery.Query.IndexOf("<Eq>");
            int eqend = spquery.Query.IndexOf("</Eq>");

            string filter = "";

            // if no view filter or not querying by condition, set the appropriate query string
            filter = "<Eq><FieldRef Name='" + query.FieldInternal + "' " + append + "/><Value Type='" + query.Type + "'>" + SecurityElement.Escape(query.Value) + "</Value></Eq>";
            // Example: internal name ParentID, type Lookup, value 7 gives <Where><Eq><FieldRef
            // Name='ParentID' LookupId='TRUE'/><Value Type='Lookup'>7</Value></Eq></Where>.
            // SecurityElement.Escape XML-escapes the value first.
            string query1 = "<Where>" + filter + "</Where>";

            // combine the query and the filter (view filter and the condition)
            if (eqstart > -1 && eqend > -1 && !querybyid)
            {
                // Used only when not querying by id and the view has an Eq. It replaces just the
                // first <Eq>…</Eq> and keeps the view's other conditions and ordering; 5 is the
                // length of "</Eq>".
                query1 = spquery.Query.Substring(0, eqstart) + filter + spquery.Query.Substring(eqend + 5);
            }

            // With allbyview set, the view's own query runs unchanged and the built filter is
            // ignored. Otherwise the query is either the merged view query or the bare Where
            // filter, which drops the view's ordering.
            if (!relation.allbyview)
            {
                spquery.Query = query1;
            }

            spquery.ViewFields = ""; // disable view fields

            // returns the calculated collection back
            return list.GetItems(spquery);
        }
    }
}
