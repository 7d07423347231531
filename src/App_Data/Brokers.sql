-- Schema of the Brokers database (the deals of the brokers, deliveries and payments), derived from
-- the statements of the code in src/Controllers/MyController*.cs (connection "Brokers").
-- Columns are nullable. Numbers and ids are kept as text, as the code writes them
-- (it uses CONVERT(int|float, ...) and ISNUMERIC on them). datetime only where the code
-- stores a yyyyMMdd value and compares, orders or reads a date back.

-- Parties. partysave inserts with a column list (PA_NO ... compid). It puts panno into vatno
-- and fssai into FSSAI (read by orderinsert*). Read by name (SELECT *). GST_APPLICABLE (the area
-- of paymentreminder / partyareasearch) is read but nothing writes it.
CREATE TABLE party_master (
    PA_NO varchar(500),
    PA_NAME varchar(500),
    CPA_ADDRESS varchar(max),
    contactno varchar(500),
    email varchar(500),
    vatno varchar(500),
    gstno varchar(500),
    actype varchar(500),
    offpa_no varchar(500),
    compid varchar(500),
    GST_APPLICABLE varchar(500),
    FSSAI varchar(500)
);

-- Items. Nothing inserts into it.
CREATE TABLE itemmaster (
    pno varchar(500),
    pname varchar(500),
    ptype varchar(500),
    compid varchar(500),
    sopen varchar(500),
    srate varchar(500),
    prate varchar(500),
    sbc varchar(500),
    pbc varchar(500)
);

-- Companies (the broker). pwdchng reads and updates pwd.
CREATE TABLE comp_master (
    cid varchar(500),
    cnm varchar(500),
    cadd varchar(max),
    compinitial varchar(500),
    shtype varchar(500),
    pwd varchar(500)
);

-- Deal PDF numbers: insert into pdf_master values('n')
CREATE TABLE pdf_master (
    pid varchar(500)
);

-- Sale half of a deal. Filled positionally by orderinsert / orderinsert1 / orderinsert2 (19 values):
--   tdate, tno, pano (seller = spaid), opno (buyer = ppaid), pid, qty, rate (price), bkg_rate (sbkg),
--   '0', '' , packaging_in_qlt (pkg), sbc, compid, '' , stat ('Pending'), wt, brand, terms, sdt.
-- Read by name: saleorder (sr.*), delpendingsaudafetch, deldet, itemorder, orderdel (offtno).
-- offtno is one of the two '' places (10 or 14, the code does not say which). unnamed9 / unnamed14
-- are never named or read.
CREATE TABLE sale_register (
    tdate datetime,
    tno varchar(500),
    pano varchar(500),
    opno varchar(500),
    pid varchar(500),
    qty varchar(500),
    rate varchar(500),
    bkg_rate varchar(500),
    unnamed9 varchar(500),
    offtno varchar(500),
    packaging_in_qlt varchar(500),
    sbc varchar(500),
    compid varchar(500),
    unnamed14 varchar(500),
    stat varchar(500),
    wt varchar(500),
    brand varchar(500),
    terms varchar(max),
    sdt datetime
);

-- Purchase half of a deal, the same 19 places with the parties swapped:
--   pano = buyer (ppaid), opno = seller (spaid), bkg_rate = pbkg, pbc = pbc.
-- purchaseorder reads pr.* by name as PACKAGING_in_qtl (not _qlt) and pbc, and takes sbc from
-- sale_register, so this table must have packaging_in_qtl and pbc and no sbc column.
CREATE TABLE Purchase_register (
    tdate datetime,
    tno varchar(500),
    pano varchar(500),
    opno varchar(500),
    pid varchar(500),
    qty varchar(500),
    rate varchar(500),
    bkg_rate varchar(500),
    unnamed9 varchar(500),
    offtno varchar(500),
    packaging_in_qtl varchar(500),
    pbc varchar(500),
    compid varchar(500),
    unnamed14 varchar(500),
    stat varchar(500),
    wt varchar(500),
    brand varchar(500),
    terms varchar(max),
    sdt datetime
);

-- Deliveries against deals. DELSAVE / DELSAVE1 / DELEDIT / DELEDIT1 insert with a column list.
-- sid = seller (pano), pid = buyer (opano), pno = item, ono = the sale_register tno.
-- billdt is stored as dd-MM-yyyy text and read with Convert(datetime,billdt,103).
-- dr_qty is never written (stays NULL) and is tested with "dr_qty is null or dr_qty=''".
CREATE TABLE item_ledger (
    TNO varchar(500),
    t_date datetime,
    ono varchar(500),
    sid varchar(500),
    pid varchar(500),
    pno varchar(500),
    cr_qty varchar(500),
    dr_qty varchar(500),
    rate varchar(500),
    bhada varchar(500),
    bhadatype varchar(500),
    netamt varchar(500),
    billdt varchar(500),
    billno varchar(500),
    compid varchar(500),
    vno varchar(500),
    othexp varchar(500),
    weight varchar(500)
);

-- Deals fully delivered: insert into tot_bill values(@oid, @compid, '')
-- unnamed3 is always '' and never read.
CREATE TABLE tot_bill (
    ono varchar(500),
    compid varchar(500),
    unnamed3 varchar(500)
);

-- Payment reminders: insert into pay_reminder values(convert(varchar,@remdt,1), @tno, @compid)
-- schdt is compared with today (todayspaymentreminder) and read back as a date (deldet).
CREATE TABLE pay_reminder (
    schdt datetime,
    tno varchar(500),
    compid varchar(500)
);

-- Payments. paymentsave / paymentupdate fill it positionally (19 values, in this order):
--   tdate, tno, pano, opno, vno (= item_ledger.ono), bno, bamt, bdt, pmode, cno, bank,
--   vatav, freight (fr), otherdisc (odisc), amount (amt), itno (= item_ledger.tno), compid, '' , remark.
-- Read by name (paymentdetails SELECT pr.*, the lists, the sums). unnamed18 is always '' and never read.
CREATE TABLE payment_register (
    tdate datetime,
    tno varchar(500),
    pano varchar(500),
    opno varchar(500),
    vno varchar(500),
    bno varchar(500),
    bamt varchar(500),
    bdt varchar(500),
    pmode varchar(500),
    cno varchar(500),
    bank varchar(500),
    vatav varchar(500),
    freight varchar(500),
    otherdisc varchar(500),
    amount varchar(500),
    itno varchar(500),
    compid varchar(500),
    unnamed18 varchar(500),
    remark varchar(max)
);

-- Deliveries fully paid: insert into bill_payment values(@itno, @compid, @ono)
CREATE TABLE bill_payment (
    tno varchar(500),
    compid varchar(500),
    ono varchar(500)
);

-- Early-payment discount by days since the bill. Nothing inserts into it.
-- frday / today are compared with Convert(float, ...).
CREATE TABLE disc_master (
    pno varchar(500),
    compid varchar(500),
    frday varchar(500),
    today varchar(500),
    disc varchar(500)
);

-- Deferred deletes, written by orderdel (4 values): the DELETE statement text,
-- convert(varchar,yyyyMMdd) (no style, never read back so kept as text), 'Pending', compid.
CREATE TABLE onquerymaster (
    qry varchar(max),
    qdate varchar(500),
    stat varchar(500),
    compid varchar(500)
);
