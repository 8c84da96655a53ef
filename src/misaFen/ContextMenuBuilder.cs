/*
 * Builds the JSON for the client's Create PDF context menu. It holds localized labels plus one
 * entry for each configuration that references the current list's title, as found by the
 * configuration service.
 */
using Microsoft.SharePoint;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace misaFen
{
    class ContextMenuBuilder : ContextBase
    {
        public string GetMenuJSON()
        {
            ContextMenu _contextmenu = new ContextMenu();
            _contextmenu.menulist = new List<ContextMenuItem>();
            _contextmenu.foldername = context.GetLocalizedString("Create PDF");
            _contextmenu.open = context.GetLocalizedString("Open");
            _contextmenu.saveas = context.GetLocalizedString("Save as");

            // Null when the configuration has not been read; the menu is then sent with an empty
            // list.
            List<string> items =context.Configuration.GetConfigNameListByKey(context.List.Title);

            if (items!=null)
            {
                foreach (string item in items)
                {
                    _contextmenu.menulist.Add(new ContextMenuItem() { Text = context.GetLocalizedString(item), Name = item });
                }
            }
            // List.Sort without a comparer uses ContextMenuItem's default comparer.
            _contextmenu.menulist.Sort();

            return JsonConvert.SerializeObject(_contextmenu);
        }

    }



    class ContextMenu{
        public string foldername { get; set; }
        public string open { get; set; }
        public string saveas { get; set; }
        public List<ContextMenuItem> menulist { get; set; }
    }

}
