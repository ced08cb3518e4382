/*
 * Hidden field that links the page to a local scanning service and picks up the scanned file the
 * service leaves on the server. Render emits a client script whose ScanDocument call asks the
 * service to scan under a GUID and writes that GUID into this field. After postback, Value holds
 * the GUID, and PrepareScannedImage finds the matching file in ~/UploadedFiles/Temp/ and loads its
 * bytes and extension. Callers then check HasFile, save the file with SaveScannedImageAs and
 * delete the temp file with RemoveTemproryIfNeeded.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Security.Principal;

namespace Resources.WebControls
{
    public class CyvadorCommunicationFramework : HiddenField
    {
        /// <summary>
        /// Reading HasFile loads the file if it is not loaded yet, which scans the temp folder.
        /// </summary>
        public bool HasFile { get { return (ScannedImage != null); } }
        private string ScannedImageTempUrl
        {
            get
            {
                // While no matching file has been found, the path stays null, so every read
                // repeats the folder scan.
                if (_scannedimagetempurl == null)
                    PrepareScannedImage();
                return _scannedimagetempurl;
            }
        }
        private string _scannedimagetempurl = null;
        private void PrepareScannedImage()
        {
            // Value must parse as a GUID; otherwise no search runs and both the image and the path
            // stay null.
            _ScannedImage = null;
            string guid = Value;
            Guid parsedGuid;
            if (!string.IsNullOrEmpty(guid) && Guid.TryParse(guid, out parsedGuid))
            {
                _scannedimagetempurl = null;
                string[] fils = Directory.GetFiles(HttpContext.Current.Server.MapPath("~/UploadedFiles/Temp/"));
                // The first file whose name contains the GUID text is taken, whatever its
                // extension.
                foreach (string s in fils)
                {
                    if (Path.GetFileName(s).Contains(guid))
                    {
                        _scannedimagetempurl = s;
                        break;
                    }
                }
                if (File.Exists(_scannedimagetempurl))
                {
                    _ScannedImage = File.ReadAllBytes(_scannedimagetempurl);
                    // FileType keeps the leading dot, for example '.jpg'.
                    FileType = _scannedimagetempurl.Substring(_scannedimagetempurl.LastIndexOf("."));
                }
            }
        }
        private byte[] _ScannedImage = null;
        public byte[] ScannedImage
        {
            get
            {
                if (_ScannedImage == null)
                    PrepareScannedImage();
                return _ScannedImage;
            }
        }
        public string WarningMessage = "";
        public bool SaveScannedImageAs(string FullPath)
        {
            // Returns false with an empty WarningMessage when there is no file, and false with the
            // exception message when the write fails.
            WarningMessage = "";
            bool result = false;
            if (HasFile)
            {
                try
                {
                    File.WriteAllBytes(FullPath, ScannedImage);
                    result = true;
                }
                catch (Exception ex)
                {
                    WarningMessage = ex.Message;
                }
            }
            return result;
        }
        /// <summary>
        /// Remove Temprory created Image in ~/UploadedFiles/Temp ...
        /// </summary>
        public void RemoveTemproryIfNeeded()
        {
            // File.Exists returns false for a null path, so nothing is deleted when no file was
            // found.
            if(File.Exists(ScannedImageTempUrl))
                File.Delete(ScannedImageTempUrl);
        }
        public string FileType = "";
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The include is registered under a key, so several instances on one page register it
            // only once.
            Page.ClientScript.RegisterClientScriptInclude("Resources_Ajax", Page.ClientScript.GetWebResourceUrl(typeof(CyvadorCommunicationFramework), "Resources.Ajax.js"));
        }
        protected override void Render(HtmlTextWriter writer)
        {
            StringBuilder script = new StringBuilder();
            script.AppendLine("<script type=\"text/javascript\">");
            script.AppendLine("document.ClientFramework = new Object();");
            // The server root is passed to the client so that ResetWebServerAddress can send it to
            // the local service.
            script.AppendLine("document.ClientFramework.WebServerRootAddress = '" + Request.ResolveUrl("~/") + "';");
            script.AppendLine("document.ClientFramework.DocumentTypes = new Object();");
            script.AppendLine("document.ClientFramework.CommunicateOrders = new Object();");
            // These identifiers are opaque command codes sent as they are to the service; the
            // ScanDocument callback compares replies with the last two.
            script.AppendLine("document.ClientFramework.CommunicateOrders.SetAddress = \"b68646fd-4964-4237-9749-f42956493225\";");
            script.AppendLine("document.ClientFramework.CommunicateOrders.OpenAndReSaveDocument = \"613d43ac-3968-48a7-962b-31f5fe78bcf5\";");
            script.AppendLine("document.ClientFramework.CommunicateOrders.ScanDocument = \"d4907b6c-ca43-4247-a64a-a680e79002a8\";");
            script.AppendLine("document.ClientFramework.CommunicateOrders.ScanDocumentCompleted = \"65fc9fff-2c7b-455b-8b57-92b9ce006d13\";");
            script.AppendLine("document.ClientFramework.CommunicateOrders.ScanDocumentCanceled = \"e5cb7559-51ba-48a6-b921-a539d8a6717c\";");

            script.AppendLine("//afd1c4c0-5c7c-4a6a-88da-4d95fea39eb6");
            script.AppendLine("//2d0d219e-1283-4a45-a82b-a35934c96304");
            script.AppendLine("function SetCommunication(order, data,callback,args) {");
            script.AppendLine("if (data && data != null)");
            script.AppendLine("order += data;");
            script.AppendLine("var dv = document.createElement('div');var communicate_ajax= new Ajax(dv,callback , args)");
            // Each request path is the command code followed by its data, appended to a fixed
            // local endpoint.
            script.AppendLine("communicate_ajax.load(\"http://localhost:60024/CyvadorCommunicationTechnology/\" + order,false);");
            script.AppendLine("}");

            script.AppendLine("document.ClientFramework.ResetWebServerAddress = function () {");
            script.AppendLine("SetCommunication(document.ClientFramework.CommunicateOrders.SetAddress, document.ClientFramework.WebServerRootAddress);");
            script.AppendLine("}");

            script.AppendLine("document.ClientFramework.OpenAndReSaveDocument = function (credential) {");
            script.AppendLine("SetCommunication(document.ClientFramework.CommunicateOrders.OpenAndReSaveDocument, credential);");
            script.AppendLine("}");

            script.AppendLine("document.ClientFramework.ScanDocument = function (guid,callback) {");
            // A reply is split at 36 characters, the length of a GUID string. The head is matched
            // against the completed or cancelled code, and the rest is passed to callback as the
            // file extension.
            script.AppendLine("SetCommunication(document.ClientFramework.CommunicateOrders.ScanDocument, guid,function(html,innerargs){var command=html.substr(0,36);var ext=html.substr(36,html.length-36);if(command == document.ClientFramework.CommunicateOrders.ScanDocumentCompleted)callback(true,ext);else if(command == document.ClientFramework.CommunicateOrders.ScanDocumentCanceled)callback(false);}, null);");
            // Storing the GUID in this field is what lets the server find the scanned file after
            // postback.
            script.AppendLine("document.getElementById('" + this.ClientID + "').value = guid;");
            script.AppendLine("}");
            script.AppendLine("</script>");
            // The hidden input is rendered first, then the raw script after it.
            base.Render(writer);
            writer.InnerWriter.Write(script.ToString());
        }
    }
}
