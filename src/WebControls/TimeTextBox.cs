/*
 * Time entry box in HH:MM form, built on this namespace's TextBox, that stores a "__:__" mask
 * while empty. Hour and Minute read fixed positions of the text. IsValid accepts the text only if
 * TimeManager rebuilds it exactly from those two values.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Resources.WebControls {
    [ToolboxData("<{0}:TimeTextBox runat=server></{0}:TimeTextBox>")]    
    public class TimeTextBox : TextBox {
        public TimeTextBox() { Width = 50; }
        protected override void OnInit(EventArgs e) {
            // Five characters, the length of "__:__"; English language makes the box
            // left-to-right.
            MaxLength = 5;
			Text = EmptyStr;
            Language = KeyBoard.Languages.English;
            base.OnInit(e);
        }

		public int Hour { get {
			int result = 0;
			string str = Text;
			if (str.Length >= 2)
				if (Validators.IsNumeric(str.Substring(0, 2)))
					result = System.Convert.ToInt32(str.Substring(0, 2));
			// Out-of-range values fall back to 0: "25:10" gives Hour 0 and Minute 10.
			if (result > 23)
				result = 0;
			return result;
		}}
		public int Minute { get {
			int result = 0;
			string str = Text;
			if (str.Length >= 5)
				if (Validators.IsNumeric(str.Substring(3, 2)))
					result = System.Convert.ToInt32(str.Substring(3, 2));
			if (result > 59)
				result = 0;
			return result;
		}}
		public bool IsValid { get {
			string str = Text;
			if (str == "")
				return true;
			// Text that yields hour 0 and minute 0, "00:00" included, is rejected.
			if (Hour == 0 && Minute == 0) 
				return false;
			// The text must read as the time that Hour and Minute give: "25:10" or "12:5_" does not.
			return new TimeManager(Hour, Minute).ToString() == str;
		} }
		private string EmptyStr { get { return "__:__"; } }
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
		public TimeManager SelectedTime {
			get {
				// An empty box is valid and selects no time.
				if (IsValid && Text != "")
					return new TimeManager(Hour, Minute);
				else
					return null;
			}
			set {
				if (value == null)
					Text = "";
				else {
					Text = value.ToString();
				}
			}
		}
	}
}
