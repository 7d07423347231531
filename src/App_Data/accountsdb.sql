-- Schema of the accountsdb database (the accounts app), derived from the statements of the code
-- in src/Controllers/MyController*.cs (connections "accountsdb" and "obvirixledger", one database).
-- Columns are nullable. Numbers and ids are kept as text, as the code writes them.
-- datetime only where the code stores a yyyyMMdd value and orders or reads a date back.

-- createacc / accedit insert with a column list. accdet and myaccdet (SELECT *) read by name.
CREATE TABLE account_master (
    PA_NO varchar(500),
    PA_NAME varchar(500),
    PA_ADDRESS varchar(max),
    email varchar(500),
    phno varchar(500),
    compnynm varchar(500),
    banknm varchar(500),
    accno varchar(500),
    gstno varchar(500),
    panno varchar(500),
    state varchar(500)
);

-- amtrec (cr_amt) / amtpay (dr_amt) insert with a column list, tdate as convert(varchar,yyyyMMdd,1).
-- achistory reads SELECT * by name, ORDER BY tdate, CONVERT(INT,t_NO).
CREATE TABLE ledger (
    T_NO varchar(500),
    PA_NO varchar(500),
    tdate datetime,
    cr_amt varchar(500),
    dr_amt varchar(500),
    account_name varchar(500),
    narration varchar(max)
);
