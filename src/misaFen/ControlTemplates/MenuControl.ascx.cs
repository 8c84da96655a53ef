/*
 * Code-behind for a user control with no server-side logic of its own.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace misaFen.ControlTemplates
{
    public class MenuControl : UserControl
    {
    }
}
