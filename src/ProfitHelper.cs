/*
 * Carries channel records into the SpModels database. Each StartListen*Do method takes one record
 * that is already parsed and checks the channel table for its key. It then adds the channel row
 * and, for merchants, trades and flux, the internal copies, and saves them all with a single
 * SaveChanges. StartListenSplitAccount reads its own input instead: it pops JSON strings from a
 * Redis list one at a time and parses each into a dictionary itself. Each record gets its own
 * context, opened and disposed inside the call, so nothing is carried from one record to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library;
using MySystem.SpModels;
using Newtonsoft.Json;

namespace MySystem.Helper
{
    /// <summary>
    /// The acquirer intake: turns the records a channel pushes (one string-to-string dictionary
    /// each, keyed by the property names of the Kq*/Kss* classes) into rows of the SpModels
    /// database. The channel record is kept as it came, in its own table keyed by its channel key,
    /// and the internal copy is written with Status 1, the state the SycnSp* workers pick up to
    /// carry it into the main database. A record whose channel key is already there is skipped; a
    /// record missing a field (the dictionary has no such key) is logged and skipped, so the
    /// caller's drain goes on with the next one.
    /// </summary>
    public class ProfitHelper
    {
        /// <summary>
        /// The only instance, held on by the private constructor below. The class has no fields, so
        /// callers running at the same time share nothing but the database.
        /// </summary>
        public static readonly ProfitHelper Instance = new ProfitHelper();
        private ProfitHelper() { }

        /// <summary>
        /// A merchant. The Kq channel (lists named kq_…) sends KqMerchant, which also carries the
        /// terminal and its bind date, so it gives a BindRecord too (SycnSpBindService binds the
        /// machine and maps the merchant number, which SycnSpMerchantService needs). Any other
        /// channel sends KssMerchant, whose binding comes on its own. Both give a Merchants row.
        /// </summary>
        public void StartListenMerchantDo(Dictionary<string, string> data, bool isKq)
        {
            // Even the first dictionary lookup sits inside the try. A missing key, a date that
            // DateTime.Parse rejects or a database error therefore ends only this record.
            try
            {
                // A fresh context per record means nothing tracked for an earlier record can be
                // saved with this one. The early returns below dispose it without saving anything.
                using (var db = new SpModels.WebCMSEntities())
                {
                    string MerNo = data["MerNo"];
                    // isKq picks both the channel table that holds the key and the set of fields
                    // read. A Kss record is never asked for MerSnNo or MerBindDate, and a Kq
                    // record is never asked for MerStatus, MerAuditDate or AgentName.
                    if (isKq)
                    {
                        // The duplicate check looks only at KqMerchant, not at Merchants.
                        // Returning here leaves nothing added to the context.
                        if (db.KqMerchant.Any(m => m.MerNo == MerNo)) return;
                        // .Entity gives back the object just added, so the copies below read
                        // values that ToDate has already converted instead of parsing the strings
                        // again.
                        var kq = db.KqMerchant.Add(new KqMerchant()
                        {
                            MerNo = MerNo,
                            UpdateTime = ToDate(data["UpdateTime"]),
                            CreateTime = ToDate(data["CreateTime"]),
                            Remark = data["Remark"],
                            City = data["City"],
                            Province = data["Province"],
                            SourceType = data["SourceType"],
                            BizEnterName = data["BizEnterName"],
                            BizEnterNo = data["BizEnterNo"],
                            MerRealName = data["MerRealName"],
                            MerIdcardNo = data["MerIdcardNo"],
                            MerBindDate = ToDate(data["MerBindDate"]),
                            MerRegDate = ToDate(data["MerRegDate"]),
                            MerSnNo = data["MerSnNo"],
                            ProductType = data["ProductType"],
                            MerMobile = data["MerMobile"],
                            MerName = data["MerName"],
                        }).Entity;
                        // CreateDate is the local time of intake, while CreateTime and UpdateTime
                        // carry the channel's own times. This copy takes SnNo from MerSnNo and
                        // leaves the Kss-only fields (MerStatus, MerAuditDate, AgentName) unset.
                        db.Merchants.Add(new Merchants()
                        {
                            CreateDate = DateTime.Now,
                            Status = 1,
                            SnNo = kq.MerSnNo,
                            CreateTime = kq.CreateTime,
                            UpdateTime = kq.UpdateTime,
                            Remark = kq.Remark,
                            City = kq.City,
                            Province = kq.Province,
                            ProductType = kq.ProductType,
                            MerRegDate = kq.MerRegDate,
                            MerIdcardNo = kq.MerIdcardNo,
                            MerMobile = kq.MerMobile,
                            MerRealName = kq.MerRealName,
                            MerName = kq.MerName,
                            MerNo = kq.MerNo,
                        });
                        // The bind row's CreateTime is the merchant's bind date, not its creation
                        // time. For example, a merchant created on one day and bound two days
                        // later gets the later day here.
                        db.BindRecord.Add(new BindRecord()
                        {
                            CreateDate = DateTime.Now,
                            Status = 1,
                            CreateTime = kq.MerBindDate,
                            UpdateTime = kq.UpdateTime,
                            ProductType = kq.ProductType,
                            MerSnNo = kq.MerSnNo,
                            MerName = kq.MerName,
                            MerNo = kq.MerNo,
                        });
                    }
                    else
                    {
                        // Same skip rule as the Kq branch, checked against KssMerchant.
                        if (db.KssMerchant.Any(m => m.MerNo == MerNo)) return;
                        var kss = db.KssMerchant.Add(new KssMerchant()
                        {
                            MerNo = MerNo,
                            UpdateTime = ToDate(data["UpdateTime"]),
                            CreateTime = ToDate(data["CreateTime"]),
                            Remark = data["Remark"],
                            City = data["City"],
                            Province = data["Province"],
                            ProductType = data["ProductType"],
                            MerStatus = data["MerStatus"],
                            MerAuditDate = ToDate(data["MerAuditDate"]),
                            MerRegDate = ToDate(data["MerRegDate"]),
                            MerIdcardNo = data["MerIdcardNo"],
                            MerMobile = data["MerMobile"],
                            MerRealName = data["MerRealName"],
                            AgentName = data["AgentName"],
                            MerName = data["MerName"],
                        }).Entity;
                        // This copy has no SnNo, because KssMerchant carries no terminal.
                        db.Merchants.Add(new Merchants()
                        {
                            CreateDate = DateTime.Now,
                            Status = 1,
                            CreateTime = kss.CreateTime,
                            UpdateTime = kss.UpdateTime,
                            Remark = kss.Remark,
                            City = kss.City,
                            Province = kss.Province,
                            ProductType = kss.ProductType,
                            MerStatus = kss.MerStatus,
                            MerAuditDate = kss.MerAuditDate,
                            MerRegDate = kss.MerRegDate,
                            MerIdcardNo = kss.MerIdcardNo,
                            MerMobile = kss.MerMobile,
                            MerRealName = kss.MerRealName,
                            AgentName = kss.AgentName,
                            MerName = kss.MerName,
                            MerNo = kss.MerNo,
                        });
                    }
                    // One save covers every row added above. EF Core runs it in a transaction by
                    // default, so the channel row and its copies are stored together or not at
                    // all. A failed save also leaves the key absent, so a later delivery of the
                    // same record passes the check again.
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // The log entry holds the time, the full exception and the record re-serialised as
                // JSON, under a title for merchant intake. The caller gets no signal that the
                // record was dropped.
                function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString() + "\n" + JsonConvert.SerializeObject(data), "渠道商户数据入库异常");
            }
        }

        /// <summary>
        /// A trade (the Kq trade callback, KqTradeCallBack, keyed by its reference number
        /// TradeReferNo), copied to TradeRecord with that number as its serials: SycnSpTradeService
        /// books it by TradeSerialNo into the main ledger. Without a record there is nothing to do.
        /// </summary>
        public void StartListenTradeDo(Dictionary<string, string> data = null)
        {
            // A null record returns before the try, so it is not logged, unlike a record that is
            // missing keys.
            if (data == null) return;
            try
            {
                using (var db = new SpModels.WebCMSEntities())
                {
                    string TradeReferNo = data["TradeReferNo"];
                    if (db.KqTradeCallBack.Any(m => m.TradeReferNo == TradeReferNo)) return;
                    // Amounts go through ToMoney and the create and update times through ToDate.
                    // TradeTime and TradeDate are kept as the channel's strings, so they are never
                    // parsed or checked.
                    var kq = db.KqTradeCallBack.Add(new KqTradeCallBack()
                    {
                        MerNo = data["MerNo"],
                        UpdateTime = ToDate(data["UpdateTime"]),
                        CreateTime = ToDate(data["CreateTime"]),
                        Remark = data["Remark"],
                        ReceiptType = data["ReceiptType"],
                        IsStoreCashier = data["IsStoreCashier"],
                        DigAmt = ToMoney(data["DigAmt"]),
                        DigAmtFlag = data["DigAmtFlag"],
                        MerMobile = data["MerMobile"],
                        DeviceType = data["DeviceType"],
                        TradeSnNo = data["TradeSnNo"],
                        BankCardType = data["BankCardType"],
                        SerEntryMode = data["SerEntryMode"],
                        TradeType = data["TradeType"],
                        TradeTime = data["TradeTime"],
                        TradeDate = data["TradeDate"],
                        ErrorMsg = data["ErrorMsg"],
                        ErrorCode = data["ErrorCode"],
                        TradeStatus = data["TradeStatus"],
                        ProductType = data["ProductType"],
                        DiscountRateFlag = data["DiscountRateFlag"],
                        BankAuthCode = data["BankAuthCode"],
                        TradeReferNo = TradeReferNo,
                        TradeAmount = ToMoney(data["TradeAmount"]),
                        MerName = data["MerName"],
                    }).Entity;
                    // Unlike the merchant copy, CreateDate and UpdateDate take the channel's
                    // times, so they are null whenever the channel sent those fields empty.
                    // ChannelSerial, TradeSerialNo and TradeReferNo all get the same reference
                    // number.
                    db.TradeRecord.Add(new TradeRecord()
                    {
                        CreateDate = kq.CreateTime,
                        UpdateDate = kq.UpdateTime,
                        Status = 1,
                        ChannelSerial = kq.TradeReferNo,
                        TradeSerialNo = kq.TradeReferNo,
                        Remark = kq.Remark,
                        ReceiptType = kq.ReceiptType,
                        IsStoreCashier = kq.IsStoreCashier,
                        DigAmt = kq.DigAmt,
                        DigAmtFlag = kq.DigAmtFlag,
                        MerMobile = kq.MerMobile,
                        DeviceType = kq.DeviceType,
                        TradeSnNo = kq.TradeSnNo,
                        BankCardType = kq.BankCardType,
                        SerEntryMode = kq.SerEntryMode,
                        TradeType = kq.TradeType,
                        TradeTime = kq.TradeTime,
                        TradeDate = kq.TradeDate,
                        ErrorMsg = kq.ErrorMsg,
                        ErrorCode = kq.ErrorCode,
                        TradeStatus = kq.TradeStatus,
                        ProductType = kq.ProductType,
                        DiscountRateFlag = kq.DiscountRateFlag,
                        BankAuthCode = kq.BankAuthCode,
                        TradeReferNo = kq.TradeReferNo,
                        TradeAmount = kq.TradeAmount,
                        MerName = kq.MerName,
                        MerNo = kq.MerNo,
                    });
                    // Saves the channel row and the trade copy together, as in the merchant
                    // intake.
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Same logging as the merchant intake, under the trade title.
                function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString() + "\n" + JsonConvert.SerializeObject(data), "渠道交易数据入库异常");
            }
        }

        /// <summary>
        /// A flux record (KqTradeFlux, keyed by KqTradeSeq), copied to TradeFluxRecord.
        /// </summary>
        public void StartListenFluxDo(Dictionary<string, string> data)
        {
            try
            {
                using (var db = new SpModels.WebCMSEntities())
                {
                    string KqTradeSeq = data["KqTradeSeq"];
                    // The key is the channel sequence alone; a repeat of it is skipped even if its
                    // amounts or status differ.
                    if (db.KqTradeFlux.Any(m => m.KqTradeSeq == KqTradeSeq)) return;
                    // SettleFee, FeeAmount, DigAmt and TradeAmount go through ToMoney, so one
                    // malformed amount drops the whole record. BankCardNo is stored as sent.
                    var kq = db.KqTradeFlux.Add(new KqTradeFlux()
                    {
                        MerNo = data["MerNo"],
                        DeviceNetwork = data["DeviceNetwork"],
                        TerminalNo = data["TerminalNo"],
                        InputModel = data["InputModel"],
                        KqTradeSeq = KqTradeSeq,
                        BillType = data["BillType"],
                        SourceType = data["SourceType"],
                        BizEnterName = data["BizEnterName"],
                        BizEnterNo = data["BizEnterNo"],
                        SmallDouble = data["SmallDouble"],
                        SettleFee = ToMoney(data["SettleFee"]),
                        SettleMethod = data["SettleMethod"],
                        FeeAmount = ToMoney(data["FeeAmount"]),
                        BankCardNo = data["BankCardNo"],
                        UpdateTime = ToDate(data["UpdateTime"]),
                        CreateTime = ToDate(data["CreateTime"]),
                        Remark = data["Remark"],
                        DigAmt = ToMoney(data["DigAmt"]),
                        DigAmtFlag = data["DigAmtFlag"],
                        TradeSnNo = data["TradeSnNo"],
                        BankCardType = data["BankCardType"],
                        TradeTime = data["TradeTime"],
                        TradeDate = data["TradeDate"],
                        TradeStatus = data["TradeStatus"],
                        ProductType = data["ProductType"],
                        TradeAmount = ToMoney(data["TradeAmount"]),
                        MerName = data["MerName"],
                    }).Entity;
                    // Every channel field is carried over except Remark, with CreateTime and
                    // UpdateTime becoming CreateDate and UpdateDate.
                    db.TradeFluxRecord.Add(new TradeFluxRecord()
                    {
                        CreateDate = kq.CreateTime,
                        UpdateDate = kq.UpdateTime,
                        Status = 1,
                        ProductType = kq.ProductType,
                        DeviceNetwork = kq.DeviceNetwork,
                        TerminalNo = kq.TerminalNo,
                        InputModel = kq.InputModel,
                        KqTradeSeq = kq.KqTradeSeq,
                        BillType = kq.BillType,
                        SourceType = kq.SourceType,
                        BizEnterName = kq.BizEnterName,
                        BizEnterNo = kq.BizEnterNo,
                        SmallDouble = kq.SmallDouble,
                        SettleFee = kq.SettleFee,
                        SettleMethod = kq.SettleMethod,
                        FeeAmount = kq.FeeAmount,
                        BankCardNo = kq.BankCardNo,
                        DigAmt = kq.DigAmt,
                        DigAmtFlag = kq.DigAmtFlag,
                        TradeSnNo = kq.TradeSnNo,
                        BankCardType = kq.BankCardType,
                        TradeTime = kq.TradeTime,
                        TradeDate = kq.TradeDate,
                        TradeStatus = kq.TradeStatus,
                        TradeAmount = kq.TradeAmount,
                        MerName = kq.MerName,
                        MerNo = kq.MerNo,
                    });
                    // Saves the channel row and the flux copy together.
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Same logging, under the flux title.
                function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString() + "\n" + JsonConvert.SerializeObject(data), "渠道流水数据入库异常");
            }
        }

        /// <summary>
        /// A stage reward (达标, KssStageRwd), kept in its channel table, one row per merchant,
        /// campaign and stage. No internal copy or worker reads it further.
        /// </summary>
        public void StartListenStandardDo(Dictionary<string, string> data)
        {
            try
            {
                using (var db = new SpModels.WebCMSEntities())
                {
                    string MerNo = data["MerNo"];
                    string ActNo = data["ActNo"];
                    string MerStdStage = data["MerStdStage"];
                    // The key is the three strings together. The same merchant and campaign at a
                    // new stage makes a new row. A repeat of a stage already stored is skipped,
                    // even if its status or date has changed since.
                    if (db.KssStageRwd.Any(m => m.MerNo == MerNo && m.ActNo == ActNo && m.MerStdStage == MerStdStage)) return;
                    // Only the channel table gets a row. MerStdDate and MerBindDate go through
                    // ToDate, so a malformed one drops the record.
                    db.KssStageRwd.Add(new KssStageRwd()
                    {
                        MerNo = MerNo,
                        UpdateTime = ToDate(data["UpdateTime"]),
                        CreateTime = ToDate(data["CreateTime"]),
                        Remark = data["Remark"],
                        NewFlag = data["NewFlag"],
                        MerStdStatus = data["MerStdStatus"],
                        MerStdDate = ToDate(data["MerStdDate"]),
                        MerStdStage = MerStdStage,
                        ActName = data["ActName"],
                        ActNo = ActNo,
                        MerSnNo = data["MerSnNo"],
                        MerBindDate = ToDate(data["MerBindDate"]),
                        ProductType = data["ProductType"],
                        MerName = data["MerName"],
                        AgentName = data["AgentName"],
                    });
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString() + "\n" + JsonConvert.SerializeObject(data), "渠道阶段奖励入库异常");
            }
        }

        /// <summary>
        /// Split-account (分润) records: drains the Redis list "SplitAccount", named after the job
        /// that calls this, into ProfitRecord with Status 1, one row per OrderNo.
        /// </summary>
        public void StartListenSplitAccount()
        {
            // Takes from the tail of the list. The drain ends at the first pop that gives null or
            // an empty string.
            string item = RedisDbconn.Instance.RPop<string>("SplitAccount");
            while (!string.IsNullOrEmpty(item))
            {
                // The try is inside the loop, so a bad item is logged and the next pop at the
                // bottom still runs.
                try
                {
                    // An item that does not parse into a string-to-string map throws here and is
                    // logged as raw text.
                    var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(item);
                    using (var db = new SpModels.WebCMSEntities())
                    {
                        string OrderNo = data["OrderNo"];
                        // An if is used here instead of the early return the other methods use. A
                        // return would end the whole drain and leave the remaining items on the
                        // list.
                        if (!db.ProfitRecord.Any(m => m.OrderNo == OrderNo))
                        {
                            // Every field is stored as the string sent, with no ToDate or ToMoney.
                            // Amounts and dates are therefore not checked here; only a missing key
                            // fails the item.
                            db.ProfitRecord.Add(new ProfitRecord()
                            {
                                CreateDate = DateTime.Now,
                                Status = 1,
                                TopOrgNo = data["TopOrgNo"],
                                CreateTime = data["CreateTime"],
                                ApplyDay = data["ApplyDay"],
                                ActualIncomeAmt = data["ActualIncomeAmt"],
                                IncomeScale = data["IncomeScale"],
                                RateFee = data["RateFee"],
                                ProfitRate = data["ProfitRate"],
                                ActualCouponAmt = data["ActualCouponAmt"],
                                CouponAmt = data["CouponAmt"],
                                ProfitCost = data["ProfitCost"],
                                OriginalFee = data["OriginalFee"],
                                OriginalRate = data["OriginalRate"],
                                BalanceDirection = data["BalanceDirection"],
                                ValueType = data["ValueType"],
                                OrderNo = OrderNo,
                                Amount = data["Amount"],
                                OrganizationName = data["OrganizationName"],
                                OrganizationNumber = data["OrganizationNumber"],
                                RequestId = data["RequestId"],
                            });
                            // One save per item. The item has already been popped, so one whose
                            // save fails is gone from the list and remains only in the log.
                            db.SaveChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the raw popped string rather than a re-serialised map, since the
                    // parsing itself may be what failed.
                    function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString() + "\n" + item, "渠道分账数据入库异常");
                }
                // Pops again for the next pass of the loop, which stops once nothing is left.
                item = RedisDbconn.Instance.RPop<string>("SplitAccount");
            }
        }

        /// <summary>
        /// A channel date; empty is null.
        /// </summary>
        private static DateTime? ToDate(string value)
        {
            // DateTime.Parse uses the current culture and throws on any non-empty text it cannot
            // read, whitespace included. That exception reaches the caller's catch, so the whole
            // record is dropped.
            return string.IsNullOrEmpty(value) ? null : DateTime.Parse(value);
        }

        /// <summary>
        /// A channel amount; empty or not a number is 0.
        /// </summary>
        private static decimal ToMoney(string value)
        {
            // Whatever CheckNum returns must parse as a decimal; otherwise decimal.Parse throws
            // and the caller drops the whole record.
            return decimal.Parse(function.CheckNum(value));
        }
    }
}
