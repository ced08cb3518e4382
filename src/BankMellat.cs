/*
 * Connects the site to the Mellat payment gateway's SOAP service. bpPayRequest opens a payment
 * and, on code "0", builds the HTML form that sends the payer to the payment page with the
 * returned RefId. RetriveEndPayRequestParams reads what the gateway posts back, and
 * bpVerifyRequest, bpInquiryRequest, bpSettleRequest and bpReversalRequest then act on that sale.
 * Each of the five web calls passes the static terminal id, user name and password, builds a new
 * nested WebService client, and goes through Call for its string array.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// درگاه پرداخت اینترنتی بانک ملت (به پرداخت ملت)؛
    /// نشانی ها از appSettings: BankMellat.WebServiceUrl و BankMellat.PaymentUrl
    /// </summary>
    public class BankMellat
    {
        /// <summary>
        /// Credentials shared by every instance and thread. They default to 0 and null and are sent
        /// unchanged on each web call, so callers assign them before the first request.
        /// </summary>
        internal static long terminalID = 0;
        internal static string userName = null;
        internal static string userPassword = null;

        /// <summary>
        /// Reads the postback from the posted form. RefId and ResCode are required: if either is
        /// missing or empty, the method returns false with a warning and both ids stay 0. A
        /// non-zero ResCode still returns true and is left for the caller to judge. Example:
        /// RefId=AB12, ResCode=17, SaleOrderId=5 gives true with SaleOrderID 5.
        /// </summary>
        internal static bool RetriveEndPayRequestParams(HttpRequest request, Request.QueryString query, out string RefID, out string ResCode, out long SaleOrderID, out long SaleReferenceID, out string WarningMessage)
        {
            WarningMessage = "";
            SaleOrderID = 0;
            SaleReferenceID = 0;
            RefID = request.Form["RefId"];
            ResCode = request.Form["ResCode"];

            if (string.IsNullOrEmpty(RefID) || string.IsNullOrEmpty(ResCode))
            {
                WarningMessage = "اطلاعات بازگشتی از بانک ناقص است، تراکنش انجام نشد";
                return false;
            }
            // TryParse writes 0 when a value is absent or not numeric, so its result is ignored
            // and the method still returns true.
            long.TryParse(request.Form["SaleOrderId"], out SaleOrderID);
            long.TryParse(request.Form["SaleReferenceId"], out SaleReferenceID);
            return true;
        }

        /// <summary>
        /// Returns the gateway's reply array. The order id is passed by reference, but this method
        /// leaves it unchanged. SubmitHTML stays empty unless the reply code is "0".
        /// </summary>
        public String[] bpPayRequest(out string SubmitHTML, ref Int64 orderID, Int64 amount, string additionalData, string callBackUrl)
        {
            SubmitHTML = "";
            // A ref parameter cannot be captured by a lambda, so the order id is copied to a local
            // first.
            long order = orderID;
            // Local date and time are sent as yyyyMMdd and HHmmss from two separate DateTime.Now
            // reads, and the payer id is always 0.
            string[] Result = Call(() => new WebService().bpPayRequest(terminalID, userName, userPassword, order, amount,
                DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"), additionalData, callBackUrl, 0));
            // Result[1] is used as the RefId only on code "0". The form posts it to the address
            // GatewayAddress resolves for the BankMellat.PaymentUrl key, with the startpay address
            // given as default.
            if (Result[0] == "0")
                SubmitHTML = OnlineBank.GatewayForm("بانک ملت", "post", OnlineBank.GatewayAddress("BankMellat.PaymentUrl", "https://bpm.shaparak.ir/pgwchannel/startpay.mellat"),
                    new NameValueCollection { { "RefId", Result[1] } });
            return Result;
        }

        /// <summary>
        /// Confirms a sale after the payer returns. The tests expect code 42 when the sale
        /// reference was never paid and "0" once it has been.
        /// </summary>
        public String[] bpVerifyRequest(long orderID, long saleOrderID, long saleReferenceID)
        {
            return Call(() => new WebService().bpVerifyRequest(terminalID, userName, userPassword, orderID, saleOrderID, saleReferenceID));
        }

        /// <summary>
        /// Queries the sale with the same three ids that verification uses.
        /// </summary>
        public String[] bpInquiryRequest(long orderID, long saleOrderID, long saleReferenceID)
        {
            return Call(() => new WebService().bpInquiryRequest(terminalID, userName, userPassword, orderID, saleOrderID, saleReferenceID));
        }

        /// <summary>
        /// Settles the sale; in the tests it follows a successful verify.
        /// </summary>
        public String[] bpSettleRequest(long orderID, long saleOrderID, long saleReferenceID)
        {
            return Call(() => new WebService().bpSettleRequest(terminalID, userName, userPassword, orderID, saleOrderID, saleReferenceID));
        }

        /// <summary>
        /// Reverses the sale; the tests expect code 45 once it has already been settled.
        /// </summary>
        public String[] bpReversalRequest(long orderID, long saleOrderID, long saleReferenceID)
        {
            return Call(() => new WebService().bpReversalRequest(terminalID, userName, userPassword, orderID, saleOrderID, saleReferenceID));
        }

        /// <summary>
        /// Shared path for the five web calls. It hands the caller's lambda and getErrorCaption to
        /// OnlineBank.GatewayCall, which builds the returned array; the tests see a failing code
        /// joined with its caption.
        /// </summary>
        private static String[] Call(Func<string> webMethod)
        {
            return OnlineBank.GatewayCall(webMethod, getErrorCaption);
        }

        /// <summary>
        /// Maps a result code, given as a string, to a Persian caption. Unlisted codes fall to the
        /// default, which appends the code itself, so "99" yields the generic prefix followed by
        /// 99.
        /// </summary>
        internal static string getErrorCaption(string ResCode)
        {
            switch (ResCode)
            {
                case "11": return "شماره کارت نامعتبر است";
                case "12": return "موجودی کافی نیست";
                case "13": return "رمز نادرست است";
                case "14": return "تعداد دفعات وارد کردن رمز بیش از حد مجاز است";
                case "15": return "کارت نامعتبر است";
                case "17": return "کاربر از انجام تراکنش منصرف شده است";
                case "18": return "تاریخ انقضای کارت گذشته است";
                case "21": return "پذیرنده نامعتبر است";
                case "23": return "خطای امنیتی رخ داده است";
                case "24": return "اطلاعات کاربری پذیرنده نامعتبر است";
                case "25": return "مبلغ نامعتبر است";
                case "31": return "پاسخ نامعتبر است";
                case "32": return "فرمت اطلاعات وارد شده صحیح نمی باشد";
                case "33": return "حساب نامعتبر است";
                case "34": return "خطای سیستمی";
                case "35": return "تاریخ نامعتبر است";
                case "41": return "شماره درخواست تکراری است";
                case "42": return "تراکنش فروش یافت نشد";
                case "43": return "قبلا درخواست تایید داده شده است";
                case "44": return "درخواست تایید یافت نشد";
                case "45": return "تراکنش قبلا واریز شده است";
                case "46": return "تراکنش واریز نشده است";
                case "47": return "تراکنش واریز یافت نشد";
                case "48": return "تراکنش برگشت خورده است";
                case "51": return "تراکنش تکراری است";
                case "54": return "تراکنش مرجع موجود نیست";
                case "55": return "تراکنش نامعتبر است";
                case "61": return "خطا در واریز";
                case "415": return "زمان جلسه کاری به پایان رسیده است";
                case "421": return "IP نامعتبر است";
                default: return "خطا: " + ResCode;
            }
        }

        /// <summary>
        /// Client of the gateway's web service (document/literal), as a web reference generates it.
        /// </summary>
        [WebServiceBinding(Name = "PaymentGatewayImplServiceSoapBinding", Namespace = Namespace)]
        public class WebService : SoapHttpClientProtocol
        {
            /// <summary>
            /// Namespace of the wrapped request and response elements. Parameters and the return
            /// element are marked unqualified, so they are written without it.
            /// </summary>
            const string Namespace = "http://interfaces.core.sw.bps.com/";

            /// <summary>
            /// The endpoint is resolved each time a client is built, from the
            /// BankMellat.WebServiceUrl key through OnlineBank.GatewayAddress, with the shaparak
            /// service address as default.
            /// </summary>
            public WebService()
            {
                Url = OnlineBank.GatewayAddress("BankMellat.WebServiceUrl", "https://bpm.shaparak.ir/pgwchannel/services/pgw");
            }

            /// <summary>
            /// Document/literal wrapped call with an empty SOAPAction. Invoke returns the reply's
            /// values, and element 0 is the "return" string.
            /// </summary>
            [SoapDocumentMethod("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
            public string bpPayRequest([XmlElement(Form = XmlSchemaForm.Unqualified)] long terminalId, [XmlElement(Form = XmlSchemaForm.Unqualified)] string userName,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string userPassword, [XmlElement(Form = XmlSchemaForm.Unqualified)] long orderId,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] long amount, [XmlElement(Form = XmlSchemaForm.Unqualified)] string localDate,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string localTime, [XmlElement(Form = XmlSchemaForm.Unqualified)] string additionalData,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string callBackUrl, [XmlElement(Form = XmlSchemaForm.Unqualified)] long payerId)
            {
                // The array must follow the parameter order, because Invoke serializes the
                // arguments by position.
                return (string)Invoke("bpPayRequest", new object[] { terminalId, userName, userPassword, orderId, amount, localDate, localTime, additionalData, callBackUrl, payerId })[0];
            }

            /// <summary>
            /// Verify, inquiry, settle and reversal share this six-argument shape and differ only
            /// in the operation name passed to Invoke.
            /// </summary>
            [SoapDocumentMethod("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
            public string bpVerifyRequest([XmlElement(Form = XmlSchemaForm.Unqualified)] long terminalId, [XmlElement(Form = XmlSchemaForm.Unqualified)] string userName,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string userPassword, [XmlElement(Form = XmlSchemaForm.Unqualified)] long orderId,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleOrderId, [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleReferenceId)
            {
                return (string)Invoke("bpVerifyRequest", new object[] { terminalId, userName, userPassword, orderId, saleOrderId, saleReferenceId })[0];
            }

            [SoapDocumentMethod("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
            public string bpInquiryRequest([XmlElement(Form = XmlSchemaForm.Unqualified)] long terminalId, [XmlElement(Form = XmlSchemaForm.Unqualified)] string userName,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string userPassword, [XmlElement(Form = XmlSchemaForm.Unqualified)] long orderId,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleOrderId, [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleReferenceId)
            {
                return (string)Invoke("bpInquiryRequest", new object[] { terminalId, userName, userPassword, orderId, saleOrderId, saleReferenceId })[0];
            }

            [SoapDocumentMethod("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
            public string bpSettleRequest([XmlElement(Form = XmlSchemaForm.Unqualified)] long terminalId, [XmlElement(Form = XmlSchemaForm.Unqualified)] string userName,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string userPassword, [XmlElement(Form = XmlSchemaForm.Unqualified)] long orderId,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleOrderId, [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleReferenceId)
            {
                return (string)Invoke("bpSettleRequest", new object[] { terminalId, userName, userPassword, orderId, saleOrderId, saleReferenceId })[0];
            }

            [SoapDocumentMethod("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
            public string bpReversalRequest([XmlElement(Form = XmlSchemaForm.Unqualified)] long terminalId, [XmlElement(Form = XmlSchemaForm.Unqualified)] string userName,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] string userPassword, [XmlElement(Form = XmlSchemaForm.Unqualified)] long orderId,
                [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleOrderId, [XmlElement(Form = XmlSchemaForm.Unqualified)] long saleReferenceId)
            {
                return (string)Invoke("bpReversalRequest", new object[] { terminalId, userName, userPassword, orderId, saleOrderId, saleReferenceId })[0];
            }
        }
    }
}
