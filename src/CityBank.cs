/*
 * Sends a payer to a card payment gateway through an HTML form, reads the fields the gateway posts
 * back, and confirms the digital receipt with a SOAP call. PayRequest puts the static MerchantID
 * and Terminal into the form. RetriveEndPayRequestParams reads State, RefNum and TRACENO from the
 * postback. verifyTransaction passes RefNum and MerchantID to the nested WebService client.
 * getErrorCaption turns either a State text or a negative verify result into a Persian caption.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Resources
{
    /// <summary>
    /// درگاه پرداخت اینترنتی بانک شهر (پرداخت با رسید دیجیتالی)؛
    /// نشانی ها از appSettings: CityBank.WebServiceUrl و CityBank.PaymentUrl
    /// </summary>
    public class CityBank
    {
        /// <summary>
        /// Shared by every instance and read by PayRequest and verifyTransaction; they start null
        /// and nothing here assigns them.
        /// </summary>
        internal static string Terminal = null;
        internal static string MerchantID = null;

        /// <summary>
        /// The gateway posts the payer back with State ("OK" when paid), RefNum (the digital receipt)
        /// and TRACENO.
        /// </summary>
        internal static bool RetriveEndPayRequestParams(HttpRequest request, Request.QueryString query, out string RefID, out string ResCode, out long SaleReferenceID, out string WarningMessage)
        {
            WarningMessage = "";
            RefID = request.Form["RefNum"];
            ResCode = request.Form["State"];
            // A missing or non-numeric TRACENO leaves SaleReferenceID at 0 without failing the
            // method.
            long.TryParse(request.Form["TRACENO"], out SaleReferenceID);
            // Only an empty State returns false, so any failure text such as "Canceled By User"
            // still returns true and the caller must compare ResCode itself.
            if (string.IsNullOrEmpty(ResCode))
            {
                WarningMessage = "اطلاعات بازگشتی از بانک ناقص است، تراکنش انجام نشد";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order is sent with the payer; the gateway makes the receipt when the payer pays.
        /// </summary>
        public String[] PayRequest(out string SubmitHTML, ref Int64 orderID, Int64 amount, string callBackUrl)
        {
            // The address comes from the CityBank.PaymentUrl setting or the default given here;
            // ResNum carries the order id and RedirectURL names the page the payer is posted back
            // to.
            SubmitHTML = OnlineBank.GatewayForm("بانک شهر", "post", OnlineBank.GatewayAddress("CityBank.PaymentUrl", "https://fcp.shaparak.ir/_ipgw_/payment/simple/"),
                new NameValueCollection { { "Amount", amount.ToString() }, { "MID", MerchantID }, { "TerminalId", Terminal }, { "ResNum", orderID.ToString() }, { "RedirectURL", callBackUrl } });
            // The first slot is always "0" here and orderID is returned unchanged.
            return new String[] { "0", orderID.ToString() };
        }

        /// <summary>
        /// [0] and [1] are the gateway's answer: the paid amount when above zero, else an error code.
        /// </summary>
        public String[] verifyTransaction(string RefID)
        {
            try
            {
                // InvariantCulture keeps the text independent of server culture, so a paid 15000
                // gives "15000" and an error gives a code such as "-10" that getErrorCaption can
                // map.
                string result = new WebService().verifyTransaction(RefID, MerchantID).ToString(CultureInfo.InvariantCulture);
                return new String[] { result, result };
            }
            catch (Exception Ex)
            {
                // Any exception becomes "-1", which getErrorCaption also maps, with the exception
                // message in the second slot.
                return new String[] { "-1", Ex.Message };
            }
        }

        /// <summary>
        /// Values not listed, including unlisted negative codes, fall to the default and come back
        /// with the raw code appended.
        /// </summary>
        internal static string getErrorCaption(string ResCode)
        {
            switch (ResCode)
            {
                case "Canceled By User": return "کاربر از انجام تراکنش منصرف شده است";
                case "Invalid Amount": return "مبلغ نامعتبر است";
                case "Invalid Transaction": return "تراکنش نامعتبر است";
                case "Invalid Card Number": return "شماره کارت نامعتبر است";
                case "No Such Issuer": return "صادر کننده کارت یافت نشد";
                case "Expired Card Pick Up": return "تاریخ انقضای کارت گذشته است";
                case "Incorrect PIN": return "رمز کارت نادرست است";
                case "No Sufficient Funds": return "موجودی کافی نیست";
                case "Issuer Down Slm": return "سیستم صادر کننده کارت در دسترس نیست";
                case "TME Error": return "خطا در سامانه پرداخت";
                case "-1": return "خطا در پردازش اطلاعات ارسالی";
                case "-3": return "ورودی ها حاوی کاراکترهای غیرمجاز می باشند";
                case "-4": return "کلمه عبور یا کد فروشنده اشتباه است";
                case "-6": return "تراکنش قبلا برگشت داده شده است";
                case "-7": return "رسید دیجیتالی تهی است";
                case "-8": return "طول ورودی ها بیشتر از حد مجاز است";
                case "-10": return "رسید دیجیتالی نامعتبر است";
                case "-14": return "چنین تراکنشی تعریف نشده است";
                case "-16": return "خطای داخلی سیستم";
                case "-18": return "IP فروشنده نامعتبر است";
                default: return "خطا: " + ResCode;
            }
        }

        /// <summary>
        /// Client of the gateway's reference payment web service (rpc/encoded), as a web reference generates it.
        /// </summary>
        [WebServiceBinding(Name = "PaymentIFBinding", Namespace = Namespace)]
        public class WebService : SoapHttpClientProtocol
        {
            /// <summary>
            /// Used by the binding attribute and as both request and response namespace of the rpc
            /// call.
            /// </summary>
            const string Namespace = "urn:Foo";

            public WebService()
            {
                // Reads the CityBank.WebServiceUrl setting and falls back to the default address
                // given here.
                Url = OnlineBank.GatewayAddress("CityBank.WebServiceUrl", "https://fcp.shaparak.ir/ref-payment/ws/ReferencePayment");
            }

            [SoapRpcMethod("", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
            public double verifyTransaction(string String_1, string String_2)
            {
                // Invoke returns the response parts; the first one is the verify result.
                return (double)Invoke("verifyTransaction", new object[] { String_1, String_2 })[0];
            }
        }
    }
}
