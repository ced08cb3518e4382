/*
 * Literal that can carry a CSS class, which the base Literal cannot, by wrapping its text in a
 * span.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Resources.WebControls
{
    public class Literal:System.Web.UI.WebControls.Literal
    {
        private string _cssclass = "";
        public string CssClass
        {
            get { return _cssclass; }
            set { _cssclass = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Without a class, the text is written bare, with no span around it.
            if (string.IsNullOrEmpty(CssClass))
                base.Render(writer);
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                base.Render(writer);
                writer.RenderEndTag();
            }
        }
}
}
