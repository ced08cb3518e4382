/*
 * Date entry box that keeps a fixed mask as its stored text while empty and wraps itself in a
 * one-row table with an optional calendar button. Text hides the base property and turns the mask
 * into an empty string. IsValid, SelectedDateTime and the two date-string properties each parse
 * that text through PersianDate. Render attaches the client handlers, and OnLoad registers the
 * script file that defines them.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Resources.PersianTools;

namespace Resources.WebControls {
    [ToolboxData("<{0}:DateTextBox runat=server></{0}:DateTextBox>")]
    public class DateTextBox : System.Web.UI.WebControls.TextBox {
		PersianDate persianDate;
		private string EmptyStr { get { return "____/__/__"; } }
        public CalendarPositions CalendarPosition = CalendarPositions.Bottom;
        public DateTextBox() {
			Text = EmptyStr;
			Width = 90;
		}

		protected override void OnInit(EventArgs e) {
			// Ten characters, the length of the empty mask "____/__/__".
			MaxLength = 10;
			base.OnInit(e);
		}

		/// <summary>
		/// Declared with new, so only code holding a DateTextBox reference sees the mask as "";
		/// code reaching the box through the base TextBox type still reads the mask.
		/// </summary>
		public new string Text {
			get {
				return (base.Text == EmptyStr) ? "" : base.Text;
			}
			internal set {
				if (value == "")
					base.Text = EmptyStr;
				else
					base.Text = value;
			}
		}

		public bool IsValid {
			get {
				// An empty box counts as valid; Mandatory is not checked here and only picks a CSS
				// class in Render.
				if (Text == "")
					return true;
				// Parses with the current DateType and overwrites the shared persianDate field,
				// which SelectedDateTime also writes.
				persianDate = new PersianDate(Text, DateType);
				return persianDate.IsValid;
			}
		}
		private DateTypes _datetype=DateTypes.Persian;
		public DateTypes DateType{get{return _datetype;}set{_datetype=value;}}
        public DateTime? SelectedDateTime {
            get {
                if (IsValid && Text != "") {
                    persianDate = new PersianDate(Text, DateType);
                    return persianDate.BaseDateTime;
                }
                else
                    return null;
            }
            set {
                if (value == null)
                    Text = "";
				else {
					persianDate = new PersianDate(value.Value, DateType);
					Text = persianDate.YMD;
				}
                    
            }
        }
		public string PersianDateStr { get {
			// Always reads the text as a Persian date, whatever DateType is; GregorianDateStr
			// below does the same with the Gregorian type.
			PersianDate PDate = new PersianDate(Text, DateTypes.Persian);
			return PDate.YMD;
		}}
		public string GregorianDateStr { get {
			PersianDate PDate = new PersianDate(Text, DateTypes.Gregorian);
			return PDate.YMD;
		}}

		private bool _mandatory=false;
		public bool Mandatory{get{return _mandatory;}set{_mandatory=value;}}
        protected override void Render(HtmlTextWriter writer) {
			if (ReadOnly || !Enabled)
				CssClass = "readonly";
			else
				CssClass = Mandatory ? "mandatory" : "optional";
            Attributes["autocomplete"] = "off";
			Attributes["onfocus"] = "DateTextBox_OnFocus(this)";
			Attributes["onclick"] = "DateTextBox_OnFocus(this,true)";
			Attributes["onkeydown"] = "return DateTextBox_KeyPressed(this,event)";
			Attributes["onblur"] = "DateTextBox_Validate(this,event)";
			Attributes["calendarFormUrl"] = Page.ClientScript.GetWebResourceUrl(typeof(DateTextBox), "Resources.DateTextBoxCalendar.htm");

			// Queued on the writer, so they apply to the next tag opened, the input that
			// base.Render writes, not to the table markup written directly.
			writer.AddStyleAttribute(HtmlTextWriterStyle.Direction, "ltr");
			writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "left");
			writer.Write("<table border=0 rulls='all' cellspacing='0' cellpadding='0' width='1%'><tr valign=middle style='padding:0px;margin:0px;border:none'><td style='padding:0px;margin:0px;border:none'>");
            base.Render(writer);
			writer.Write("</td>");
			string url = Page.ClientScript.GetWebResourceUrl(typeof(DateTextBox), "Resources.calbtn.png");
			// Disabled or read-only boxes get no calendar button; the link finds the input by
			// ClientID and tabindex -1 keeps it out of the tab order.
			if (Enabled && !ReadOnly) {
				string id = ClientID;
				writer.Write("<td style='padding:0px;margin:0px;border:none'><a style='display:block;border:none;outline:none' href=\"javascript:void(0)\" onclick=\"this.calTXT = document.getElementById('" + id + "');if(this.calTXT.disabled == false)DateTextBox_ShowCalendar(this.calTXT,'" + CalendarPosition.ToString().ToLower() + "'); return false;\" tabindex=\"-1\"><img style='border:none;' name=\"popcal\" align=\"middle\" src=\"" + url + "\" border=0 alt=\"انتخاب از تقویم\"/></a></td>");
			}
			writer.Write("</tr></table>");
		}
		private void RegisterClientScript() {
            Page.ClientScript.RegisterClientScriptInclude("Resources_DateTextBox", Page.ClientScript.GetWebResourceUrl(typeof(DateTextBox), "Resources.DateTextBox.js"));
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
            RegisterClientScript();
        }
        public enum CalendarPositions {
            Top, Bottom
        }
    }
}
