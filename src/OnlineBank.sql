-- Tables of OnlineBank (SQL Server).

-- One row a gateway: Authentication is Security.Cryptography.Encrypt of the bank's credentials
-- (Mellat and Pasargad: "terminal,user,password" / "terminal,merchant,private key"; Parsian: the pin;
-- City: "terminal,merchant").
CREATE TABLE OnlineBanks (
    BankType        int             NOT NULL PRIMARY KEY,   -- OnlineBank.BankTypes
    Authentication  nvarchar(4000)  NOT NULL,
    Enabled         bit             NOT NULL DEFAULT 1,
    NextOrderID     bigint          NOT NULL DEFAULT 1
);

-- One row a payment.
CREATE TABLE OnlineSettlements (
    OnlineSettlementId  bigint          IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BankType            int             NOT NULL,
    OrderID             bigint          NOT NULL,
    PaymentRefID        nvarchar(200)   NULL,
    Name                nvarchar(100)   NULL,
    Family              nvarchar(100)   NULL,
    TelNo               nvarchar(50)    NULL,
    Amount              bigint          NOT NULL,
    TaxPercent          int             NOT NULL,
    TotalAmount         bigint          NOT NULL,
    Des                 nvarchar(1000)  NULL,
    PaymentKind         int             NOT NULL,
    Status              int             NOT NULL,               -- OnlineBank.StatusOptions
    StartDateTime       datetime        NOT NULL,
    EndDateTime         datetime        NULL,
    SaleOrderID         bigint          NULL,
    SaleReferenceID     bigint          NULL
);
