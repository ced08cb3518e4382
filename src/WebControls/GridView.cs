/*
 * Extends GridView so that a click anywhere on a data row selects that row in the browser and can
 * also post back a Select command. When SelectOnClick is on, Render attaches an onclick to each
 * data row, writes a hidden input holding the selected index and emits a per-grid script that
 * moves the selected-row CSS class. On postback, LoadViewState takes the index from that hidden
 * input, so a selection made only on the client reaches the server; otherwise it falls back to the
 * saved index.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web;
using Resources.DataBase;
using System.Data;
using System.Web.UI;

namespace Resources.WebControls
{
    public class GridView : System.Web.UI.WebControls.GridView
    {

        #region selection
        private bool _selectonclick = false;
        public bool SelectOnClick
        {
            get
            {
                return _selectonclick;
            }
            set
            {
                _selectonclick = value;
            }
        }
        /// <summary>
        /// Name and id of the hidden input; the ClientID prefix keeps several grids on one page
        /// apart.
        /// </summary>
        private string fldSelectedIndexClientID { get { return this.ClientID + "SelectedIndex"; } }
        protected override void LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                // The slots follow SaveViewState: base state, SelectOnClick, AutoPostBackOnSelect,
                // SelectedIndex.
                object[] state = (object[])savedState;
                if (state[0] != null)
                    base.LoadViewState(state[0]);

                // The posted hidden input wins over view state, since the client script may have
                // changed the selection without any server event.
                string selectedIndex = HttpContext.Current.Request.Form[fldSelectedIndexClientID];
                if (selectedIndex != null && Validators.IsNumeric(selectedIndex))
                    SelectedIndex = System.Convert.ToInt32(selectedIndex);
                else
                {
                    // When there is neither a numeric posted value nor a saved one, the selection
                    // is cleared to -1.
                    if (state[3] != null && Validators.IsNumeric(state[3].ToString()))
                        SelectedIndex = System.Convert.ToInt32(state[3]);
                    else
                        SelectedIndex = -1;
                }
                if (state[1] != null)
                    SelectOnClick = (bool)state[1];
                if(state[2]!=null)
                    AutoPostBackOnSelect = (bool)state[2];
            }

        }
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            return new object[] { baseState, SelectOnClick, AutoPostBackOnSelect , SelectedIndex };
        }
        /// <summary>
        /// aftterclient side click  named event set by developer for performind after default client side selection operations
        /// function should be named x(itsSender) has some parameter :
        /// itsSender : originaln sender element that has rised the event
        /// </summary>
        public string AfterClientSideClick
        {
            get { return _AfterClientSideClick; }
            set { _AfterClientSideClick = value; }
        }
        /// <summary>
        /// set this to set server side row selection using all semantics in toolset
        /// </summary>
        public bool AutoPostBackOnSelect
        {
            get { return _AutoPostBackOnSelect; }
            set { _AutoPostBackOnSelect = value; }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            int selectedIndex = SelectedIndex;
            if (SelectOnClick)
            {
                // This style is added to the next tag that base.Render opens.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, "pointer");
                bool autoPostBack = AutoPostBackOnSelect;
                ClientScriptManager clientScript = (HttpContext.Current.Handler as Page).ClientScript;
                foreach (GridViewRow gvr in this.Rows)
                    if (gvr.RowType == DataControlRowType.DataRow)
                        gvr.Attributes.Add("onclick", this.ClientID + "selectGridRow(this," + gvr.RowIndex + ");"
                            + (autoPostBack ? clientScript.GetPostBackEventReference(this, "Select$" + gvr.RowIndex) : ""));
            }
            StringBuilder render = new StringBuilder();

            if (SelectOnClick)
            {
                string gvID = this.ClientID;
                // Carries the current selection into the page so LoadViewState can read it back
                // from the form.
                render.AppendLine("<input type=hidden name=" + fldSelectedIndexClientID + " id='" + fldSelectedIndexClientID + "' value='" + selectedIndex + "' />");
                render.AppendLine("<script language='javascript'>");
                // The table's rows include the header, so the index shifts by one when ShowHeader
                // is on: SelectedIndex 2 maps to rows[3].
                render.AppendLine(" var " + gvID + "oldTR = " + (selectedIndex != -1 ? ("document.getElementById('" + this.ClientID + "').rows[" + (selectedIndex + (ShowHeader ? 1 : 0)) + "]") : "null") + ";");
                // Only an index within Rows is highlighted again, half a second after load, by
                // calling the select function on that row.
                if (selectedIndex >= 0 && selectedIndex < Rows.Count)
                {
                    render.AppendLine(gvID + "oldTR.selected = true;");
                    // Odd indexes are marked as alternating rows, matching the isAlternate flag
                    // set on click.
                    render.AppendLine(gvID + "oldTR.isAlternate = " + ((selectedIndex % 2 == 1) ? "true" : "false"));
                    render.AppendLine("setTimeout('" + gvID + "selectGridRow(" + gvID + "oldTR," + selectedIndex + ")',500);");
                }
                render.AppendLine(" var " + gvID + "_FLD = document.getElementById('" + fldSelectedIndexClientID + "');");
                render.AppendLine(" function " + gvID + "selectGridRow(sender,rowIndex) {");
                render.AppendLine("   if (" + gvID + "_FLD == null)return;");
                render.AppendLine("   if (" + gvID + "oldTR != null) {");
                // The previous row loses the selected class before the clicked row gains it, so
                // only one row carries the class at a time.
                render.AppendLine("       " + gvID + "oldTR.className = " + gvID + "oldTR.className.replace('" + SelectedRowStyle.CssClass + "','');");
                render.AppendLine("       " + gvID + "_FLD.value = '';");
                render.AppendLine("       " + gvID + "oldTR.selected = false;");
                render.AppendLine("   }");
                render.AppendLine("   " + gvID + "_FLD.value = rowIndex;");
                // Removing the class before adding it keeps it from doubling on repeated clicks.
                render.AppendLine("   sender.className = sender.className.replace('" + SelectedRowStyle.CssClass + "','') +' " + SelectedRowStyle.CssClass + "';");
                render.AppendLine("   sender.selected = true;");
                render.AppendLine("   sender.isAlternate = rowIndex%2 == 1;");
                render.AppendLine("   " + gvID + "oldTR = sender;");
                if (!string.IsNullOrEmpty(AfterClientSideClick))
                    render.AppendLine(AfterClientSideClick + "(sender);");

                render.AppendLine(" }");
                render.AppendLine("</script>");
            }
            base.Render(writer);
            // The hidden input and the script are written raw after the grid markup.
            writer.InnerWriter.Write(render.ToString());
        }
        private string _AfterClientSideClick = "";
        private bool _AutoPostBackOnSelect = false;
        #endregion

    }
}
