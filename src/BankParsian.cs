/*
 * Connects the site to the Parsian gateway's SOAP service, using one static Pin. PayRequest
 * obtains an authority number and, on status 0, builds a GET form that sends the payer to the
 * payment page with it as "au". The gateway returns the payer with "au" and "rs", which
 * RetriveEndPayRequestParams reads; PaymentEnquiry and PinReversal follow up. Each service method
 * reports a byte status through a ref parameter, and Call turns it into a string so
 * OnlineBank.GatewayCall and getErrorCaption handle it.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Resources
{
    /// <summary>
    /// درگاه پرداخت اینترنتی بانک پارسیان؛
    /// نشانی ها از appSettings: BankParsian.WebServiceUrl و BankParsian.PaymentUrl
    /// </summary>
    public class BankParsian
    {
        /// <summary>
        /// Merchant pin shared by all instances; it is sent on every call, so it must be set first.
        /// </summary>
        internal static string Pin = null;

        /// <summary>
        /// The gateway sends the payer back with the authority in "au" and the status in "rs".
        /// </summary>
        internal static bool RetriveEndPayRequestParams(HttpRequest request, Request.QueryString query, out string RefID, out string ResCode, out long SaleReferenceID, out string WarningMessage)
        {
            WarningMessage = "";
            RefID = query.Get("au");
            ResCode = query.Get("rs");
            // The authority must parse as a long and doubles as the sale reference; when parsing
            // fails, TryParse leaves 0. A present but non-zero rs still returns true. Example:
            // au=4321, rs=0 gives RefID "4321" and SaleReferenceID 4321.
            if (!long.TryParse(RefID, out SaleReferenceID) || string.IsNullOrEmpty(ResCode))
            {
                WarningMessage = "اطلاعات بازگشتی از بانک ناقص است، تراکنش انجام نشد";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The service takes an int amount and an int order id, so both values must fit in an int.
        /// </summary>
        public String[] PayRequest(out string SubmitHTML, ref Int64 orderID, Int64 amount, string callBackUrl)
        {
            SubmitHTML = "";
            long order = orderID;
            // Filled through the closure by PinPaymentRequest's ref parameter.
            long authority = 0;
            String[] Result = Call(() =>
            {
                // Sent as the initial ref value; the reply's status replaces it.
                byte status = 1;
                new WebService().PinPaymentRequest(Pin, (int)amount, (int)order, callBackUrl, ref authority, ref status);
                return status;
            });
            if (Result[0] == "0")
            {
                // The status-only reply carries no reference, so Result[1] is overwritten with the
                // authority that the form then sends as "au".
                Result[1] = authority.ToString();
                SubmitHTML = OnlineBank.GatewayForm("بانک پارسیان", "get", OnlineBank.GatewayAddress("BankParsian.PaymentUrl", "https://pec.shaparak.ir/pecpaymentgateway/"),
                    new NameValueCollection { { "au", Result[1] } });
            }
            return Result;
        }

        /// <summary>
        /// Checks a payment by its authority. The tests expect status 1 before the payer pays and 0
        /// after.
        /// </summary>
        public String[] PaymentEnquiry(long authority)
        {
            return Call(() =>
            {
                byte status = 1;
                new WebService().PinPaymentEnquiry(Pin, authority, ref status);
                return status;
            });
        }

        /// <summary>
        /// Both int arguments widen to the service's long parameters.
        /// </summary>
        public String[] PinReversal(int orderID, int orderToReversal)
        {
            return Call(() =>
            {
                byte status = 1;
                new WebService().PinReversal(Pin, orderID, orderToReversal, ref status);
                return status;
            });
        }

        /// <summary>
        /// Status bytes become their decimal text, so 30 becomes "30" and matches the caption
        /// table's keys.
        /// </summary>
        private static String[] Call(Func<byte> webMethod)
        {
            return OnlineBank.GatewayCall(() => webMethod().ToString(), getErrorCaption);
        }

        /// <summary>
        /// Codes not listed fall to the default, which appends the code after a generic prefix.
        /// </summary>
        internal static string getErrorCaption(string ResCode)
        {
            switch (ResCode)
            {
                case "1": return "تراکنش انجام نشد";
                case "20": return "پین فروشنده درست نمی باشد";
                case "22": return "پین فروشنده یا IP درست نمی باشد";
                case "30": return "عملیات قبلا با موفقیت انجام شده است";
                case "34": return "شماره تراکنش فروشنده درست نمی باشد";
                default: return "خطا: " + ResCode;
            }
        }

        /// <summary>
        /// Client of the gateway's web service (document/literal), as a web reference generates it.
        /// </summary>
        [WebServiceBinding(Name = "EShopServiceSoap", Namespace = Namespace)]
        public class WebService : SoapHttpClientProtocol
        {
            const string Namespace = "http://tempuri.org/";

            public WebService()
            {
                Url = OnlineBank.GatewayAddress("BankParsian.WebServiceUrl", "https://pec.shaparak.ir/pecpaymentgateway/eshopservice.asmx");
            }

            /// <summary>
            /// The SOAPAction is the namespace followed by the operation name.
            /// </summary>
            [SoapDocumentMethod(Namespace + "PinPaymentRequest", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void PinPaymentRequest(string pin, int amount, int orderId, string callbackUrl, ref long authority, ref byte status)
            {
                // Ref values are also sent in the request. The reply lists the out values in
                // order, authority then status, hence the two casts.
                object[] results = Invoke("PinPaymentRequest", new object[] { pin, amount, orderId, callbackUrl, authority, status });
                authority = (long)results[0];
                status = (byte)results[1];
            }

            [SoapDocumentMethod(Namespace + "PinPaymentEnquiry", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void PinPaymentEnquiry(string pin, long authority, ref byte status)
            {
                status = (byte)Invoke("PinPaymentEnquiry", new object[] { pin, authority, status })[0];
            }

            [SoapDocumentMethod(Namespace + "PinReversal", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void PinReversal(string pin, long orderId, long orderToReversal, ref byte status)
            {
                status = (byte)Invoke("PinReversal", new object[] { pin, orderId, orderToReversal, status })[0];
            }
        }
    }
}
