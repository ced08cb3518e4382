/*
 * Runs online card payments through four bank gateways, each handled by its own gateway class. The
 * constructor must run first: it reads this bank's encrypted credentials from the OnlineBanks
 * table and writes them into static fields of the gateway class, which every instance then shares.
 * StartPayRequest picks the next order number, gets a payment reference from the gateway, and
 * stores an OnlineSettlements row together with the bumped NextOrderID in one transaction. It then
 * writes a self-submitting page that sends the payer to the bank, with a callback to
 * EndPayment.aspx carrying BankType, OrderID and OprID. On return, PrepareEndPayRequest reads
 * those keys back, lets the gateway class read its own return fields, and calls EndPayRequest.
 * EndPayRequest checks the stored row, confirms or reverses the payment with the bank, and records
 * the final status.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Text;
using System.Web;

namespace Resources
{
public class OnlineBank
{
    /// <summary>
    /// Members are numbered 1 to 4 in declaration order. That int value is what goes into the
    /// BankType columns and the callback query string, so a member's value has to stay the same
    /// once rows exist.
    /// </summary>
    public enum BankTypes
    {
        Mellat = 1,
        Pasargad,
        Parsian,
        City
    }

    /// <summary>
    /// Stored as an int in OnlineSettlements.Status. Started is 0, which is the value
    /// StartPayRequest inserts, and the later stages follow in declaration order.
    /// </summary>
    public enum StatusOptions
    {
        Started,
        Payed,
        Verified,
        Settlemented,
        Reversaled
    }

    private BankTypes _BankType;
    public BankTypes BankType
    {
        get { return _BankType; }
        internal set
        {
            _BankType = value;
        }
    }

    /// <summary>
    /// Kept so StartPayRequest and EndPayRequest can open their own engine on the same database as
    /// the constructor.
    /// </summary>
    DataBase.DataProviders DataBaseProvider;
    string DataBaseConnectionString;

    /// <summary>
    /// Returns true only when the query string parses, the gateway class accepts the return fields,
    /// and EndPayRequest reports "0". On false, WarningMessage holds the reason; out values filled
    /// before the failing step keep what they got.
    /// </summary>
    public static bool PrepareEndPayRequest(System.Web.HttpRequest request, DataBase.DataProviders dataProvider, string ConnectionString,
        out string BankName, out string Name, out string Family,
        out long OnlineSettlementID, out long Amount, out long TotalAmount, out string bankFollowupCode, out int PaymentKind, out int? OperationID
        , out string WarningMessage)
    {
        BankName = Family = Name = "";
        PaymentKind = 0;
        OperationID = null;
        WarningMessage = "";
        bankFollowupCode = "";

        bool OprDone = true;
        string RefID = "";
        string ResCode = "";
        long OrderID = 0;
        long SaleOrderID = 0;
        long SaleReferenceID = 0;
        OnlineSettlementID = Amount = TotalAmount = 0;

        Request.QueryString qs = new Request.QueryString(request.QueryString);

        string BankType = qs.Get("BankType");
        BankTypes BankKind = BankTypes.Mellat;

        string OrderIDStr = qs.Get("OrderID");
        OrderID = 0;
        // A missing OrderID stops the process. Non-numeric text is not rejected here: TryParse
        // just leaves OrderID at 0.
        if (string.IsNullOrEmpty(OrderIDStr))
        {
            OprDone = false;
            WarningMessage = "شماره سفارش قابل شناسایی نمی باشد، درخواست پرداخت شما لغو گردید";
        }
        else long.TryParse(OrderIDStr, out OrderID);

        if (OprDone)
        {
            // A numeric BankType is cast straight to the enum. A number with no matching member
            // reaches the switch below and falls into its default case.
            if (BankType.IsNumeric())
                BankKind = (BankTypes)System.Convert.ToInt16(BankType);
            else
            {
                OprDone = false;
                WarningMessage = "درگاه بانکی استفاده شده قابل شناسایی نیست";
            }
        }

        if (OprDone)
        {
            // OprID is optional. When it is present, Convert.ToInt32 throws on non-numeric text
            // instead of reporting a failure.
            string OprID = qs.Get("OprID");
            if (string.IsNullOrEmpty(OprID))
                OperationID = null;
            else
                OperationID = System.Convert.ToInt32(OprID);
        }

        if (OprDone)
        {
            // Each gateway class reads its own return fields from the request. Types 3 and 4
            // supply no SaleOrderID, so it stays 0 for them.
            switch (BankKind)
            {
                case BankTypes.Mellat:
                    BankName = "بانک ملت";
                    OprDone = BankMellat.RetriveEndPayRequestParams(request, qs, out RefID, out ResCode, out SaleOrderID, out SaleReferenceID, out WarningMessage);
                    break;
                case BankTypes.Pasargad:
                    BankName = "بانک پاسارگاد";
                    OprDone = BankPasargad.RetriveEndPayRequestParams(request, qs, out RefID, out ResCode, out SaleOrderID, out SaleReferenceID, out WarningMessage);
                    break;
                case BankTypes.Parsian:
                    BankName = "بانک پارسیان";
                    OprDone = BankParsian.RetriveEndPayRequestParams(request, qs, out RefID, out ResCode, out SaleReferenceID, out WarningMessage);
                    break;
                case BankTypes.City:
                    BankName = "بانک شهر";
                    OprDone = CityBank.RetriveEndPayRequestParams(request, qs, out RefID, out ResCode, out SaleReferenceID, out WarningMessage);
                    break;
                default:
                    break;
            }
        }
        if (OprDone)
        {
            // The bank's sale reference is returned as the follow-up code even if EndPayRequest
            // then fails.
            bankFollowupCode = SaleReferenceID.ToString();
            // Building an OnlineBank loads and decrypts this bank's credentials into the gateway
            // class before EndPayRequest calls the bank.
            OnlineBank bank = new OnlineBank(BankKind, dataProvider, ConnectionString);
            string[] ret = bank.EndPayRequest(RefID, ResCode, OrderID, SaleOrderID, SaleReferenceID, out OnlineSettlementID, out Name, out Family, out Amount, out TotalAmount, out PaymentKind);
            if (ret[0] != "0")
            {
                OprDone = false;
                WarningMessage = ret[1];
            }
        }

        return OprDone;
    }


    /// <summary>
    /// Reads the Authentication and Enabled columns of this type's OnlineBanks row. Failures are
    /// kept only in local variables, so a missing, disabled or unreadable row does not stop
    /// construction. In those cases the gateway class's static credentials simply keep their
    /// earlier values.
    /// </summary>
    public OnlineBank(BankTypes BankType, DataBase.DataProviders DataBaseProvider, string DataBaseConnectionString)
    {
        bool OprDone = true;
        string WarningMessage = "";

        bool Enabled = false;
        string Authentication = "";

        this.BankType = BankType;

        this.DataBaseProvider = DataBaseProvider;
        this.DataBaseConnectionString = DataBaseConnectionString;

        DataBase.Engine DbEngine = new DataBase.Engine(DataBaseProvider, DataBaseConnectionString);
        DbEngine.ClearParameters();

        DbEngine.AddParameters("BankType", (int)BankType);
        DataTable Dt = DbEngine.SelectData("OnlineBanks", "Authentication,Enabled", "BankType = @BankType");
        // The engine is disposed straight after the select. LastError is read from it afterwards
        // when the select returned null.
        DbEngine.Dispose();
        if (Dt == null)
        {
            OprDone = false;
            WarningMessage = DbEngine.LastError;
        }
        else if (Dt.Rows.Count == 0)
        {
            OprDone = false;
            WarningMessage = "درگاه بانک انتخاب شده تویط سیستم پشتیبانب نمی گردد، لطفا از سایر بانکها استفاده نمایید";
        }
        else
        {
            Authentication = Dt.Rows[0]["Authentication"].ToString();
            Enabled = System.Convert.ToBoolean(Dt.Rows[0]["Enabled"]);
        }

        if (OprDone)
            if (!Enabled)
            {
                OprDone = false;
                WarningMessage = "هم اکنون استفاده از این درگاه در سیستم امکان پذیز نمی باشد، لطفا از سایر بانکها استفاده نمایید";
            }

        // The decrypted credentials are one comma-separated string: three parts for types 1 and 2,
        // two for type 4, and the whole text as the pin for type 3. A different part count leaves
        // the previous static values in place.
        if (OprDone)
        {
            string[] AuthenticationParams;
            switch (BankType)
            {
                case BankTypes.Mellat:
                    AuthenticationParams = Resources.Security.Cryptography.Decrypt(Authentication).Split(',');
                    if (AuthenticationParams.Length == 3)
                    {
                        // If the first part is not numeric, TryParse writes 0 into the static
                        // terminalID.
                        long.TryParse(AuthenticationParams[0], out BankMellat.terminalID);
                        BankMellat.userName = AuthenticationParams[1];
                        BankMellat.userPassword = AuthenticationParams[2];
                    }
                    break;
                case BankTypes.Pasargad:
                    AuthenticationParams = Resources.Security.Cryptography.Decrypt(Authentication).Split(',');
                    if (AuthenticationParams.Length == 3)
                    {
                        BankPasargad.TerminalCode = AuthenticationParams[0];
                        BankPasargad.MerchantCode = AuthenticationParams[1];
                        BankPasargad.PrivateKey = AuthenticationParams[2];
                    }
                    break;
                case BankTypes.Parsian:
                    BankParsian.Pin = Resources.Security.Cryptography.Decrypt(Authentication);
                    break;
                case BankTypes.City:
                    AuthenticationParams = Resources.Security.Cryptography.Decrypt(Authentication).Split(',');
                    if (AuthenticationParams.Length == 2)
                    {
                        CityBank.Terminal = AuthenticationParams[0];
                        CityBank.MerchantID = AuthenticationParams[1];
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// A gateway address: the appSettings entry when a site sets it, else the bank's own address.
    /// </summary>
    internal static string GatewayAddress(string appSetting, string bankAddress)
    {
        // A missing key reads as null and falls back to bankAddress. A key set to an empty value
        // is returned as it is.
        return ConfigurationManager.AppSettings[appSetting] ?? bankAddress;
    }

    /// <summary>
    /// A call to a gateway's web service: [0] is "0" on success, else the bank's code; [1] is what follows
    /// "0," on success (the reference of a pay request), else the code's caption; a call that fails gives
    /// "-1" and its message.
    /// </summary>
    internal static string[] GatewayCall(Func<string> webMethod, Func<string, string> caption)
    {
        // Only the text before the first comma counts as the code. "0,12345" gives {"0","12345"},
        // a bare "0" gives {"0",""}, and "17" gives {"17", caption("17")}. Any exception,
        // including one from a null answer, gives {"-1", message}.
        try
        {
            string answer = webMethod();
            string code = answer.Split(',')[0];
            return new string[] { code, code == "0" ? answer.Substring(code.Length).TrimStart(',') : caption(code) };
        }
        catch (Exception Ex)
        {
            return new string[] { "-1", Ex.Message };
        }
    }

    /// <summary>
    /// The page that sends the payer to a bank's gateway, as BankPasargad.WebService.setSendingData builds it.
    /// </summary>
    internal static string GatewayForm(string bankName, string method, string action, NameValueCollection fields)
    {
        // The page holds a hidden form posted to action, plus a script that submits it after 100
        // ms. Only the field values are attribute-encoded; bankName, method, action and the field
        // names are inserted unchanged.
        StringBuilder html = new StringBuilder()
            .Append("<html dir=rtl><head><title>در حال اتصال به " + bankName + "</title></head><body>")
            .Append("<br/> <br/> <br/> <br/> <br/> <br/> <br/> <center><span style='font-family:tahoma;font-size:9pt;line-height:30px;'>در حال اتصال به درگاه اینترنتی " + bankName + ".<br />لطفا کمی صبر کنید ...</span><br/><br/><br/></center>")
            .Append("<form method=\"" + method + "\" action=\"" + action + "\" name=\"form1\" id=\"form1\">");
        foreach (string name in fields)
            html.Append("<input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(fields[name]) + "\" />");
        return html.Append("</form>")
            .Append("<script type='text/javascript'>setTimeout(function() { document.getElementById('form1').submit(); }, 100);</script>")
            .Append("</body></html>").ToString();
    }

    /// <summary>
    /// Outcome of StartPayRequest: resCode is the gateway's numeric code, refID is the reference
    /// returned when that code is 0, and message is the warning on failure.
    /// </summary>
    public class BankResult
    {
        public bool OprDone;
        public int resCode;
        public string refID;
        public string message;
    }

    /// <summary>
    /// Uses the gateway class that matches this instance's BankType. A type with no case gives an
    /// empty caption.
    /// </summary>
    public string getErrorCaption(string Code)
    {
        string Caption = "";
        switch (BankType)
        {
            case BankTypes.Mellat:
                Caption = BankMellat.getErrorCaption(Code);
                break;
            case BankTypes.Pasargad:
                Caption = BankPasargad.getErrorCaption(Code);
                break;
            case BankTypes.Parsian:
                Caption = BankParsian.getErrorCaption(Code);
                break;
            case BankTypes.City:
                Caption = CityBank.getErrorCaption(Code);
                break;
        }
        return Caption;
    }

    /// <summary>
    /// TotalAmount is what the gateway is asked to charge. For example, amount 10005 with
    /// TaxPercent 9 gives 90045/100 = 900 in integer division, so TotalAmount is 10905. When the
    /// gateway page is written, response.End ends the request, so control does not come back to the
    /// caller.
    /// </summary>
    public BankResult StartPayRequest(out string SubmitHTML, string name, string family, string telno, long amount, int TaxPercent, string des, string additionalData, int PaymentKind, int OperationID)
    {
        string message = "";
        SubmitHTML = "";
        bool OprDone = true;

        long TaxAmount = amount * TaxPercent / 100;
        long TotalAmount = amount + TaxAmount;

        BankResult res = new BankResult();

        // The current handler must be a Page. Otherwise ThisPage is null and reading its Request
        // throws.
        System.Web.UI.Page ThisPage = System.Web.HttpContext.Current.Handler as System.Web.UI.Page;
        HttpRequest request = ThisPage.Request;

        string callBackUrl = request.Url.Scheme + "://" + request.Url.Host + (string.IsNullOrEmpty(request.Url.Port.ToString()) ? "" : ":" + request.Url.Port) + request.ApplicationPath + "/EndPayment.aspx";
        long OrderId = 0;

        DataBase.Engine DbEngine = null;

        // The amount must be at least 1. A zero or negative amount skips every later step.
        if (amount <= 0)
        {
            OprDone = false;
            message = "مبلغ وارد شده مورد قبول نمی باشد. کمترین مبلغ مجاز واریزی 1 ریال می باشد";
        }

        if (OprDone)
        {
            if (DbEngine == null) DbEngine = new DataBase.Engine(DataBaseProvider, DataBaseConnectionString);

            DbEngine.ClearParameters();
            DbEngine.AddParameters("BankType", (int)BankType);
            DataTable dtPrm = DbEngine.SelectData("OnlineBanks", "NextOrderID", "BankType=@BankType");
            if (dtPrm == null)
            {
                OprDone = false;
                message = DbEngine.LastError;
            }
            else
            {
                // With no OnlineBanks row, numbering starts at 1. A NextOrderID that cannot be
                // parsed leaves OrderId at 0.
                if (dtPrm.Rows.Count == 0)
                    OrderId = 1;
                else
                    long.TryParse(dtPrm.Rows[0]["NextOrderID"].ToString(), out OrderId);

                if (OprDone)
                {
                    DbEngine.ClearParameters();
                    DbEngine.AddParameters("OrderID", OrderId);
                    // The Exists check is not limited to this BankType, but the Max lookup is. If
                    // the number is already taken, OrderId moves past this bank's highest stored
                    // OrderID: NextOrderID 50 with MaxOrderID 57 gives 58.
                    int RecCount = DbEngine.Exists("OnlineSettlements", "OrderID = @OrderID");
                    if (RecCount < 0)
                    {
                        OprDone = false;
                        message = DbEngine.LastError;
                    }
                    else if (RecCount == 1)
                    {
                        DbEngine.ClearParameters();
                        DbEngine.AddParameters("BankType", (int)BankType);
                        DataTable idt = DbEngine.SelectData("OnlineSettlements", "Max(OrderID) MaxOrderID", "BankType = @BankType");
                        if (idt == null)
                        {
                            OprDone = false;
                            message = DbEngine.LastError;
                        }
                        else
                        {
                            if (idt.Rows.Count > 0)
                            {
                                int MaxOrderID = System.Convert.ToInt32(idt.Rows[0]["MaxOrderID"]);
                                if (OrderId <= MaxOrderID)
                                    OrderId = MaxOrderID + 1;
                            }
                        }
                    }
                }
            }
        }

        if (OprDone)
        {
            // PrepareEndPayRequest reads back BankType, OrderID and, only when OperationID is
            // positive, OprID. The other keys are carried in the URL but are not read there.
            Request.QueryString q = new Request.QueryString();
            q.Add("StartDate", DateTime.Now.ToLongTimeString());
            q.Add("PaymentKind", PaymentKind.ToString());
            q.Add("name", name);
            q.Add("family", family);
            q.Add("BankType", ((int)BankType).ToString());
            q.Add("OrderID", OrderId.ToString());
            if (OperationID > 0)
                q.Add("OprID", OperationID.ToString());
            string qstr = q.ToString();

            callBackUrl += (string.IsNullOrEmpty(qstr) ? "" : "?" + qstr);
        }

        if (OprDone)
        {
            string[] resCode;
            // OrderId is passed by ref, so the gateway class can change it before the row is
            // stored. Convert.ToInt32 throws if the code in [0] is not numeric; on code 0, [1] is
            // kept as the payment reference.
            switch (BankType)
            {
                case BankTypes.Mellat:
                    BankMellat m1 = new BankMellat();
                    resCode = m1.bpPayRequest(out SubmitHTML, ref OrderId, TotalAmount, additionalData, callBackUrl);
                    res.resCode = System.Convert.ToInt32(resCode[0]);
                    if (res.resCode != 0)
                    {
                        OprDone = false;
                        message = resCode[1];
                    }
                    else
                        res.refID = resCode[1];
                    break;
                case BankTypes.Pasargad:
                    BankPasargad p1 = new BankPasargad();
                    resCode = p1.PayRequest(out SubmitHTML, ref OrderId, TotalAmount, additionalData, callBackUrl);
                    res.resCode = System.Convert.ToInt32(resCode[0]);
                    if (res.resCode != 0)
                    {
                        OprDone = false;
                        message = resCode[1];
                    }
                    else
                        res.refID = resCode[1];
                    break;
                case BankTypes.Parsian:
                    BankParsian p2 = new BankParsian();
                    resCode = p2.PayRequest(out SubmitHTML, ref OrderId, TotalAmount, callBackUrl);
                    res.resCode = System.Convert.ToInt32(resCode[0]);
                    if (res.resCode != 0)
                    {
                        OprDone = false;
                        message = resCode[1];
                    }
                    else
                        res.refID = resCode[1];
                    break;
                case BankTypes.City:
                    CityBank c1 = new CityBank();
                    resCode = c1.PayRequest(out SubmitHTML, ref OrderId, TotalAmount, callBackUrl);
                    res.resCode = System.Convert.ToInt32(resCode[0]);
                    if (res.resCode != 0)
                    {
                        OprDone = false;
                        message = resCode[1];
                    }
                    else
                        res.refID = resCode[1];
                    break;
            }
        }

        // The settlement row and the NextOrderID bump share one transaction, so a failure in
        // either one rolls both back. The row is inserted with Status 0 and no EndDateTime;
        // EndPayRequest later requires EndDateTime to be empty.
        bool IsRollBack, ExecRes;
        if (OprDone)
        {
            IsRollBack = false;
            if (DbEngine == null) DbEngine = new DataBase.Engine(DataBaseProvider, DataBaseConnectionString);
            DbEngine.ClearParameters();

            ExecRes = DbEngine.BeginTransaction();
            if (!ExecRes)
            {
                OprDone = false;
                message = DbEngine.LastError;
            }
            else
            {
                if (!IsRollBack)
                {
                    DbEngine.ClearParameters();
                    ExecRes = DbEngine.InsertData("OnlineSettlements", "Name,Family,TelNo,Amount,TaxPercent,TotalAmount,Des,PaymentRefID,OrderID,StartDateTime,Status,PaymentKind,BankType",
                        new object[]{name, family, telno, amount, TaxPercent, TotalAmount, des, res.refID,
                        System.Convert.ToInt32(OrderId), DateTime.Now,   //دو فیلد
                        0, PaymentKind,
                        (int)BankType });
                    if (!ExecRes)
                    {
                        IsRollBack = true;
                        message = DbEngine.LastError;
                    }
                }

                if (!IsRollBack)
                {
                    if (DbEngine == null) DbEngine = new DataBase.Engine(DataBaseProvider, DataBaseConnectionString);
                    DbEngine.ClearParameters();
                    DbEngine.AddParameters("BankType", BankType);
                    // OrderId + 1 is based on the number just stored, including any adjustment
                    // made above or by the gateway class.
                    ExecRes = DbEngine.UpdateData("OnlineBanks", "BankType = @BankType", "NextOrderID", new object[] { OrderId + 1 });
                    if (!ExecRes)
                    {
                        IsRollBack = true;
                        message = DbEngine.LastError;
                    }
                }

                DbEngine.ClearParameters();
                // A failed insert or update sets OprDone to false only here, after the rollback.
                if (IsRollBack)
                {
                    DbEngine.RollBackTransaction();
                    OprDone = false;
                }
                else
                    DbEngine.CommitTransaction();

            }

        }

        res.message = message;
        res.OprDone = OprDone;

        // The engine is disposed before any page is written, because response.End would stop the
        // method before it reached this point.
        if (DbEngine != null)
        {
            DbEngine.Dispose();
            DbEngine = null;
        }
        // The return below is reached only on failure or when the gateway gave no page. Otherwise
        // the response is cleared, replaced by SubmitHTML and ended.
        if (res.OprDone)
        {
            if (!string.IsNullOrEmpty(SubmitHTML))
            {
                Request.DisableBrowserCaching();
                System.Web.HttpResponse response = System.Web.HttpContext.Current.Response;
                response.Clear();
                response.Write(SubmitHTML);
                response.End();
            }
        }

        return res;
    }

    /// <summary>
    /// Returns {"0",""} on success, otherwise {"-1", message}. The row must match BankType and
    /// OrderID; for types 1 to 3 it must also match the payment reference, and for type 1
    /// SaleOrderID must equal OrderID. Only while the row has no EndDateTime is the bank asked to
    /// confirm.
    /// </summary>
    internal string[] EndPayRequest(string RefID, string ResCode, long OrderID, long SaleOrderID, long SaleReferenceID, out long OnlineSettlementID, out string Name, out string Family, out long Amount, out long TotalAmount, out int PaymentKind)
    {
        bool OprDone = true;
        StatusOptions Status = StatusOptions.Started;
        OnlineSettlementID = 0;
        Amount = 0;
        TotalAmount = 0;
        PaymentKind = 0;
        Name = Family = "";
        string WarningMessage = "";

        DataBase.Engine DbEngine = new DataBase.Engine(DataBaseProvider, DataBaseConnectionString);

        if (OprDone)
        {
            string Filter = "BankType = @BankType And OrderID = @OrderID";

            DbEngine.ClearParameters();
            DbEngine.AddParameters("OrderID", OrderID);
            DbEngine.AddParameters("BankType", (int)BankType);
            switch (BankType)
            {
                case BankTypes.Pasargad:
                case BankTypes.Parsian:
                    DbEngine.AddParameters("RefID", RefID);
                    Filter += " And PaymentRefID = @RefID";
                    break;
                case BankTypes.Mellat:
                    DbEngine.AddParameters("RefID", RefID);
                    DbEngine.AddParameters("SaleOrderID", SaleOrderID.ToString());
                    Filter += " And PaymentRefID = @RefID And OrderID = @SaleOrderID";
                    break;
            }

            DataTable OdrDataTable = DbEngine.SelectData("OnlineSettlements", "OnlineSettlementId,Name,Family,PaymentKind,OrderID,EndDateTime,Amount,TaxPercent,TotalAmount", Filter);
            if (OdrDataTable == null)
            {
                OprDone = false;
                WarningMessage = "اشکال در دریافت اطلاعات از بانک اطلاعاتی، مبلغ پرداختی در اولین فرصت از طرف بانک به حساب شما برگشت داده خواهد شد";
            }
            else if (OdrDataTable.Rows.Count == 0)
            {
                WarningMessage = "کلید پرداخت اینترنتی پاس شده صحیح نمی باشد";
                OprDone = false;
            }
            else
            {
                //باید تراکنش باتمام نرسیده باشد
                if (OdrDataTable.Rows[0]["EndDateTime"] == DBNull.Value)
                {
                    Name = OdrDataTable.Rows[0]["Name"].ToString();
                    Family = OdrDataTable.Rows[0]["Family"].ToString();
                    Int32.TryParse(OdrDataTable.Rows[0]["PaymentKind"].ToString(), out PaymentKind);
                    long.TryParse(OdrDataTable.Rows[0]["OnlineSettlementId"].ToString(), out OnlineSettlementID);
                    long.TryParse(OdrDataTable.Rows[0]["Amount"].ToString(), out Amount);
                    long.TryParse(OdrDataTable.Rows[0]["TotalAmount"].ToString(), out TotalAmount);
                    long tmp;
                    long.TryParse(OdrDataTable.Rows[0]["OrderID"].ToString(), out tmp);

                    // Compares the OrderID stored in the row with the one that came back in the
                    // query string.
                    if (tmp != OrderID)
                    {
                        OprDone = false;
                        WarningMessage = "شماره سفارش رسید دیجیتالی بانک با شماره سفارش سیستم مغایرت دارد، پرداخت شما لغو گردید";
                    }

                }
                else
                {
                    OprDone = false;
                    WarningMessage = "عملیات بانکی مربوط به تراکنش جاری قبلا در سیستم ثبت و تراکنش باتمام رسیده است";
                }
            }
        }

        if (OprDone)
        {

            // Type 1: a ResCode of "0" marks the payment as paid and a verify follows. If the
            // verify fails, an inquiry can still confirm it; if that also fails, a reversal is
            // requested and OprDone stays false. Settlement is asked only after a successful
            // verify or inquiry.
            switch (BankType)
            {
                case BankTypes.Mellat:
                    BankMellat mm = null;
                    if (ResCode == "0")
                        Status = StatusOptions.Payed;
                    else
                    {
                        OprDone = false;
                        WarningMessage = getErrorCaption(ResCode);
                    }

                    if (OprDone)
                    {
                        mm = new BankMellat();
                        string[] VerifyInfo = mm.bpVerifyRequest(OrderID, SaleOrderID, SaleReferenceID);
                        if (VerifyInfo[0] == "0")
                            Status = StatusOptions.Verified;
                        else
                        {
                            OprDone = false;
                            //ممکن است در بانک امکان تایید وجود نداشته باشد
                            VerifyInfo = mm.bpInquiryRequest(OrderID, SaleOrderID, SaleReferenceID);
                            if (VerifyInfo[0] == "0")
                            {
                                Status = StatusOptions.Verified;
                                OprDone = true;
                            }
                            else
                            {
                                OprDone = false;
                                WarningMessage = "وضعیت پرداخت: " + VerifyInfo[1];
                                string[] ReversalInfo = mm.bpReversalRequest(OrderID, SaleOrderID, SaleReferenceID);
                                if (ReversalInfo[0] == "0")
                                {
                                    Status = StatusOptions.Reversaled;
                                    WarningMessage = WarningMessage + "<br/> <br/> مبلغ پرداختی به حساب شما بازگشت داده شد.";
                                }
                                else
                                {
                                    OprDone = false;
                                    WarningMessage = WarningMessage + "<br/> <br/>" + ReversalInfo[1];
                                }
                            }
                        }
                    }

                    if (OprDone)
                    {
                        if (mm == null)
                            mm = new BankMellat();
                        string[] SettleInfo = mm.bpSettleRequest(OrderID, SaleOrderID, SaleReferenceID);
                        if (SettleInfo[0] == "0")
                            Status = StatusOptions.Settlemented;
                        else
                        {
                            OprDone = false;
                            WarningMessage = SettleInfo[1];
                        }
                    }
                    break;


                // Type 2 signals success with the text "true", ignoring case and surrounding
                // spaces, and needs no further bank call here.
                case BankTypes.Pasargad:
                    if (ResCode.ToLower().Trim() == "true")
                        Status = StatusOptions.Settlemented;
                    else
                    {
                        OprDone = false;
                        WarningMessage = getErrorCaption(ResCode);
                    }
                    break;

                // Type 3: after a ResCode of "0", PaymentEnquiry on the reference confirms the
                // payment. If that fails, PinReversal is called with OrderID and SaleOrderID, and
                // SaleOrderID is 0 when this method is reached from PrepareEndPayRequest.
                // Convert.ToInt64(RefID) throws on non-numeric text.
                case BankTypes.Parsian:
                    if (ResCode == "0")
                        Status = StatusOptions.Payed;
                    else
                    {
                        OprDone = false;
                        WarningMessage = getErrorCaption(ResCode);
                    }

                    if (OprDone)
                    {
                        BankParsian p = new BankParsian();
                        string[] check = p.PaymentEnquiry(System.Convert.ToInt64(RefID));
                        if (check[0] == "0")
                            Status = StatusOptions.Settlemented;
                        else
                        {
                            OprDone = false;
                            string[] Reversal = p.PinReversal(System.Convert.ToInt32(OrderID), System.Convert.ToInt32(SaleOrderID));
                            if (Reversal[0] == "0")
                            {
                                Status = StatusOptions.Reversaled;
                                WarningMessage = "مبلغ پرداختی به حساب شما بازگشت داده شد.";
                            }
                            else
                                WarningMessage = Reversal[1];
                        }
                    }
                    break;
                // Type 4: "ok" in any case marks the payment as paid. verifyTransaction must then
                // return a positive number in [0]; otherwise [1] is looked up as an error code.
                case BankTypes.City:
                    if (ResCode.ToLower() == "ok")
                        Status = StatusOptions.Payed;
                    else
                    {
                        OprDone = false;
                        WarningMessage = getErrorCaption(ResCode);
                    }

                    if (OprDone)
                    {
                        CityBank c = new CityBank();
                        string[] check = c.verifyTransaction(RefID);
                        if (Validators.IsNumeric(check[0]) && System.Convert.ToDouble(check[0]) > 0)
                            Status = StatusOptions.Settlemented;
                        else
                        {
                            OprDone = false;
                            WarningMessage = getErrorCaption(check[1]);
                        }
                    }
                    break;
            }
        }

        // Saves the bank's identifiers, the end time and the Status reached, but only when every
        // step succeeded. A reversed payment leaves OprDone false, so it is not written here.
        if (OprDone)
        {
            DbEngine.ClearParameters();
            DbEngine.AddParameters("OnlineSettlementID", OnlineSettlementID);
            bool ret2 = DbEngine.UpdateData("OnlineSettlements", "OnlineSettlementID = @OnlineSettlementID", "SaleOrderID,SaleReferenceID,EndDateTime,Status,PaymentRefID", new object[] { SaleOrderID, SaleReferenceID, DateTime.Now, (int)Status, RefID });
            if (!ret2)
            {
                OprDone = false;
                WarningMessage = DbEngine.LastError;
            }
        }

        string[] res = new string[2];
        if (OprDone)
        {
            res[0] = "0";
            res[1] = "";
        }
        else
        {
            res[0] = "-1";
            res[1] = WarningMessage;
        }

        return res;
    }
}
}
