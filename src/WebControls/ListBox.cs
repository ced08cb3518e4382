/*
 * ListBox whose CSS class is set at render time from Mandatory alone.
 */
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Web.UI;

namespace Resources.WebControls
{
    public class ListBox : System.Web.UI.WebControls.ListBox
    {
        public bool Mandatory
        {
            get { return _mandatory; }
            set { _mandatory = value; }
        }
        private bool _mandatory = false;

        protected override void Render(HtmlTextWriter writer)
        {
            // Overwrites any CssClass set elsewhere: 'mandatory' when Mandatory is true, otherwise
            // 'optional'.
            CssClass = Mandatory ? "mandatory" : "optional";
            base.Render(writer);
        }
    }
}
