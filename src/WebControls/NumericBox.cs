/*
 * Numeric text box that can show digit separators: the Text setter inserts them, the Text getter
 * strips them, and NumericText turns the text into a decimal. It derives from this namespace's
 * TextBox, so that class's CSS class and Language handling also apply.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Resources.WebControls{
	public class NumericBox:TextBox{
		/// <summary>
		/// بازگشت متن تبدیل به عدد در صورت عدم امکان تبدیل ٠ بازگردانده می شود
		/// </summary>
		public decimal NumericText { get {
			string val = Text.Trim();
            if (string.IsNullOrEmpty(val))
                val = "0";
            else
				val = Text;
            // Commas are removed as well as DigitSeparator; text that still fails the numeric
            // check reads as 0.
            val = val.Replace(",", "");
            if (!Validators.IsNumeric(val)) val = "0";
			return System.Convert.ToDecimal(val);
		} }

        protected override void Render(HtmlTextWriter writer) {
            writer.AddAttribute("DigitSeparator", DigitSeparator.ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "left");
            writer.AddAttribute(HtmlTextWriterAttribute.Dir, "ltr");
			base.Render(writer);
			// Written after the input so the element with this ClientID already exists when the
			// call runs.
			writer.Write("<script type='text/javascript'>AttachNumericBoxCheckEvent('" + this.ClientID + "');</script>");
        }
		private string _DigitSeparator="";
        public string DigitSeparator{
            get{return _DigitSeparator;}
            set{_DigitSeparator = value;}
        }
        private void RegisterClientScript() {
            Page.ClientScript.RegisterClientScriptInclude("Resources_NumericTextBox", Page.ClientScript.GetWebResourceUrl(typeof(NumericBox), "Resources.NumericTextBox.js"));
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            RegisterClientScript();
        }
        public new string Text {
            set { 
                base.Text = string.IsNullOrEmpty(DigitSeparator)?value:Convert.ToSeparatedNumeric(value, DigitSeparator); 
            }
            get { 
                // Every separator is stripped on read: with ",", "1,234,567" comes back as
                // "1234567".
                return string.IsNullOrEmpty(DigitSeparator)?base.Text:base.Text.Replace(DigitSeparator, ""); 
            }
        }
    }
}
