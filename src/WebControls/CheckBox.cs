/*
 * Subclass of CheckBox that adds nothing and renders as its base does.
 */
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Resources.WebControls
{
    public class CheckBox : System.Web.UI.WebControls.CheckBox
    {
    }
}
