/*
 * Handles both halves of a card payment through an external gateway. PayRequest builds an
 * RSA-SHA1-signed HTML form that submits itself and sends the buyer to the gateway with the
 * merchant, terminal, amount, invoice and callback data. When the buyer returns,
 * RetriveEndPayRequestParams reads the references from the callback query string and posts the
 * transaction reference back through ReadPaymentResult. It then takes the first "result" element
 * of the XML reply as the response code. The three static settings feed the signature, so they
 * must be set before PayRequest runs.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Web.UI.WebControls;
using System.Web;
using System.Data;
using System.Security.Cryptography;
using System.Text;

using System.IO;
using System.Net;

namespace Resources
{
    public class BankPasargad
    {
        /// <summary>
        /// Static, so every instance shares these settings; they stay null until assigned and are
        /// passed unchanged into setSendingData.
        /// </summary>
        internal static string TerminalCode = null;
        internal static string MerchantCode = null;
        /// <summary>
        /// Must hold an RSA key in the XML form that FromXmlString accepts.
        /// </summary>
        internal static string PrivateKey = null;

        /// <summary>
        /// Returns true only when iN and tref are present and the gateway reply yields a non-empty
        /// result element. For example, iD=abc and iN=42 give RefID "abc 42" and SaleOrderID 42.
        /// The query parameter is not read.
        /// </summary>
        internal static bool RetriveEndPayRequestParams(HttpRequest request, Request.QueryString query, out string RefID, out string ResCode, out long SaleOrderID, out long SaleReferenceID, out string WarningMessage)
        {
            bool RetrieveResult = true;
            RefID = "";
            ResCode = "";
            SaleOrderID = 0;
            SaleReferenceID = 0;
            WarningMessage = "";

            string iN = request.QueryString["iN"];
            RefID = request.QueryString["iD"];
            RefID = RefID + " " + iN;
            string tref = request.QueryString["tref"];

            // The gateway is called before tref is checked. Any network exception from it is not
            // caught here and reaches the caller.
            string resultvalue = ReadPaymentResult(request);

            if (resultvalue == "")
            {
                RetrieveResult = false;
                WarningMessage = "تراکنش  انجام نشد ";
            }
            else
            {
                //---------------- Read Xml file  -------------          
                XmlDocument xd = new XmlDocument();
                try { xd.LoadXml(resultvalue); }
                catch (XmlException) { } // not XML, such as an error page: no result, so the payment is refused

                XmlNodeList valuelist = xd.GetElementsByTagName("result");

                // Stays empty when the reply did not parse or has no result element, and that
                // empty code fails the check below.
                ResCode = valuelist.Count > 0 ? valuelist[0].InnerText : "";
            }

            //بررسی داده های بازگشتی
            if (string.IsNullOrEmpty(RefID)
                    || string.IsNullOrEmpty(ResCode)
                    || string.IsNullOrEmpty(iN)
                    || tref == null)
            {
                RetrieveResult = false;
                // On failure the warning carries the response code, replacing the fixed text set
                // above.
                WarningMessage = ResCode;
            }

            //ستفاده باید باشد که خود پرداخت میشود  SqlParameter استفاده نمایید  در غیر این صورت از SaleOrderID,SaleReferenceID جهت ذخیره سازی پارامترهای
            if (RetrieveResult)
            {
                // Strips quote, semicolon and double-dash sequences, so "a'b;c" becomes "abc".
                RefID = RefID.Replace("'", "").Replace(";", "").Replace("--", "");
                ResCode = ResCode.Replace("'", "").Replace(";", "").Replace("--", "");

                // TryParse leaves 0 on non-numeric input while the method still returns true; tref
                // "x" gives SaleReferenceID 0.
                Int64.TryParse(iN, out SaleOrderID);
                Int64.TryParse(tref, out SaleReferenceID);
            }

            return RetrieveResult;
        }


        /// <summary>
        /// Result[0] is "0" on success and "-1" on failure. Result[1] holds either the timestamp
        /// and invoice number or the exception message. orderID is only read here.
        /// </summary>
        public String[] PayRequest(out string SubmitHTML, ref Int64 orderID, Int64 amount, string additionalData, string callBackUrl)
        {
            String[] Result = new String[2];
            Result[0] = "0";
            Result[1] = "";

            try
            {
                Result = WebService.setSendingData(out SubmitHTML, PrivateKey, MerchantCode, TerminalCode, amount.ToString(), callBackUrl, orderID.ToString());
            }
            catch (Exception Ex)
            {
                SubmitHTML = "";
                Result[0] = "-1";
                Result[1] = Ex.Message;
            }
            return Result;
        }


        internal static string ReadPaymentResult(HttpRequest request)
        {
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create("https://pep.shaparak.ir/CheckTransactionResult.aspx");
            // The tref value from the callback becomes the single form field of the POST body.
            string param = "invoiceUID=" + request.QueryString["tref"];
            byte[] encodedBytes = Encoding.UTF8.GetBytes(param);

            webReq.Method = "POST";
            webReq.ContentType = "application/x-www-form-urlencoded";
            // Must equal the number of bytes written below, or the request fails.
            webReq.ContentLength = encodedBytes.Length;
            Stream dataStream = webReq.GetRequestStream();
            dataStream.Write(encodedBytes, 0, encodedBytes.Length);
            dataStream.Close();

            // GetResponse throws a WebException on an error status, so only successful replies are
            // read as text.
            HttpWebResponse webRes = (HttpWebResponse)webReq.GetResponse();
            StreamReader httpWebStreamReader = new StreamReader(webRes.GetResponseStream());
            string result = httpWebStreamReader.ReadToEnd();
            webRes.Close();


            return result;
        }
        
        /// <summary>
        /// Compares case-insensitively after trimming, so " FALSE " matches; any other code gives
        /// an empty caption, and a null code throws.
        /// </summary>
        internal static string getErrorCaption(string ResCode)
        {
            if (ResCode.ToLower().Trim() == "false")
                return "کاربر از انجام تراکنش منصرف شده است";
            return "";
        }

        public static class WebService
        {
            public static string[] setSendingData(out string submitHTML, string privateKeyText, string merchantCode, string terminalCode, string amount, string redirectAddress, string invoiceNumber)
            {
                string[] Result = { "0", "" };

                #region -- variables --
                submitHTML = "";

                string action = "1003";
                // invoiceDate and timeStamp read the clock separately and can differ if a second
                // boundary passes between them. Both are signed and sent as read.
                string invoiceDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                string timeStamp = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                #endregion

                try
                {
                    #region -- Create Signature --
                    //make data signature
                    RSACryptoServiceProvider.UseMachineKeyStore = true;
                    // A malformed key makes FromXmlString throw, which the catch below turns into
                    // a "-1" result with an empty submitHTML.
                    RSACryptoServiceProvider RSACryptService = new RSACryptoServiceProvider();
                    RSACryptService.FromXmlString(privateKeyText);

                    // The field order and the # separators are part of the signed text. With
                    // merchant M, terminal T, invoice 5 and amount 1000, it starts "#M#T#5#"
                    // followed by the date, "#1000#" and the rest. The form fields below carry
                    // these same strings.
                    string dataForSign = "#" + merchantCode + "#" + terminalCode + "#" + invoiceNumber + "#" + invoiceDate + "#" + amount + "#" + redirectAddress + "#" + action + "#" + timeStamp + "#";
                    // SignData hashes the bytes with SHA-1 and signs the hash with the private
                    // key.
                    byte[] signByte = RSACryptService.SignData(Encoding.UTF8.GetBytes(dataForSign), new SHA1CryptoServiceProvider());
                    string sign = System.Convert.ToBase64String(signByte);
                    #endregion

                    #region -- build html --
                    //create HTML code

                    submitHTML = ""
                                   + "<html dir=rtl><head><title>در حال اتصال به بانک پاسارگاد</title></head><body>"
                                   + "<br/> <br/> <br/> <br/> <br/> <br/> <br/> <center><span style='font-family:tahoma;font-size:9pt;line-height:30px;'>در حال اتصال به درگاه اینترنتی بانک پاسارگاد.<br />لطفا کمی صبر کنید ...</span><br/><br/><br/></center>"
                                   + "<form method=\"post\" action=\"https://pep.shaparak.ir/gateway.aspx\" name=\"form1\" id=\"form1\">"
                                   + "<input type=\"hidden\" name=\"merchantCode\" value=\"" + merchantCode + "\" />"
                                   + "<input type=\"hidden\" name=\"terminalCode\" value=\"" + terminalCode + "\" />"
                                   + "<input type=\"hidden\" name=\"amount\" value=\"" + amount + "\" />"
                                   + "<input type=\"hidden\" name=\"redirectAddress\" value=\"" + redirectAddress + "\" />"
                                   + "<input type=\"hidden\" name=\"invoiceNumber\" value=\"" + invoiceNumber + "\" />"
                                   + "<input type=\"hidden\" name=\"invoiceDate\" value=\"" + invoiceDate + "\" />"
                                   + "<input type=\"hidden\" name=\"action\" value=\"" + action + "\" />"
                                   + "<input type=\"hidden\" name=\"sign\" value=\"" + sign + "\" />"
                                   + "<input type=\"hidden\" name=\"timeStamp\" value=\"" + timeStamp + "\" />"
                                   + "</form>"
                                   + "<script type='text/javascript'>setTimeout(function() { document.getElementById('form1').submit(); }, 100);</script>"
                                   + "</body></html>";

                    Result[0] = "0";
                    // On success the second element combines the timestamp and invoice number,
                    // separated by a space.
                    Result[1] = timeStamp + " " + invoiceNumber;
                    #endregion
                }
                catch (Exception ex)
                {
                    Result[0] = "-1";
                    Result[1] = ex.Message;
                }
                return Result;
            }
        }
    }
}
