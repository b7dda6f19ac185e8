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
-- The other lookups the admin filters name, each read from the table it looks up, with the
-- columns those filters select (the StoreHouse ones under each store column name they use).
CREATE OR REPLACE VIEW ConsumersForNickName AS SELECT NickName, Id AS ConsumerId FROM Consumers;
CREATE OR REPLACE VIEW ConsumersForMobile AS SELECT Mobile, Id AS ConsumerId FROM Consumers;
CREATE OR REPLACE VIEW TeamApplyForTeamNo AS SELECT TeamNo, Id AS TeamId FROM TeamApply;
CREATE OR REPLACE VIEW TeamApplyForTeamName AS SELECT TeamName, Id AS TeamId FROM TeamApply;
CREATE OR REPLACE VIEW ProfitObjectsActivesForId AS SELECT Name, Id AS ActivityId FROM ProfitObjectsActives;
CREATE OR REPLACE VIEW UserCardForWeChatForBrandName AS SELECT BrandName, Id AS CardId FROM UserCardForWeChat;
CREATE OR REPLACE VIEW UserCardForWeChatForTitle AS SELECT Title, Id AS CardId FROM UserCardForWeChat;
CREATE OR REPLACE VIEW PosMerchantInfoForKqMerNo AS SELECT KqMerNo, Id AS MerchantId FROM PosMerchantInfo;
CREATE OR REPLACE VIEW PosMerchantInfoForMerchantName AS SELECT MerchantName, Id AS MerchantId FROM PosMerchantInfo;
CREATE OR REPLACE VIEW PosMerchantInfoForMerchantMobile AS SELECT MerchantMobile, Id AS MerchantId FROM PosMerchantInfo;
CREATE OR REPLACE VIEW PosMerchantInfoForMerRealName AS SELECT MerRealName, Id AS MerchantId FROM PosMerchantInfo;
CREATE OR REPLACE VIEW PosMerchantInfoForMerIdcardNo AS SELECT MerIdcardNo, Id AS MerchantId FROM PosMerchantInfo;
CREATE OR REPLACE VIEW SmallStoreHouseForStoreNo AS SELECT StoreNo, Id AS StoreId FROM SmallStoreHouse;
CREATE OR REPLACE VIEW SmallStoreHouseForStoreName AS SELECT StoreName, Id AS StoreId FROM SmallStoreHouse;
CREATE OR REPLACE VIEW StoreForStoreNo AS SELECT StoreNo, Id AS StoreId FROM StoreHouse;
CREATE OR REPLACE VIEW StoreForStoreName AS SELECT StoreName AS Name, StoreName, Id AS StoreId FROM StoreHouse;
CREATE OR REPLACE VIEW StoreHouseForStoreNo AS SELECT StoreNo, Id AS StoreId, Id AS BackStoreId, Id AS OutStoreId, Id AS ToStoreId, Id AS SourceStoreId, Id AS FromStoreId FROM StoreHouse;
CREATE OR REPLACE VIEW StoreHouseForStoreName AS SELECT StoreName, Id AS StoreId, Id AS BackStoreId, Id AS OutStoreId, Id AS ToStoreId, Id AS SourceStoreId, Id AS FromStoreId FROM StoreHouse;
