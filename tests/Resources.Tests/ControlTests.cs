/*
 * Renders the library's web controls inside real ASP.NET pages and checks the exact markup,
 * scripts and values they produce. Each page comes from a static factory that WebHost.Instance.Run
 * calls inside the hosted application. A postback reruns the same factory with a form that
 * WebHost.PostBack builds from the previous response, so state reaches the new page through view
 * state. Work that needs a live request, such as binding, showing a message or reading posted scan
 * fields, is done in Load handlers attached by the factories. Controls that need no request, such
 * as the date, time and numeric boxes, are tested directly on new instances.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Resources.PersianTools;
using Resources.WebControls;
using Xunit;

namespace Resources.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Every control goes inside one HtmlForm with ID "form", because ASP.NET throws when input
        /// controls render outside a server form. GridTests reuses this helper, which is why it is
        /// internal.
        /// </summary>
        internal static Page PageWith(params Control[] controls)
        {
            Page page = new Page();
            HtmlForm form = new HtmlForm { ID = "form" };
            page.Controls.Add(form);
            foreach (Control control in controls)
                form.Controls.Add(control);
            return page;
        }

        /// <summary>
        /// Three boxes cover the Farsi keyboard, a CSS text transform together with read-only
        /// state, and grouped digits. The test matches their rendered attributes exactly, so any
        /// change in attribute order breaks it.
        /// </summary>
        static Page TextBoxes()
        {
            return PageWith(
                new TextBox { ID = "farsi", Language = KeyBoard.Languages.Farsi, Mandatory = true },
                new TextBox { ID = "upper", Transform = KeyBoard.Transforms.Uppercase, ReadOnly = true },
                new NumericBox { ID = "amount", DigitSeparator = ",", Text = "1234567" });
        }

        [Fact]
        public void TextBoxesRenderKeyboardAndState()
        {
            // A null form makes the request a GET.
            string html = WebHost.Instance.Run(TextBoxes, null);
            Assert.Contains("function ConvertEventKeyCodeToFarsi(field,e){", html);
            // The Farsi box gets the keypress hook, the "mandatory" class from Mandatory, and a
            // right-to-left style.
            Assert.Contains("<input onkeypress=\"if(ConvertEventKeyCodeToFarsi)return ConvertEventKeyCodeToFarsi(this,event)\" type=\"text\" name=\"farsi\" id=\"farsi\" class=\"mandatory\" style=\"text-align:right;direction:rtl;\" />", html);
            Assert.Contains("name=\"upper\" id=\"upper\" class=\"readonly\" style=\"text-transform:uppercase;\"", html);
            // Text "1234567" with separator "," renders grouped in threes as "1,234,567". A
            // startup call then attaches the numeric check to the box by its ID.
            Assert.Contains("<input DigitSeparator=\",\" dir=\"ltr\" type=\"text\" value=\"1,234,567\" name=\"amount\"", html);
            Assert.Contains("AttachNumericBoxCheckEvent('amount');", html);
        }

        [Fact]
        public void NumericBoxReadsDigitsWithoutSeparators()
        {
            NumericBox box = new NumericBox { DigitSeparator = "," };
            box.Text = "-1234.5";
            // Text comes back as it was set, and NumericText parses it to a decimal. Text that is
            // not a number, such as "abc", yields 0 instead of throwing.
            Assert.Equal("-1234.5", box.Text);
            Assert.Equal(-1234.5m, box.NumericText);
            box.Text = "abc";
            Assert.Equal(0m, box.NumericText);
        }

        [Fact]
        public void TimeBoxKeepsTheSelectedTime()
        {
            TimeTextBox box = new TimeTextBox();
            box.SelectedTime = new TimeManager(9, 5);
            // A TimeManager of 9 and 5 shows as the two-digit form "09:05".
            Assert.Equal("09:05", box.Text);
            Assert.Equal("09:05", box.SelectedTime.ToString());

            box.SelectedTime = null;
            Assert.Equal("", box.Text);
            Assert.Null(box.SelectedTime);
            // An hour of 25 leaves Hour at 0 and no selected time. The test also expects "00:00"
            // to read as no selected time.
            box.Text = "25:10";
            Assert.Equal(0, box.Hour);
            Assert.Null(box.SelectedTime);
            box.Text = "00:00";
            Assert.Null(box.SelectedTime);
        }

        [Fact]
        public void PersianDateBoxKeepsTheSelectedDate()
        {
            DateTextBox box = new DateTextBox();
            // The default calendar is Persian: 20 March 2024 is 1 Farvardin 1403, written
            // year/month/day.
            box.SelectedDateTime = new DateTime(2024, 3, 20);
            Assert.Equal("1403/01/01", box.Text);
            Assert.Equal(new DateTime(2024, 3, 20), box.SelectedDateTime);

            box.Text = "1403/12/31";
            // Text the box rejects makes IsValid false and SelectedDateTime null. Setting null
            // afterwards restores validity and empties the text.
            Assert.False(box.IsValid);
            Assert.Null(box.SelectedDateTime);
            box.SelectedDateTime = null;
            Assert.True(box.IsValid);
            Assert.Equal("", box.Text);
        }

        /// <summary>
        /// One page holds a bound drop-down, an empty read-only drop-down, a list box, a check box,
        /// a repeater, a disabled button, a styled literal and a message box. The cities table and
        /// the message are both applied in Load.
        /// </summary>
        static Page Lists()
        {
            DataTable cities = new DataTable();
            cities.Columns.Add("Name");
            cities.Columns.Add("Code");
            cities.Rows.Add("Tehran", "21");
            cities.Rows.Add("Shiraz", "71");
            // AppendPleaseSelectText puts PleaseSelectText before the bound rows as the first
            // option, using the same string for its text and its value.
            DropDownList city = new DropDownList { ID = "city", DataTextField = "Name", DataValueField = "Code", AppendPleaseSelectText = true, PleaseSelectText = "انتخاب کنید", Mandatory = true };
            Repeater repeater = new Repeater { ID = "repeater", DataSource = new[] { "a", "b" }, ItemTemplate = new ItemTemplate() };
            // The repeater is bound before the page runs, so its items come from the template
            // below and not from any request.
            repeater.DataBind();
            WebMessageBox message = new WebMessageBox { ID = "message" };
            Page page = PageWith(city, new DropDownList { ID = "empty", ReadOnly = true }, new ListBox { ID = "list" }, new CheckBox { ID = "check", Text = "ok" },
                repeater, new Button { ID = "save", Enabled = false, CssClass = "big" }, new Literal { ID = "note", CssClass = "hint", Text = "note" }, message);
            page.Load += delegate
            {
                city.Refresh(cities);
                message.Show("", "It's \"done\"", WebMessageBox.WebMessageBoxOptions.Message);
            };
            return page;
        }

        /// <summary>
        /// Writes each data item in brackets, so binding "a" and "b" renders "[a][b]". The cast
        /// requires the repeater to pass the framework's RepeaterItem as the container.
        /// </summary>
        class ItemTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                LiteralControl item = new LiteralControl();
                // The text is set during DataBinding, when the container's DataItem is available.
                item.DataBinding += delegate { item.Text = "[" + ((System.Web.UI.WebControls.RepeaterItem)container).DataItem + "]"; };
                container.Controls.Add(item);
            }
        }

        [Fact]
        public void ListsButtonsAndMessagesRender()
        {
            string html = WebHost.Instance.Run(Lists, null);
            // Options render on separate lines. Removing "\r" lets one expected string with "\n\t"
            // match on either line ending.
            Assert.Contains("<select name=\"city\" id=\"city\" class=\"mandatory\">\n\t<option value=\"انتخاب کنید\">انتخاب کنید</option>\n\t<option value=\"21\">Tehran</option>", html.Replace("\r", ""));
            Assert.Contains("<select name=\"empty\" id=\"empty\" class=\"readonly\">", html);
            // A list box with neither Mandatory nor ReadOnly set gets the class "optional".
            Assert.Contains("id=\"list\" class=\"optional\">", html);
            Assert.Contains("<input id=\"check\" type=\"checkbox\" name=\"check\" /><label for=\"check\">ok</label>", html);
            Assert.Contains("[a][b]", html);
            // A disabled button keeps its own CssClass and gets "disabled" appended to it.
            Assert.Contains("disabled=\"disabled\" id=\"save\" class=\"big disabled\"", html);
            Assert.Contains("<span class=\"hint\">note</span>", html);
            // The test expects the apostrophe and both double quotes in the message to become
            // spaces inside the alert script.
            Assert.Contains("<script>setTimeout('alert(\"It s  done \")',100);</script>", html);
        }
    
        static Page Scanner()
        {
            CyvadorCommunicationFramework scan = new CyvadorCommunicationFramework { ID = "scan" };
            // This is the framework's Literal, named in full because the unqualified Literal here
            // is the library's own control.
            System.Web.UI.WebControls.Literal result = new System.Web.UI.WebControls.Literal();
            Page page = PageWith(scan, result);
            page.Load += delegate
            {
                if (page.IsPostBack)
                {
                    // The string joins a bool, a string and a bool. A found PNG gives
                    // "[True.pngTrue]"; an unknown GUID gives "[FalseFalse]", because the empty
                    // file type adds nothing.
                    result.Text = "[" + scan.HasFile + scan.FileType + scan.SaveScannedImageAs(page.Server.MapPath("~/saved.png")) + "]";
                    scan.RemoveTemproryIfNeeded();
                }
            };
            return page;
        }

        [Fact]
        public void ScannerBridgeTalksToTheAgentAndReadsTheScannedFile()
        {
            string html = WebHost.Instance.Run(Scanner, null);
            // The first GET checks three things: the root address '/', the agent URL on localhost
            // port 60024, and the script that writes the returned guid into the hidden 'scan'
            // field.
            Assert.Contains("document.ClientFramework.WebServerRootAddress = '/';", html);
            Assert.Contains("communicate_ajax.load(\"http://localhost:60024/CyvadorCommunicationTechnology/\" + order,false);", html);
            Assert.Contains("document.getElementById('scan').value = guid;", html);

            string guid = Guid.NewGuid().ToString();
            string temp = Path.Combine(WebHost.Site, "UploadedFiles", "Temp");
            Directory.CreateDirectory(temp);
            // Writes a three-byte file named after a fresh GUID with a .png extension into the
            // site's UploadedFiles/Temp folder. This is the file the postback is expected to find.
            File.WriteAllBytes(Path.Combine(temp, guid + ".png"), new byte[] { 1, 2, 3 });

            // Posts the GUID as field "scan", together with the view state of the first page.
            html = WebHost.Instance.Run(Scanner, WebHost.PostBack(html, "scan=" + guid));
            Assert.Contains("[True.pngTrue]", html);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(WebHost.Site, "saved.png")));
            // RemoveTemproryIfNeeded is expected to leave the temp folder empty.
            Assert.Empty(Directory.GetFiles(temp));

            html = WebHost.Instance.Run(Scanner, WebHost.PostBack(html, "scan=" + Guid.NewGuid()));
            Assert.Contains("[FalseFalse]", html);
        }
    
        [Fact]
        public void GregorianDateBoxKeepsTheSelectedDate()
        {
            // With the Gregorian type the date is written unchanged, as year/month/day.
            DateTextBox box = new DateTextBox { DateType = DateTypes.Gregorian };
            box.SelectedDateTime = new DateTime(2024, 12, 31);
            Assert.Equal("2024/12/31", box.Text);
            Assert.True(box.IsValid);
            Assert.Equal(new DateTime(2024, 12, 31), box.SelectedDateTime);
        }

        static Page ClientFiles()
        {
            // One control of each kind that asks for client files. Only the resource links they
            // place in the page are inspected.
            return PageWith(new NumericBox { ID = "amount" }, new DateTextBox { ID = "date" }, new CyvadorCommunicationFramework { ID = "scan" });
        }

        [Fact]
        public void ClientFilesThatControlsAskForAreServed()
        {
            string html = WebHost.Instance.Run(ClientFiles, null);
            StringBuilder served = new StringBuilder();
            // Each WebResource.axd link is fetched through the application's own handlers. "&amp;"
            // is unescaped because the query was read out of HTML.
            foreach (Match url in Regex.Matches(html, "/WebResource.axd\\?([^\"]+)"))
            {
                string contentType;
                string body = WebHost.Instance.Get("WebResource.axd", url.Groups[1].Value.Replace("&amp;", "&"), out contentType);
                // PNG bodies are binary, so only their content type is recorded.
                served.Append("[" + contentType + "]" + (contentType == "image/png" ? "" : body));
            }
            string files = served.ToString();
            Assert.Contains("[text/javascript]// NumericBox", files);
            Assert.Contains("function AttachNumericBoxCheckEvent(id)", files);
            foreach (string function in new[] { "DateTextBox_OnFocus(box, showCalendar)", "DateTextBox_KeyPressed(box, e)", "DateTextBox_Validate(box, e)", "DateTextBox_ShowCalendar(box, position)" })
                Assert.Contains("function " + function, files);
            // One served resource is an HTML document and another is an image/png.
            Assert.Contains("[text/html]<!DOCTYPE html>", files);
            Assert.Contains("[image/png]", files);
            Assert.Contains("function Ajax(element, callback, args)", files);
        }
    }
}
