/*
 * Builds a per-request context from the current HttpContext: the SharePoint web, the list named by
 * the List query-string GUID, the ID, View, action and lcid query values, and the configuration
 * read through ConfigurationService. The constructor fills the request fields first, then loads
 * configuration with itself as context, then sets the thread cultures. Other classes read these
 * values through the accessors and the helper methods.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Web;
using Microsoft.SharePoint;
using System.Linq;
using System.Collections.Generic;

namespace misaFen
{
    internal class ContextHelper
    {
        // SharePoint Context
        private HttpContext http = null;
        private SPWeb web = null;
        private SPList list = null;
        private string itemid = string.Empty;
        private string viewname = string.Empty;
        private string lcid = string.Empty;
        private string action = string.Empty;

        // Configuration
        private ConfigurationService configuration = null;

        public ContextHelper(HttpContext context)
        {
            // setup SharePoint Context
            try
            {
                // All fields are set in order inside one try with an empty catch, so if the list
                // lookup throws (for example on a missing List GUID), Lcid is already set while
                // ItemID, ViewName and Action stay empty.
                this.http = context;
                this.web = SPContext.GetContext(http).Web;
                this.lcid = http.Request.QueryString["lcid"];
                this.list = web.Lists[new Guid(http.Request.QueryString["List"])];
                this.itemid = http.Request.QueryString["ID"];
                this.viewname = http.Request.QueryString["View"];
                this.action = http.Request.QueryString["action"];
            }
            catch
            {
            }

            // read configuration
            this.configuration = new ConfigurationService { context = this }.ReadConfig();

            // set thread current language
            if (!string.IsNullOrEmpty(lcid))
            {
                try
                {
                    // lcid is a numeric locale id, e.g. 1033 gives en-US; a value that fails to
                    // parse or map to a culture leaves both thread cultures unchanged.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(int.Parse(this.lcid));
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(int.Parse(this.lcid));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Searches lists before startlists by exact listname and takes the first match. A match
        /// from startlists gets isstartconfig set to true on that configuration object itself
        /// before it is returned. Null comes back when docconfig is null or no name matches.
        /// </summary>
        private Lists GetListConfig(ConfigurationDocument docconfig, string listname)
        {
            if (docconfig != null && docconfig.lists != null)
            {
                Lists result = docconfig.lists.Where(s => s.listname == listname).FirstOrDefault();
                if (result != null) return result;
            }

            if (docconfig != null && docconfig.startlists != null)
            {
                Lists result = docconfig.startlists.Where(s => s.listname == listname).FirstOrDefault();
                if (result != null)
                {
                    result.isstartconfig = true;
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// For example "~/img/a.png" becomes the current web URL plus "/img/a.png". Input starting
        /// with http in any case (so https too) is returned as is. "/img/a.png" and "img/a.png"
        /// both become the root web URL plus "/img/a.png". Null or empty input is returned
        /// unchanged.
        /// </summary>
        public string GetFileUrl(string baseurl)
        {
            if (!string.IsNullOrEmpty(baseurl))
            {
                string url = baseurl;

                if (url.StartsWith("~"))
                {
                    return this.Web.Url + url.Substring(1);
                }

                if (url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                {
                    return url;
                }

                if (url.StartsWith("/"))
                {
                    return this.Web.Site.RootWeb.Url + url;
                }

                return this.Web.Site.RootWeb.Url + "/" + url;
            }
            else return baseurl;
        }

        public Lists GetListConfigByList(string listname)
        {
            return GetListConfig(this.configuration.document, listname);
        }

        /// <summary>
        /// Matches the resource language against the two-letter Language, e.g. lcid 1031 matches
        /// "de". lcid is checked before Language is read because Language parses it and throws when
        /// it is empty.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            if (configuration.global != null && configuration.global.localization != null)
            {
                Localization loc = configuration.global.localization.Where(s => s.key == key).FirstOrDefault();
                if (loc != null && !string.IsNullOrEmpty(lcid))
                {
                    Resource res = loc.resources.Where(s => s.language == this.Language).FirstOrDefault();
                    if (res != null) return res.value;
                }
            }

            // return the key if localization was not found
            return key;
        }

        // accessors
        public HttpContext Http { get { return http; } }
        public SPWeb Web { get { return web; } }
        public SPList List { get { return list; } }
        public string ItemID { get { return itemid; } }
        public string ViewName { get { return viewname; } }
        public string Lcid { get { return lcid; } }
        public string Action { get { return action; } }
        public string Language { get { return new CultureInfo(int.Parse(lcid)).TwoLetterISOLanguageName; } }
        public ConfigurationService Configuration { get { return this.configuration; } }
    }
}
