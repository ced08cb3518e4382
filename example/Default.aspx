<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.IO" %>
<script runat="server">
    // One page that uses each control of Resources.WebControls once.
    static DataTable People()
    {
        DataTable people = new DataTable();
        people.Columns.Add("Id", typeof(int));
        people.Columns.Add("Name");
        for (int i = 1; i <= 32; i++)
            people.Rows.Add(i, "Person " + i);
        return people;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Directory.CreateDirectory(Server.MapPath("~/UploadedFiles/Temp"));
        if (!IsPostBack)
        {
            DataTable cities = new DataTable();
            cities.Columns.Add("Name");
            cities.Columns.Add("Code");
            cities.Rows.Add("Tehran", "21");
            cities.Rows.Add("Shiraz", "71");
            city.Refresh(cities);
            colors.Items.Add("Red");
            colors.Items.Add("Green");
            days.DataSource = new[] { "Saturday", "Sunday", "Monday" };
            days.DataBind();
            date.SelectedDateTime = DateTime.Today;
            time.SelectedTime = new Resources.TimeManager(DateTime.Now.Hour, DateTime.Now.Minute);
        }
        if (Request.Form["__EVENTTARGET"] == scan.UniqueID)
        {
            if (scan.HasFile && scan.SaveScannedImageAs(Server.MapPath("~/UploadedFiles/" + scan.Value + scan.FileType)))
            {
                scanResult.Text = "Scanned and saved as UploadedFiles/" + scan.Value + scan.FileType;
                scan.RemoveTemproryIfNeeded();
            }
            else
                scanResult.Text = "No scanned file " + scan.WarningMessage;
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        grid.DataSource = pager.GetPagedDataSource(People(), true);
        grid.DataBind();
    }

    protected void show_Click(object sender, EventArgs e)
    {
        summary.Text = "Name: " + name.Text + ", amount: " + amount.NumericText + ", date: " + date.SelectedDateTime
            + ", time: " + time.SelectedTime + ", city: " + city.SelectedValue + ", agreed: " + agree.Checked;
        message.Show("Resources", summary.Text, Resources.WebControls.WebMessageBox.WebMessageBoxOptions.Message);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Resources example</title>
    <style type="text/css">
        .mandatory { background: #ffe; } .readonly, .disabled { color: #888; } .invalid { border-color: red; }
        .picked { background: #36c; color: #fff; } .note { color: #060; }
    </style>
</head>
<body>
<form id="form" runat="server">
    <p>Name (Farsi keyboard): <res:TextBox ID="name" runat="server" Language="Farsi" Mandatory="true" /></p>
    <p>Amount: <res:NumericBox ID="amount" runat="server" DigitSeparator="," /></p>
    <p>Date: <res:DateTextBox ID="date" runat="server" /> Time: <res:TimeTextBox ID="time" runat="server" /></p>
    <p>City: <res:DropDownList ID="city" runat="server" DataTextField="Name" DataValueField="Code" AppendPleaseSelectText="true" PleaseSelectText="Please select" /></p>
    <p>Colors: <res:ListBox ID="colors" runat="server" /></p>
    <p><res:CheckBox ID="agree" runat="server" Text="I agree" /></p>
    <ul><res:Repeater ID="days" runat="server"><ItemTemplate><li><%# Container.DataItem %></li></ItemTemplate></res:Repeater></ul>
    <p><res:Button ID="show" runat="server" Text="Show" OnClick="show_Click" /> <res:Literal ID="summary" runat="server" CssClass="note" /></p>
    <res:WebMessageBox ID="message" runat="server" />

    <res:GridView ID="grid" runat="server" SelectOnClick="true" AutoPostBackOnSelect="true" SelectedRowStyle-CssClass="picked" />
    <res:CollectionPager ID="pager" runat="server" PageSize="10" />

    <p>
        <res:CyvadorCommunicationFramework ID="scan" runat="server" />
        <input type="button" value="Scan" onclick="Scan()" /> <asp:Literal ID="scanResult" runat="server" />
    </p>
    <script type="text/javascript">
        function Scan() {
            document.ClientFramework.ResetWebServerAddress();
            // The agent answers before ScanDocument stores the GUID in the field, so the postback waits a moment.
            document.ClientFramework.ScanDocument('<%= Guid.NewGuid() %>', function (completed, extension) {
                setTimeout(function () { <%= ClientScript.GetPostBackEventReference(scan, "") %>; }, 0);
            });
        }
    </script>
</form>
</body>
</html>
