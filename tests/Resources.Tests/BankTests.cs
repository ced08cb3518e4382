/*
 * Runs the bank clients against the local gateway script stubs/bank_gateways.py. The Gateways
 * fixture starts the script once for the test class, on the port of the configured Mellat
 * web-service address, and kills it on disposal; MarkPaid tells it a payer has paid. Each scenario
 * runs inside WebHost, folds all of its step results into one string and compares that with one
 * expected string. Order ids come from one shared counter so that scenarios get distinct ids.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.UI;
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
            // Walks up from the test binaries' directory until a folder containing
            // stubs/bank_gateways.py is found.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "bank_gateways.py")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Uri address = new Uri(WebHost.Instance.Call(GatewayAddress));
            // The script receives only the port of the configured address as its argument.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "bank_gateways.py") + "\" " + address.Port) { UseShellExecute = false });
            // Tries a TCP connect up to 100 times, 100 ms apart, about ten seconds in all. After
            // that the constructor returns even if nothing is listening.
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
            // Posts an empty body to /test/paid on the same host and port as the configured
            // web-service URL and returns the reply body. Bank, reference and amount go into the
            // query unescaped.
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
        /// <summary>
        /// Masking to 24 bits keeps the start non-negative and below 16,777,216, so order ids fit
        /// Parsian's int casts; Interlocked.Increment gives each scenario its own id.
        /// </summary>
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
            // Verifying before payment, with a made-up sale reference of 1, is expected to fail
            // with 42.
            string refused = Join(bank.bpVerifyRequest(order, order, 1));
            // The script answers with the sale reference, which the later calls use.
            long saleReference = long.Parse(Gateways.MarkPaid("mellat", pay[1]));
            // Arguments are evaluated left to right. The repeated pay request for the same order,
            // expected to get 41, therefore runs before verify, inquiry and settle, and reversal
            // runs last and gets 45. Successful calls join as "0 ", with an empty second element.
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
            // Parsian's Result[1] holds the authority, which the form and both enquiries use.
            string[] pay = bank.PayRequest(out html, ref order, 12000, "http://127.0.0.1/EndPayment.aspx");
            string form = "<form method=\"get\" action=\"https://pec.shaparak.ir/pecpaymentgateway/\" name=\"form1\" id=\"form1\"><input type=\"hidden\" name=\"au\" value=\"" + pay[1] + "\" />";
            string refused = Join(bank.PaymentEnquiry(long.Parse(pay[1])));
            Gateways.MarkPaid("parsian", pay[1]);
            // The reversal passes order id 0 and the paid order as the one to reverse; status 0 is
            // expected.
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
            // The fixed order 9, and receipt RECEIPT9 with amount 5000, are what the later verify
            // looks up.
            long order = 9;
            string html;
            string pay = Join(bank.PayRequest(out html, ref order, 5000, "http://127.0.0.1/EndPayment.aspx"));
            string form = "<input type=\"hidden\" name=\"MID\" value=\"M1\" /><input type=\"hidden\" name=\"TerminalId\" value=\"T1\" /><input type=\"hidden\" name=\"ResNum\" value=\"9\" />";
            Gateways.MarkPaid("city", "RECEIPT9", "5000");
            string[] unknown = bank.verifyTransaction("UNKNOWN");
            // The expected string shows the paid receipt verifying as 5000 twice and an unknown
            // receipt as -14 twice, with the caption from CityBank.getErrorCaption.
            return string.Join("|", pay, html.Contains(form), Join(bank.verifyTransaction("RECEIPT9")), Join(unknown), CityBank.getErrorCaption(unknown[1]));
        }

        [Fact]
        public void CityVerifiesOnlyAPaidReceipt()
        {
            Assert.Equal("0 9|True|5000 5000|-14 -14|چنین تراکنشی تعریف نشده است", Run(CityPayment));
        }

        /// <summary>
        /// Runs all three banks' readers over one request. Mellat's and the City fields come from
        /// the posted form, and Parsian's come from the query string.
        /// </summary>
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
            // The City reader gives RefNum as RefID, State as ResCode and TRACENO as the
            // reference, with an empty warning.
            Assert.Equal("True AB12 17 5 777|True 4321 0 4321|True RN1 Canceled By User 88 ",
                WebHost.Instance.Handle(Callbacks, "RefId=AB12&ResCode=17&SaleOrderId=5&SaleReferenceId=777&State=Canceled+By+User&RefNum=RN1&TRACENO=88", "au=4321&rs=0"));
            // With nothing sent, every reader returns false and leaves its ids at 0; only the City
            // part prints its warning.
            Assert.Equal("False   0 0|False   0|False   0 اطلاعات بازگشتی از بانک ناقص است، تراکنش انجام نشد",
                WebHost.Instance.Handle(Callbacks, "", ""));
            Assert.Equal("کاربر از انجام تراکنش منصرف شده است", BankMellat.getErrorCaption("17"));
        }

        /// <summary>
        /// OnlineBank's tables in a new SQLite file, with Mellat enabled.
        /// </summary>
        static string OnlineBankDatabase()
        {
            // A GUID-named file in the temp folder gives each call its own empty database through
            // the SQLite3 ODBC driver.
            string connection = "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            Engine db = new Engine(DataProviders.Odbc, connection);
            db.ExecuteQuery("Create Table OnlineBanks (BankType Integer, Authentication Text, Enabled Integer, NextOrderID Integer)");
            db.ExecuteQuery("Create Table OnlineSettlements (OnlineSettlementId Integer Primary Key, BankType Integer, OrderID Integer, PaymentRefID Text, Name Text, Family Text, TelNo Text,"
                + " Amount Integer, TaxPercent Integer, TotalAmount Integer, Des Text, PaymentKind Integer, Status Integer, StartDateTime Text, EndDateTime Text, SaleOrderID Integer, SaleReferenceID Integer)");
            // One enabled row for BankType 1. Its encrypted authentication holds the same
            // terminal, user and password that MellatPayment sets, and it gets a fresh starting
            // order id.
            db.InsertData("OnlineBanks", "BankType,Authentication,Enabled,NextOrderID", 1, Security.Cryptography.Encrypt("123,user,pass"), 1, Interlocked.Increment(ref nextOrder));
            db.Dispose();
            return connection;
        }

        /// <summary>
        /// A site's page starts the payment; the payer pays at the gateway, which sends them back to the page
        /// that ends it.
        /// </summary>
        static string MellatPaymentStartsAndEnds()
        {
            string connection = OnlineBankDatabase();
            OnlineBank.BankResult started = null;
            // StartPayRequest runs in the page's Load event so that it happens within a page
            // request. WebHost returns the rendered HTML, which the test then searches for the
            // gateway form.
            string html = new WebHost().Run(() =>
            {
                Page page = new Page();
                string submit;
                page.Load += delegate { started = new OnlineBank(OnlineBank.BankTypes.Mellat, DataProviders.Odbc, connection).StartPayRequest(out submit, "Ali", "Rezaei", "0912", 25000, 0, "", "", 2, 4); };
                return page;
            }, null);
            Engine db = new Engine(DataProviders.Odbc, connection);
            // The started payment is expected to be the only row, saved with its RefId, status 0
            // and a total of 25000 before the payer pays.
            DataRow row = db.SelectData("OnlineSettlements", "OrderID,PaymentRefID,Status,TotalAmount", "").Rows[0];
            string form = "<form method=\"post\" action=\"https://bpm.shaparak.ir/pgwchannel/startpay.mellat\" name=\"form1\" id=\"form1\"><input type=\"hidden\" name=\"RefId\" value=\"" + started.refID + "\" />";
            string result = string.Join(" ", started.OprDone, html.Contains(form), started.refID == (string)row["PaymentRefID"], row["Status"], row["TotalAmount"]);

            string saleReference = Gateways.MarkPaid("mellat", started.refID);
            string bankName, name, family, followUp, warning;
            long settlement, amount, total;
            int kind;
            int? operation;
            // The gateway's postback goes in the form, and the site's BankType, OrderID and OprID
            // in the query. The expected output has the sale reference returned as followUp, along
            // with kind 2 and operation 4 from the start call.
            result += "|" + new WebHost().Handle(request => OnlineBank.PrepareEndPayRequest(request, DataProviders.Odbc, connection, out bankName, out name, out family,
                out settlement, out amount, out total, out followUp, out kind, out operation, out warning) + " " + name + " " + amount + " " + (followUp == saleReference) + " " + kind + " " + operation + warning,
                "RefId=" + started.refID + "&ResCode=0&SaleOrderId=" + row["OrderID"] + "&SaleReferenceId=" + saleReference, "BankType=1&OrderID=" + row["OrderID"] + "&OprID=4");
            db.ClearParameters();
            // After the end step, the stored status is expected to be StatusOptions.Settlemented.
            return result + " status " + db.ExecuteScalar(CommandType.Text, "Select Status From OnlineSettlements");
        }

        [Fact]
        public void OnlineBankStartsAMellatPaymentAndSettlesItOncePaid()
        {
            Assert.Equal("True True True 0 25000|True Ali 25000 True 2 4 status " + (int)OnlineBank.StatusOptions.Settlemented, Run(MellatPaymentStartsAndEnds));
        }
    }
}
