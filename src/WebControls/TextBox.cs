/*
 * Text box that normalizes two letters on read and picks a CSS class from its state. It can also
 * set text direction, a CSS text transform and a Farsi key mapping. With Language set to Farsi,
 * OnLoad registers a client function and Render wires it to keypress, so typed keys are replaced
 * by characters from a lookup table.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Resources.WebControls {
    [ToolboxData("<{0}:TextBox runat=server></{0}:TextBox>")]
    public class TextBox : System.Web.UI.WebControls.TextBox {
        public override string Text {
            get {
                // Only reads are normalized; the setter stores the value as given. Yeh comes back
                // in its Arabic form and kaf in its Persian form, so text holding either form of
                // these letters reads back the same.
                return base.Text.Replace('ی', 'ي').Replace('ك', 'ک');
            }
            set {
                base.Text = value;
            }
        }
        private Button _defaultButton = null;
        public Button DefaultButton {
            get { return _defaultButton; }
            set { _defaultButton = value; }
        }
        private KeyBoard.Transforms _transform = KeyBoard.Transforms.Default;
        private KeyBoard.Languages _language = KeyBoard.Languages.Default;

        public KeyBoard.Transforms Transform {
            get { return _transform; }
            set { _transform = value; }
        }
        public KeyBoard.Languages Language {
            get { return _language; }
            set { _language = value; }
        }
        private void RegisterClientScript() {
			StringBuilder str = new StringBuilder("");
			str.AppendLine("function ConvertEventKeyCodeToFarsi(field,e){");
			str.AppendLine(" var key = window.event ? e.keyCode : e.which;");
			// Only codes 32 to 127 typed without Ctrl are mapped, by index key-32 into the table
			// string; key 65, for example, reads index 33. Other keys pass through unchanged.
			str.AppendLine(" if (key>31 && key<128 && e.ctrlKey == false){");
			str.AppendLine("     var fa =' !\"#$%،گ)(×+و-./0123456789:ك,=.؟@ِذ}ىُيلا÷ـ،/’د×؛َءٍف‘{ًْإ~جژچ^_پشذزيثبلاهتنمئدخحضقسفعرصطغظ<|>ّ'.charCodeAt(key-32);");
            str.AppendLine("     if (typeof field.selectionStart != 'number')");
            // Where the field has no caret position (old IE), the key code can be replaced in place.
            // Otherwise the mapped character is inserted at the caret by hand and the original
            // keypress is cancelled: current browsers can't write the key code.
            str.AppendLine("         e.keyCode=fa;");
            str.AppendLine("     else{");
			str.AppendLine("         var iStart = field.selectionStart;");
			str.AppendLine("         var newChr = String.fromCharCode(fa);");
			str.AppendLine("         field.value = field.value.substring(0, iStart) + newChr + field.value.substring(field.selectionEnd, field.value.length);");
            str.AppendLine("         field.setSelectionRange(iStart+1,iStart+1);");
            str.AppendLine("         return false;");
            str.AppendLine("     }");
            str.AppendLine(" }");
			str.AppendLine(" return true;");
			str.AppendLine("}");
			// Registered under a fixed type and key, so several Farsi boxes emit the function
			// once.
			Page.ClientScript.RegisterClientScriptBlock(typeof(TextBox), "Resources_ConvertEventKeyCodeToFarsi", string.Format("<script language='javascript'>\r\n{0}\r\n</script>", str.ToString()));
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Only Farsi boxes register the function, and Render adds the matching onkeypress
			// handler under the same condition.
			if (Language == KeyBoard.Languages.Farsi)
				RegisterClientScript();
		}
		private bool _mandatory = false;
		public bool Mandatory { get { return _mandatory; } set { _mandatory = value; } }
        protected override void Render(HtmlTextWriter writer) {
			if (ReadOnly || !Enabled)
				CssClass = "readonly";
			else
				CssClass = Mandatory ? "mandatory" : "optional";
            // The enum member name, lower-cased, becomes the CSS text-transform value; Default
            // adds no style.
            if (Transform != KeyBoard.Transforms.Default)
                writer.AddStyleAttribute("text-transform",Transform.ToString().ToLower());
            // Any Language other than English or Farsi adds no direction or alignment.
            switch (Language) {
                case KeyBoard.Languages.English:
                    writer.AddStyleAttribute("text-align", "left");
                    writer.AddStyleAttribute("direction", "ltr");
                    break;
                case KeyBoard.Languages.Farsi:
                    writer.AddStyleAttribute("text-align", "right");
                    writer.AddStyleAttribute("direction", "rtl");
                    writer.AddAttribute("onkeypress", "if(ConvertEventKeyCodeToFarsi)return ConvertEventKeyCodeToFarsi(this,event)");
                    break;
            }
            base.Render(writer);
        }
    }
}
