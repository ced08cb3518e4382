/*
 * Fills a drop-down list from a database table. GetDataSource builds a column list from
 * DataTextField and DataValueField and selects those columns from TableName, with the optional
 * filter and sort. Refresh binds the resulting table. Fill sets the field and table names and
 * refreshes in one call.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Resources.WebControls {
	[DefaultProperty("DataSource")]
	[ToolboxData("<{0}:DropDownList runat=server></{0}:DropDownList>")]
	public class DropDownList : System.Web.UI.WebControls.DropDownList {
    private string _errormessage;
    private string _connectionstring;
    private string _tableName;
    private string _wherecondition;
    private string _sort;
    private string _pleaseselecttext;

    public bool DistinctMode{get{return _distinctmode;}set{_distinctmode=value;}}
    public bool Mandatory { get { return _mandatory; } set { _mandatory = value; } }
    public string ErrorMessage { get { return _errormessage; } set { _errormessage = value; } }
    public string ConnectionString { get { return _connectionstring; } set { _connectionstring = value; } }
    public string TableName { get { return _tableName; } set { _tableName = value; } }
    public string WhereCondition { get { return _wherecondition; } set { _wherecondition = value; } }
    public string Sort { get { return _sort; } set { _sort = value; } }
    public bool AppendPleaseSelectText { get { return _appendpleaseselecttext; } set { _appendpleaseselecttext = value; } }
		private bool _distinctmode=false;
		private bool _mandatory=false;
    private bool _appendpleaseselecttext=false;
    public string PleaseSelectText { get { return _pleaseselecttext; } set { _pleaseselecttext = value; } } 
		/// <summary>
		/// بازیابی مجدد اطلاعات مورد نظر
		/// </summary>
		public void Refresh() {
			// Opens a new DataBase.Engine with ConnectionString and queries on each call.
			Refresh(GetDataSource());
		}

		/// <summary>
		/// بازیابی مجدد اطلاعات مورد نظر
		/// </summary>
		public void Refresh(DataTable DataSource) {
			this.DataSource = DataSource;
			// A null table, which GetDataSource returns when no field is set, empties the list
			// instead of binding.
			if (this.DataSource != null) {
				this.DataBind();
        // Inserted after DataBind, which replaces the items, so the prompt ends up first; as a
        // plain string item its value equals its text.
        if (AppendPleaseSelectText)
          this.Items.Insert(0, PleaseSelectText);
			}
			else
				this.Items.Clear();
		}

		/// <summary>
		/// بازیابی اطلاعات مورد استفاده از پایگاه داده
		/// </summary>
		/// <returns></returns>
    public DataTable GetDataSource() {
        DataBase.Engine DB = new DataBase.Engine(ConnectionString);
        DB.ApplyOrderOnSelect = false;

        string fld = "";
        string txt = DataTextField.Trim().ToLower();
        string val = DataValueField.Trim().ToLower();
        // A column named by both fields is selected once. Example: "Name" and "ID" give "name,id";
        // "Code" and "code" give "code"; with DistinctMode on, the list becomes " Distinct
        // name,id".
        if (txt == val)
            val = "";
        if (!string.IsNullOrEmpty(txt))
            fld = txt;
        if (!string.IsNullOrEmpty(val))
            fld += (string.IsNullOrEmpty(fld) ? "" : ",") + val;
        // With neither field set, no query runs and null is returned.
        if (string.IsNullOrEmpty(fld))
            return null;

        return DB.SelectData(TableName, (DistinctMode ? " Distinct " : "") + fld, WhereCondition, Sort);
    }

		/// <summary>
		/// بازیابی اطلاعات مورد استفاده از پایگاه داده
		/// </summary>
		/// <returns></returns>
		public void Fill(string tableName, string Text, string Value, string whereCondition) {
			DataTextField = Text;
			DataValueField = Value;
			TableName = tableName;
			WhereCondition = whereCondition;
			Refresh();
		}

		private bool _readonly=false;
		/// <summary>
		/// Only Render reads this flag, and only to choose the CSS class.
		/// </summary>
		public bool ReadOnly{get{return _readonly;}set{_readonly=value;}}

		protected override void Render(HtmlTextWriter writer) {
			// Read-only takes precedence over disabled, and each gets its own class.
			if (ReadOnly)
				CssClass = "readonly";
			else if (!Enabled)
				CssClass = "disabled";
			else
				CssClass = Mandatory ? "mandatory" : "optional";
			base.Render(writer);
		}
	}
}
