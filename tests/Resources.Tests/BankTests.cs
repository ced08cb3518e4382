using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using Resources.DataBase;
using Xunit;

namespace Resources.Tests
{
    /// <summary>
    /// stubs/bank_gateways.py, started on the port that the gateway settings name.
    /// </summary>
    public class Gateways : IDisposable
    {
        readonly Process process;

        public Gateways()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "bank_gateways.py")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Uri address = new Uri(WebHost.Instance.Call(GatewayAddress));
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "bank_gateways.py") + "\" " + address.Port) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
                try { using (new TcpClient(address.Host, address.Port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
        }

        static string GatewayAddress()
        {
            return ConfigurationManager.AppSettings["BankMellat.WebServiceUrl"];
        }

        /// <summary>
        /// The payer pays at the gateway; Mellat answers the sale reference.
        /// </summary>
        public static string MarkPaid(string bank, string reference, string amount = "")
        {
            return new WebClient().UploadString("http://" + new Uri(GatewayAddress()).Authority + "/test/paid?bank=" + bank + "&ref=" + reference + "&amount=" + amount, "");
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// The banks' calls run in the web application, as a site makes them: under Mono a web-service client
    /// turns the configuration to the web's, which outside a site has no appSettings.
    /// </summary>
    public class BankTests : IClassFixture<Gateways>
    {
        static int nextOrder = Environment.TickCount & 0xFFFFFF;

        static string Run(Func<string> steps)
        {
            return WebHost.Instance.Call(steps);
        }

        static string Join(string[] result)
        {
            return string.Join(" ", result);
        }

        static string MellatPayment()
        {
            BankMellat.terminalID = 123;
            BankMellat.userName = "user";
            BankMellat.userPassword = "pass";
            BankMellat bank = new BankMellat();
            long order = Interlocked.Increment(ref nextOrder);
            string html, duplicate;
            string[] pay = bank.bpPayRequest(out html, ref order, 25000, "", "http://127.0.0.1/EndPayment.aspx");
            string form = "<form method=\"post\" action=\"https://bpm.shaparak.ir/pgwchannel/startpay.mellat\" name=\"form1\" id=\"form1\"><input type=\"hidden\" name=\"RefId\" value=\"" + pay[1] + "\" /></form>";
            string refused = Join(bank.bpVerifyRequest(order, order, 1));
            long saleReference = long.Parse(Gateways.MarkPaid("mellat", pay[1]));
            return string.Join("|", pay[0], html.Contains(form), Join(bank.bpPayRequest(out duplicate, ref order, 25000, "", "")), refused,
                Join(bank.bpVerifyRequest(order, order, saleReference)), Join(bank.bpInquiryRequest(order, order, saleReference)),
                Join(bank.bpSettleRequest(order, order, saleReference)), bank.bpReversalRequest(order, order, saleReference)[0]);
        }

        [Fact]
        public void MellatVerifiesAndSettlesOnlyAPaidPayment()
        {
            Assert.Equal("0|True|41 شماره درخواست تکراری است|42 تراکنش فروش یافت نشد|0 |0 |0 |45", Run(MellatPayment));
        }

        static string ParsianPayment()
        {
            BankParsian.Pin = "pin";
            BankParsian bank = new BankParsian();
            long order = Interlocked.Increment(ref nextOrder);
            string html;
            string[] pay = bank.PayRequest(out html, ref order, 12000, "http://127.0.0.1/EndPayment.aspx");
            string form = "<form method=\"get\" action=\"https://pec.shaparak.ir/pecpaymentgateway/\" name=\"form1\" id=\"form1\"><input type=\"hidden\" name=\"au\" value=\"" + pay[1] + "\" />";
            string refused = Join(bank.PaymentEnquiry(long.Parse(pay[1])));
            Gateways.MarkPaid("parsian", pay[1]);
            return string.Join("|", pay[0], html.Contains(form), refused, Join(bank.PaymentEnquiry(long.Parse(pay[1]))), Join(bank.PinReversal(0, (int)order)));
        }

        [Fact]
        public void ParsianEnquiryRefusesUntilPaid()
        {
            Assert.Equal("0|True|1 تراکنش انجام نشد|0 |0 ", Run(ParsianPayment));
        }

        static string CityPayment()
        {
            CityBank.MerchantID = "M1";
            CityBank.Terminal = "T1";
            CityBank bank = new CityBank();
            long order = 9;
            string html;
            string pay = Join(bank.PayRequest(out html, ref order, 5000, "http://127.0.0.1/EndPayment.aspx"));
            string form = "<input type=\"hidden\" name=\"MID\" value=\"M1\" /><input type=\"hidden\" name=\"TerminalId\" value=\"T1\" /><input type=\"hidden\" name=\"ResNum\" value=\"9\" />";
            Gateways.MarkPaid("city", "RECEIPT9", "5000");
            string[] unknown = bank.verifyTransaction("UNKNOWN");
            return string.Join("|", pay, html.Contains(form), Join(bank.verifyTransaction("RECEIPT9")), Join(unknown), CityBank.getErrorCaption(unknown[1]));
        }

        [Fact]
        public void CityVerifiesOnlyAPaidReceipt()
        {
            Assert.Equal("0 9|True|5000 5000|-14 -14|چنین تراکنشی تعریف نشده است", Run(CityPayment));
        }

        static string Callbacks(HttpRequest request)
        {
            Request.QueryString query = new Request.QueryString(request.QueryString);
            string refID, resCode, warning;
            long saleOrder, saleReference;
            string result = BankMellat.RetriveEndPayRequestParams(request, query, out refID, out resCode, out saleOrder, out saleReference, out warning)
                + " " + refID + " " + resCode + " " + saleOrder + " " + saleReference;
            result += "|" + BankParsian.RetriveEndPayRequestParams(request, query, out refID, out resCode, out saleReference, out warning)
                + " " + refID + " " + resCode + " " + saleReference;
            result += "|" + CityBank.RetriveEndPayRequestParams(request, query, out refID, out resCode, out saleReference, out warning)
                + " " + refID + " " + resCode + " " + saleReference + " " + warning;
            return result;
        }

        [Fact]
        public void CallbacksGiveTheBanksAnswers()
        {
            Assert.Equal("True AB12 17 5 777|True 4321 0 4321|True RN1 Canceled By User 88 ",
                WebHost.Instance.Handle(Callbacks, "RefId=AB12&ResCode=17&SaleOrderId=5&SaleReferenceId=777&State=Canceled+By+User&RefNum=RN1&TRACENO=88", "au=4321&rs=0"));
            Assert.Equal("False   0 0|False   0|False   0 اطلاعات بازگشتی از بانک ناقص است، تراکنش انجام نشد",
                WebHost.Instance.Handle(Callbacks, "", ""));
            Assert.Equal("کاربر از انجام تراکنش منصرف شده است", BankMellat.getErrorCaption("17"));
        }

        /// <summary>
        /// The page a bank sends the payer back to, with OnlineBank's tables in a SQLite file.
        /// </summary>
        static string EndPayment(HttpRequest request)
        {
            string connection = "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            Engine db = new Engine(DataProviders.Odbc, connection);
            db.ExecuteQuery("Create Table OnlineBanks (BankType Integer, Authentication Text, Enabled Integer, NextOrderID Integer)");
            db.ExecuteQuery("Create Table OnlineSettlements (OnlineSettlementId Integer Primary Key, BankType Integer, OrderID Integer, PaymentRefID Text, Name Text, Family Text, TelNo Text,"
                + " Amount Integer, TaxPercent Integer, TotalAmount Integer, Des Text, PaymentKind Integer, Status Integer, StartDateTime Text, EndDateTime Text, SaleOrderID Integer, SaleReferenceID Integer)");
            db.InsertData("OnlineBanks", "BankType,Authentication,Enabled,NextOrderID", 1, Security.Cryptography.Encrypt("123,user,pass"), 1, 1);
            db.ClearParameters();
            db.InsertData("OnlineSettlements", "BankType,OrderID,PaymentRefID,Name,Family,Amount,TaxPercent,TotalAmount,PaymentKind,Status,StartDateTime",
                1, long.Parse(request.QueryString["OrderID"]), request.Form["RefId"], "Ali", "Rezaei", 25000, 0, 25000, 2, 0, DateTime.Now);

            string bankName, name, family, followUp, warning;
            long settlement, amount, total;
            int kind;
            int? operation;
            bool done = OnlineBank.PrepareEndPayRequest(request, DataProviders.Odbc, connection, out bankName, out name, out family,
                out settlement, out amount, out total, out followUp, out kind, out operation, out warning);
            db.ClearParameters();
            return done + " " + name + " " + amount + " " + followUp + " " + kind + " " + operation + warning
                + " status " + db.ExecuteScalar(System.Data.CommandType.Text, "Select Status From OnlineSettlements");
        }

        static string MellatPaymentEnds()
        {
            long order = Interlocked.Increment(ref nextOrder);
            string html;
            string refID = new BankMellat().bpPayRequest(out html, ref order, 25000, "", "")[1];
            string saleReference = Gateways.MarkPaid("mellat", refID);
            return new WebHost().Handle(EndPayment, "RefId=" + refID + "&ResCode=0&SaleOrderId=" + order + "&SaleReferenceId=" + saleReference,
                "BankType=1&OrderID=" + order + "&OprID=4").Replace(saleReference, "(sale reference)");
        }

        [Fact]
        public void OnlineBankSettlesAPaidMellatPayment()
        {
            Assert.Equal("True Ali 25000 (sale reference) 2 4 status " + (int)OnlineBank.StatusOptions.Settlemented, Run(MellatPaymentEnds));
        }
    }
}
