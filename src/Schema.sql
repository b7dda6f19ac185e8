-- Tables that only raw SQL touches; the start runs this on the main database after the
-- contexts have created theirs.
CREATE TABLE IF NOT EXISTS TmpUsers (
  Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  MakerCode varchar(64), RealName varchar(64), Mobile varchar(32),
  UpRealName varchar(64), UpMakerCode varchar(64), TopRealName varchar(64), TopMakerCode varchar(64),
  UserLevel int NOT NULL DEFAULT 0, Withdraw int NOT NULL DEFAULT 0, CreateDate datetime
);
CREATE TABLE IF NOT EXISTS TmpStoreHouse (
  Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  StoreCode varchar(64), StoreName varchar(128), StoreAddress varchar(255), ManageMakerCode varchar(64),
  Manager varchar(64), ManageMobile varchar(32), ManageEmail varchar(128), MakerCode varchar(64),
  LimitMakerCode varchar(64), StoreKind varchar(32), Status varchar(16), CreateMan varchar(64), CreateDate datetime
);
CREATE TABLE IF NOT EXISTS PosMerchantTradeSummay (
  Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  MerchantId int NOT NULL DEFAULT 0, BrandId int NOT NULL DEFAULT 0, TradeDate varchar(8), TradeMonth varchar(6),
  TradeAmount decimal(18,2) NOT NULL DEFAULT 0, CreateDate datetime
);
CREATE TABLE IF NOT EXISTS Articles (
  Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ColId varchar(64)
);
-- Some admin filters name the user lookups UsersForMakerCode and UsersForRealName.
CREATE OR REPLACE VIEW UsersForMakerCode AS SELECT * FROM UserForMakerCode;
CREATE OR REPLACE VIEW UsersForRealName AS SELECT * FROM UserForRealName;
