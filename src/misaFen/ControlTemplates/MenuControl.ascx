<%@ Control Language="C#" AutoEventWireup="true" Inherits="misaFen.ControlTemplates.MenuControl" %>
<script type="text/javascript">
    // Adds the "Create PDF" submenu to the item menu of list pages: one entry per layout that
    // ContextmenuHandler names for the list, each with "Open" and "Save as".
    var misaFenMenus = {};

    // The menu JSON of a list, asked once per list and language; null when it can't be read.
    function misaFenGetMenu(web, list, lcid) {
        var key = list + "|" + lcid;
        if (!(key in misaFenMenus)) {
            var menu = null;
            try {
                var request = new XMLHttpRequest();
                request.open("GET", web + "/_layouts/misaFen/ContextmenuHandler.ashx?List=" + encodeURIComponent(list) + "&lcid=" + lcid, false);
                request.send(null);
                menu = JSON.parse(request.responseText);
            } catch (e) {
            }
            misaFenMenus[key] = menu;
        }
        return misaFenMenus[key];
    }

    // SharePoint calls this hook while it builds the item menu; false keeps its own entries.
    function Custom_AddListMenuItems(m, ctx) {
        var web = ctx.HttpRoot, list = ctx.listName, lcid = _spPageContextInfo.currentLanguage;
        var menu = misaFenGetMenu(web, list, lcid);
        if (!menu || menu.error || !menu.menulist || menu.menulist.length == 0) return false;

        var folder = CASubM(m, menu.foldername, "", menu.foldername, 1000);
        for (var i = 0; i < menu.menulist.length; i++) {
            var layout = menu.menulist[i];
            var url = web + "/_layouts/misaFen/PDFHandler.aspx?List=" + encodeURIComponent(list) + "&ID=" + currentItemID
                + "&View=" + encodeURIComponent(layout.Name).replace(/'/g, "%27") + "&lcid=" + lcid;
            var entry = CASubM(folder, layout.Text, "", layout.Text, i);
            CAMOpt(entry, menu.open, "window.open('" + url + "&action=open')", "");
            CAMOpt(entry, menu.saveas, "window.location.href='" + url + "&action=saveas'", "");
        }
        return false;
    }
</script>
