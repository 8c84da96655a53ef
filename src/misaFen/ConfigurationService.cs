/*
 * Loads the PDF settings from a SharePoint list named "PDF Configuration" and hands them to the
 * rest of the program. ReadConfig must run first. It fills the private dictionary of document
 * configurations, keyed by item title, and sets the global settings from the item titled "Global".
 * If the context has a view name, the matching configuration becomes document. ApplyPageSetup
 * reads document and stores the chosen page setup in currentpagesetup, which the formatters read
 * afterwards.
 */
using Microsoft.SharePoint;
using MigraDoc.DocumentObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace misaFen
{
    class ConfigurationService : ContextBase
    {
        public ConfigurationGlobal global { get; set; }
        public ConfigurationDocument document { get; set; }
        public PageSetupJson currentpagesetup { get; set; }
        /// <summary>
        /// Stays null until ReadConfig finds the list; in that case the lookup methods return null.
        /// </summary>
        private Dictionary<string, ConfigurationDocument> configlist { get; set; }

        /// <summary>
        /// Copies the "Normal" page setup of the current document configuration onto the section,
        /// so document must be set. If there is no such entry, one is built from PageSetupJson
        /// defaults, with the page format converted to points and the margins read as millimetres.
        /// It is appended to the document's list so that later calls reuse it.
        /// </summary>
        public void ApplyPageSetup(Section section)
        {
            PageSetupJson def = document.pagesetups.Where(s => s.name== "Normal").FirstOrDefault();
            currentpagesetup = def;
            if (currentpagesetup == null)
            {
                PageSetupJson p = new PageSetupJson() { name = "Normal" };
                p._pagesetup = new PageSetup();
                p._pagesetup.Orientation = p.orientation;
                PdfSharp.Drawing.XSize pagesize = PdfSharp.PageSizeConverter.ToSize(p.pageformat);
                p._pagesetup.PageHeight = Unit.FromPoint(pagesize.Height);
                p._pagesetup.PageWidth = Unit.FromPoint(pagesize.Width);
                p._pagesetup.TopMargin = Unit.FromMillimeter(p.topmargin);
                p._pagesetup.RightMargin = Unit.FromMillimeter(p.rightmargin);
                p._pagesetup.BottomMargin = Unit.FromMillimeter(p.bottommargin);
                p._pagesetup.LeftMargin = Unit.FromMillimeter(p.leftmargin);
                document.pagesetups.Add(p);
                currentpagesetup = document.pagesetups.Where(s => s.name== "Normal").FirstOrDefault();
            }
            // Cloned so that later changes to the section, such as forcing landscape, leave the
            // shared setup unchanged.
            section.PageSetup = currentpagesetup._pagesetup.Clone();
        }

        /// <summary>
        /// Returns the title of each configuration whose lists or startlists contain an entry named
        /// key; continue keeps a title from being added twice. Returns null if ReadConfig has not
        /// loaded the list, and an empty list when nothing matches.
        /// </summary>
        public List<string> GetConfigNameListByKey(string key)
        {
            if (configlist == null)
                return null;

            List<string> items = new List<string>();
            foreach (KeyValuePair<string, ConfigurationDocument> config in configlist)
            {
                if (config.Value != null)
                {
                    Lists list = null;

                    if (config.Value.lists != null)
                        list = config.Value.lists.Where(s => s.listname == key).FirstOrDefault();
                    if (list != null)
                    {
                        items.Add(config.Key);
                        continue;
                    }

                    if (config.Value.startlists != null) 
                        list = config.Value.startlists.Where(s => s.listname == key).FirstOrDefault();

                    if (list != null)
                    {
                        items.Add(config.Key);
                        continue;
                    }


                }
            }

            return items;
        }


        public ConfigurationDocument GetDocumentConfigByKey(string key)
        {
            return GetConfigByKey(key);
        }

        public ConfigurationService ReadConfig()
        {
            SPList _list = null;
            try
            {
                _list = context.Web.Lists.TryGetList("PDF Configuration");
                if (_list != null)
                {
                    configlist = new Dictionary<string, ConfigurationDocument>();
                    SPListItemCollection _items = _list.Items;
                    bool _published = _items.Fields.ContainsField("Published");
                    foreach (SPListItem _item in _items)
                    {
                        // When the list has a Published field, only items whose value parses as
                        // true are used; without the field every item counts. Boolean.Parse throws
                        // on any other text, and the catch below wraps that.
                        if (_published == false || (_item["Published"] != null && Boolean.Parse(_item["Published"].ToString()) == true))
                        {
                            string _title = _item["Title"].ToString();
                            if (_title == "Global")
                            {
                                global = Utils.GetObjectFromString<ConfigurationGlobal>(_item["Configuration"].ToString());
                            }
                            else
                            {
                                // Dictionary.Add throws on a duplicate title, which also surfaces
                                // as a Configuration Read Error.
                                configlist.Add(_title, Utils.GetObjectFromString<ConfigurationDocument>(_item["Configuration"].ToString()));
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a JSON parse error, is rethrown with the original as its
                // inner exception.
                throw new Exception("Configuration Read Error", ex);
            }
            // Runs after the try block, so document stays null when no view name is given or no
            // configuration matches it.
            if (!String.IsNullOrEmpty(context.ViewName))
                document = GetConfigByKey(context.ViewName);

            return this;
        }
        

        /// <summary>
        /// TryGetValue leaves result null when the key is unknown.
        /// </summary>
        private ConfigurationDocument GetConfigByKey(string key)
        {
            if (configlist == null)
                return null;

            ConfigurationDocument result;
            configlist.TryGetValue(key, out result);
            return result;
        }

    }
}
