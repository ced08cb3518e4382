/*
 * Button that keeps a 'disabled' CSS class in step with its enabled state each time it renders.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Resources.WebControls
{
    public class Button : System.Web.UI.WebControls.Button
    {
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            string s = CssClass;
            // An earlier 'disabled' is cut out first, ignoring case, so re-rendering does not add
            // a second one: 'btn disabled' on an enabled button becomes 'btn '.
            int index = s.ToLower().IndexOf("disabled");
            if (index > -1)
                s = s.Substring(0, index) + s.Substring(index + 8);
            s = Enabled && !(Attributes["disabled"] == "disabled") ? s : s + " disabled";
            CssClass = s.Replace("  ", " ");
            base.Render(writer);
        }
    }
}
