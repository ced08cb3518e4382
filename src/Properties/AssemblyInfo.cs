using System.Runtime.CompilerServices;
using System.Web.UI;

[assembly: InternalsVisibleTo("Resources.Tests")]

// Client files of the web controls, embedded from WebControls/Client.
[assembly: WebResource("Resources.NumericTextBox.js", "text/javascript")]
[assembly: WebResource("Resources.DateTextBox.js", "text/javascript")]
[assembly: WebResource("Resources.DateTextBoxCalendar.htm", "text/html")]
[assembly: WebResource("Resources.calbtn.png", "image/png")]
[assembly: WebResource("Resources.Ajax.js", "text/javascript")]
