// Stand-in for SharePoint's server object model (Microsoft.SharePoint), which cannot be had
// outside a SharePoint farm. It holds only the members misaFen calls. A web is read from a site
// file (JSON: url and lists with fields, views and items); SPList.GetItems answers the one CAML
// form misaFen writes, an <Eq> on one field, and keeps the list's item order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL
    }

    public enum SPUrlFieldFormatType
    {
        Hyperlink, Image
    }

    public class SPContext
    {
        public SPWeb Web { get; private set; }

        /// <summary>The host binds the web to the request; handlers read it back here.</summary>
        public static void Bind(HttpContext http, SPWeb web)
        {
            http.Items[typeof(SPContext)] = new SPContext { Web = web };
        }

        public static SPContext GetContext(HttpContext http)
        {
            return (SPContext)http.Items[typeof(SPContext)];
        }
    }

    public class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated code)
        {
            // Runs the delegate directly under the caller's identity; SharePoint instead runs it
            // under the application pool account with elevated rights.
            code();
        }
    }

    public class SPSite
    {
        public SPWeb RootWeb { get; internal set; }
    }

    public class SPWeb
    {
        public string Url { get; private set; }
        public SPSite Site { get; private set; }
        public SPListCollection Lists { get; private set; }

        /// <summary>
        /// Opens a site file. A relative url is the file's folder as a file: URL; relative URLs in
        /// URL fields are resolved against the web's url.
        /// </summary>
        public SPWeb(string siteFile)
        {
            JObject site = JObject.Parse(File.ReadAllText(siteFile));
            string url = (string)site["url"] ?? ".";
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                url = new Uri(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(siteFile)), url))).AbsoluteUri;
            Url = url.TrimEnd('/');
            Site = new SPSite { RootWeb = this };
            Lists = new SPListCollection();
            foreach (JObject list in site["lists"] ?? new JArray())
                Lists.lists.Add(new SPList(this, list));
        }
    }

    public class SPListCollection
    {
        internal readonly List<SPList> lists = new List<SPList>();

        public SPList this[Guid id]
        {
            get { return lists.FirstOrDefault(l => l.ID == id) ?? throw new ArgumentException("List does not exist: " + id); }
        }

        public SPList this[string title]
        {
            get { return TryGetList(title) ?? throw new ArgumentException("List does not exist: " + title); }
        }

        public SPList TryGetList(string title)
        {
            return lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPList
    {
        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public List<SPView> Views { get; private set; }
        /// <summary>
        /// The first view read from the site file serves as the default; SharePoint returns the
        /// view flagged as default, wherever it sits in the list.
        /// </summary>
        public SPView DefaultView { get { return Views[0]; } }
        public SPListItemCollection Items { get { return new SPListItemCollection(Fields, items); } }
        private readonly List<SPListItem> items = new List<SPListItem>();

        internal SPList(SPWeb web, JObject json)
        {
            Title = (string)json["title"];
            ID = json["id"] != null ? new Guid((string)json["id"]) : Guid.NewGuid();
            Fields = new SPFieldCollection();
            Fields.fields.Add(new SPField("ID", "ID", SPFieldType.Counter));
            foreach (JObject f in json["fields"] ?? new JArray())
            {
                SPFieldType type = (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)f["type"] ?? "Text", true);
                string name = (string)f["name"];
                string title = (string)f["title"] ?? name;
                Fields.fields.Add(type == SPFieldType.URL
                    ? new SPFieldUrl(name, title, (string)f["format"] == "Image" ? SPUrlFieldFormatType.Image : SPUrlFieldFormatType.Hyperlink)
                    : new SPField(name, title, type));
            }
            Views = new List<SPView>();
            foreach (JObject v in json["views"] ?? new JArray())
                Views.Add(new SPView((string)v["title"], ((JArray)v["fields"] ?? new JArray()).Select(t => (string)t), (string)v["query"]));
            if (Views.Count == 0)
                Views.Add(new SPView("All Items", Fields.fields.Select(f => f.InternalName), null));
            int position = 0;
            foreach (JObject i in json["items"] ?? new JArray())
            {
                SPListItem item = new SPListItem(Fields);
                item.values["ID"] = ++position;
                foreach (JProperty p in i.Properties())
                {
                    SPField field = Fields.Find(p.Name);
                    item.values[field != null ? field.InternalName : p.Name] = Value(web, field, p.Value);
                }
                items.Add(item);
            }
        }

        private static object Value(SPWeb web, SPField field, JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null: return null;
                case JTokenType.Integer: return token.Value<int>();
                case JTokenType.Float: return token.Value<double>();
                case JTokenType.Date: return token.Value<DateTime>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.Object:
                case JTokenType.Array: return token.ToString(Newtonsoft.Json.Formatting.None);
            }
            string text = token.Value<string>();
            if (field != null && field.Type == SPFieldType.URL)
            {
                SPFieldUrlValue url = new SPFieldUrlValue(text);
                if (!Uri.IsWellFormedUriString(url.Url, UriKind.Absolute))
                    text = web.Url + "/" + url.Url.TrimStart('/') + ", " + url.Description;
            }
            return text;
        }

        /// <summary>
        /// Answers a query with an Eq filter on one field, compared on the lookup id when LookupId
        /// is set; without a Where every item is returned.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only a single Eq on one FieldRef inside Where is applied. Any other filter is
            // skipped and every item comes back, and OrderBy or RowLimit are never applied, so
            // items keep list order. SharePoint evaluates the whole CAML query.
            Match eq = Regex.Match(query.Query ?? "", @"<Where>\s*<Eq>\s*<FieldRef\s+Name='([^']*)'\s*(LookupId='TRUE')?\s*/>\s*<Value\s+Type='[^']*'>(.*?)</Value>\s*</Eq>\s*</Where>", RegexOptions.Singleline);
            IEnumerable<SPListItem> result = items;
            if (eq.Success)
            {
                string name = eq.Groups[1].Value;
                bool lookupId = eq.Groups[2].Success;
                string value = WebUtility.HtmlDecode(eq.Groups[3].Value);
                result = items.Where(item =>
                {
                    object v = item[name];
                    if (v == null) return false;
                    string text = Convert.ToString(v, CultureInfo.InvariantCulture);
                    if (lookupId) text = new SPFieldLookupValue(text).LookupId.ToString(CultureInfo.InvariantCulture);
                    return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
                });
            }
            return new SPListItemCollection(Fields, result.ToList());
        }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly List<SPListItem> items;
        public SPFieldCollection Fields { get; private set; }
        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        internal SPListItemCollection(SPFieldCollection fields, List<SPListItem> items)
        {
            Fields = fields;
            this.items = items;
        }

        public IEnumerator<SPListItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPListItem
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly SPFieldCollection fields;
        public Guid UniqueId { get; private set; }

        internal SPListItem(SPFieldCollection fields)
        {
            this.fields = fields;
            // A fresh Guid is made each time the site file is read, so an item's UniqueId changes
            // between loads; in SharePoint it is stored with the item and stays the same.
            UniqueId = Guid.NewGuid();
        }

        /// <summary>A field by internal name, static name or title; null when it holds no value.</summary>
        public object this[string name]
        {
            get
            {
                SPField field = fields.Find(name) ?? throw new ArgumentException("Value does not fall within the expected range: " + name);
                object value;
                values.TryGetValue(field.InternalName, out value);
                return value;
            }
        }
    }

    public class SPView
    {
        public string Title { get; private set; }
        public SPViewFieldCollection ViewFields { get; private set; }
        internal string Query { get; private set; }

        internal SPView(string title, IEnumerable<string> fields, string query)
        {
            Title = title;
            ViewFields = new SPViewFieldCollection(fields);
            Query = query ?? "";
        }
    }

    public class SPViewFieldCollection
    {
        private readonly List<string> names;

        internal SPViewFieldCollection(IEnumerable<string> names) { this.names = names.ToList(); }

        public StringCollection ToStringCollection()
        {
            StringCollection result = new StringCollection();
            result.AddRange(names.ToArray());
            return result;
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        /// <summary>
        /// Never read in this stub: GetItems returns items with all their fields, while SharePoint
        /// loads only the fields named here.
        /// </summary>
        public string ViewFields { get; set; }

        public SPQuery(SPView view)
        {
            Query = view.Query;
        }
    }

    public class SPFieldCollection
    {
        internal readonly List<SPField> fields = new List<SPField>();

        internal SPField Find(string name)
        {
            return fields.FirstOrDefault(f => f.InternalName == name) ?? fields.FirstOrDefault(f => f.Title == name);
        }

        public SPField GetField(string name)
        {
            return Find(name) ?? throw new ArgumentException("Field does not exist: " + name);
        }

        public bool ContainsField(string name)
        {
            return Find(name) != null;
        }
    }

    public class SPField
    {
        public string Title { get; private set; }
        public string InternalName { get; private set; }
        public string StaticName { get { return InternalName; } }
        public SPFieldType Type { get; private set; }
        public string TypeAsString { get { return Type.ToString(); } }

        internal SPField(string name, string title, SPFieldType type)
        {
            InternalName = name;
            Title = title;
            Type = type;
        }

        /// <summary>The display text: a lookup's text, otherwise the value in the current culture.</summary>
        public string GetFieldValueAsText(object value)
        {
            if (value == null) return "";
            if (Type == SPFieldType.Lookup) return new SPFieldLookupValue(value.ToString()).LookupValue;
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class SPFieldUrl : SPField
    {
        public SPUrlFieldFormatType DisplayFormat { get; private set; }

        internal SPFieldUrl(string name, string title, SPUrlFieldFormatType format) : base(name, title, SPFieldType.URL)
        {
            DisplayFormat = format;
        }
    }

    /// <summary>A URL field value written as "url, description".</summary>
    public class SPFieldUrlValue
    {
        public string Url { get; private set; }
        public string Description { get; private set; }

        public SPFieldUrlValue(string value)
        {
            int comma = (value ?? "").IndexOf(", ");
            Url = comma < 0 ? value ?? "" : value.Substring(0, comma);
            Description = comma < 0 ? Url : value.Substring(comma + 2);
        }
    }

    /// <summary>A lookup value written as "id;#text"; a text without an id throws.</summary>
    public class SPFieldLookupValue
    {
        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }

        public SPFieldLookupValue(string value)
        {
            int separator = value.IndexOf(";#");
            LookupId = int.Parse(separator < 0 ? value : value.Substring(0, separator), CultureInfo.InvariantCulture);
            LookupValue = separator < 0 ? "" : value.Substring(separator + 2);
        }
    }
}
