-- Schema of the storedb database (the store app), derived from the statements of the code
-- in src/Controllers/MyController*.cs (connections "storedb", "taldelio", "shopdb" and "orderdb", one database).
-- Columns are nullable. Numbers and ids are kept as text, as the code uses them
-- (CONVERT(int, id), CONVERT(float, amt), Convert.ToDouble / ToInt32 in C#).

-- frontcatfetch / catlistfetch / impcatfetch read SELECT * by index: [0] = id, [1] = name.
-- Category is the 'Yes' flag of impcatfetch.
CREATE TABLE CategoryMaster (
    id varchar(500),
    name varchar(500),
    Category varchar(500)
);

-- Products. Read by name only. Nothing inserts into it.
-- category holds a CategoryMaster id (guestprdlistfetch, regprdlistfetch, productcnt, the searches, allregprdlistfetch).
CREATE TABLE Productmaster (
    pid varchar(500),
    productname varchar(500),
    pcode varchar(500),
    category varchar(500),
    MRP varchar(500),
    qty varchar(500),
    punit varchar(500),
    gsttag varchar(500),
    PDESCRIPTN varchar(max)
);

-- Product variants (prddetfetch). Read by name, ORDER BY convert(int,id).
CREATE TABLE Productdet_master (
    id varchar(500),
    category varchar(500),
    productname varchar(500),
    size varchar(500),
    metal varchar(500),
    finish varchar(500),
    qty varchar(500),
    price varchar(500),
    punit varchar(500)
);

-- Per-vendor discount per category (vid = vendor id, cid = category id).
CREATE TABLE vendorCategory_master (
    vid varchar(500),
    cid varchar(500),
    disc varchar(500)
);

-- Vendors. reguser fills it positionally (10 values, in this order):
--   vid, vname (nm), email, mobileno, address (fulladd), '' , unm,
--   pwd, '' , stat ('Otp Pending', then 'Pending' after otpchk).
-- vendordet reads SELECT * by name: vname, Mobileno, address, Email. updateuser sets vname, address.
-- unnamed6 and unnamed9 are always '' and nothing names or reads them.
CREATE TABLE vendor_Master (
    vid varchar(500),
    vname varchar(500),
    email varchar(500),
    mobileno varchar(500),
    address varchar(max),
    unnamed6 varchar(500),
    unm varchar(500),
    pwd varchar(500),
    unnamed9 varchar(500),
    stat varchar(500)
);

-- insert into otp_master values(uid, otp)
CREATE TABLE otp_master (
    uid varchar(500),
    otp varchar(500)
);

-- insert into token_master values(@token, @uid)
CREATE TABLE token_master (
    token varchar(max),
    uid varchar(500)
);

-- Orders (getorder, orddet). Nothing inserts into it.
-- odt is read back as a date. amt is summed with convert(float,amt).
CREATE TABLE order_master (
    oid varchar(500),
    ono varchar(500),
    uid varchar(500),
    odt datetime,
    pid varchar(500),
    qty varchar(500),
    price varchar(500),
    amt varchar(500),
    stat varchar(500)
);
