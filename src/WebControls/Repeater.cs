/*
 * Subclass of Repeater that adds nothing and renders as its base does.
 */
using System.Web.UI.WebControls;

namespace Resources.WebControls
{
    public class Repeater : System.Web.UI.WebControls.Repeater
    {
    }
}
