using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Resources.WebControls {
	/// <summary>
	/// این کلاس نمایندگی کلاس جعبه پیغام ها را در مسائل مبتنی بر وب بر عهد می گیرد
	/// </summary>
    public class WebMessageBox : Literal {
        public enum WebMessageBoxOptions { Error, Message, Warning }
        public WebMessageBox()
            : base() {
            // View state is off, so a message is shown only on the response in which Show was
            // called.
            EnableViewState = false;
        }
		/// <summary>
		/// دریافت پیغام کاربر و درست سازی برای نمایش در آینده
		/// </summary>
		/// <param name="Caption"></param>
		/// <param name="Message"></param>
		/// <param name="option"></param>
		public void Show(string Caption, string Message, WebMessageBoxOptions option) {
			// Quotes, backslashes and line breaks are replaced with spaces, because the message is
			// embedded inside nested JavaScript string literals. Caption and option do not affect
			// the output.
			Text = "<script>setTimeout('alert(\"" + Message.Replace("<br />", "  ").Replace("\"", " ").Replace("\\", " ").Replace("'", " ").Replace("\r", " ").Replace("\n", " ") + "\")',100);</script>";
        }
	}
}
