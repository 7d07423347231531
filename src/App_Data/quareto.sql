-- Schema of the quareto database (the transport app), derived from the statements of the code
-- in src/Controllers/MyController*.cs (connection "quareto").
-- Columns are nullable. Numbers and ids are kept as text, as the code writes them
-- (it uses CONVERT(int|float, ...) and ISNUMERIC on them). datetime only where the code
-- stores a yyyyMMdd value and compares, orders or reads a date back.

-- logindata: SELECT uid, unm, pwd, bid, previlleges, nm ... where unm=@unm and pwd=@pwd
CREATE TABLE user_master (
    uid varchar(500),
    unm varchar(500),
    pwd varchar(500),
    bid varchar(500),
    previlleges varchar(500),
    nm varchar(500)
);

-- Trips to deliver. Read with SELECT * by column name only (mypendingtrip, delinfo).
-- Nothing inserts into it. deliveryinsert only sets stat='Confirmed'. mypendingtrip lists stat='Pending'.
CREATE TABLE Vehicle_Tripmaster (
    tno varchar(500),
    srno varchar(500),
    tripfrm varchar(500),
    up varchar(500),
    uadd varchar(max),
    qty varchar(500),
    punit varchar(500),
    frght varchar(500),
    advance varchar(500),
    vno varchar(500),
    PA_no varchar(500),
    stat varchar(500)
);

-- Deliveries. Filled by the positional insert of deliveryinsert (11 values, in this order):
--   col1 tno, col2 srno, col3 PAno (the driver uid, also the ledger pa_no), col4 up,
--   col5 uadd, col6 vno (the ledger text 'Trip Freight Vno. ' + col6), col7 qty,
--   col8 frght (the paid freight, booked to the ledger when > 0),
--   then the ledger t_no ('' when nothing was paid), tdate (yyyyMMdd), ttime (HH:mm:ss).
-- Read by name (mycompletedtrip, delinfo): tno, srno, up, uadd, vno, qty, frght, tdate, PAno.
-- The places of up / uadd / qty among col4, col5, col7 are not fixed by the code.
-- They follow the order of the answer of mypendingtrip (up, uadd, qty).
CREATE TABLE Vehicle_delmaster (
    tno varchar(500),
    srno varchar(500),
    PAno varchar(500),
    up varchar(500),
    uadd varchar(max),
    vno varchar(500),
    qty varchar(500),
    frght varchar(500),
    ltno varchar(500),
    tdate datetime,
    ttime varchar(500)
);

-- Trips whose every stop is delivered: insert into vehicle_compmaster values(@t)
CREATE TABLE vehicle_compmaster (
    tno varchar(500)
);

-- Driver ledger. Written with column lists by deliveryinsert (dr_amt), kharchainsert (cr_amt)
-- and jamainsert (dr_amt). Read by ledgerstmt (sums with ISNUMERIC/CONVERT(float) and SELECT * by name).
CREATE TABLE ledger (
    t_no varchar(500),
    t_date datetime,
    pa_no varchar(500),
    description varchar(max),
    dr_amt varchar(500),
    cr_amt varchar(500),
    vtype varchar(500),
    pmode varchar(500)
);

-- acccatdetails: SELECT distinct catnm FROM accat_master
CREATE TABLE accat_master (
    catnm varchar(500)
);
