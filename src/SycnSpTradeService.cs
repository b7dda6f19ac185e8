/*
 * Copies one terminal's raw trades from the Sp database into the main database for a time window.
 * Each trade is first screened: trades with entry mode N and one of three fixed amounts,
 * discount-flagged trades, and product 7 trades without status "00" are only marked Status 2. Each
 * other trade is normalised by machine brand (amount scale, card type, QR, VIP and pay type) and
 * inserted as a main TradeRecord unless one with the same serial exists. Its amount is added to
 * the machine's credit or debit totals, which can activate the machine and its merchant. dbSp
 * holds the source status and dbSt holds the main data.
 */
using Library;
using Microsoft.EntityFrameworkCore.Internal;
using MySystem.Models;
using MySystem.SpModels;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// Singleton with no state. Start does all its work on the caller's thread.
    /// </summary>
    public class SycnSpTradeService
    {
        public static readonly SycnSpTradeService Instance = new SycnSpTradeService();

        private SycnSpTradeService()
        {

        }

        /// <summary>
        /// PosSn is matched against the source TradeSnNo. start is inclusive and end exclusive on
        /// CreateDate. Running again over an overlapping window inserts nothing twice, because
        /// insertion first checks for an existing RecordNo.
        /// </summary>
        public void Start(string PosSn,DateTime start,DateTime end)
        {
            var dbSp = new MySystem.SpModels.WebCMSEntities();
            var dbSt = new MySystem.Models.WebCMSEntities();

            // The query does not filter on Status, so trades already marked 2 are read again.
            // ToList loads them all before the loop, so the saves inside the loop don't run
            // against an open query.
            var list = dbSp.TradeRecord.Where(m => m.CreateDate >= start && m.CreateDate < end && m.TradeSnNo == PosSn);
            foreach (var trade in list.ToList())
            {
                // doIt stays true only if none of the three screens below matches. Each matching
                // screen marks the trade Status 2 and saves, so a trade matching several screens
                // is marked more than once.
                bool doIt = true;
                #region 密码验证
                if (trade.SerEntryMode == "N")
                {
                    // With entry mode N, any of these three raw amounts diverts the trade and
                    // nothing is inserted. For ProductType "1", the amount formatted to two
                    // decimals is also stored in the machine's SeoKeyword, which the first-amount
                    // and help checks later parse.
                    if (trade.TradeAmount == 9900 || trade.TradeAmount == 19900 || trade.TradeAmount == 29900)
                    {
                        doIt = false;
                        var posFor = dbSt.MachineForMerNo.FirstOrDefault(m => m.MerNo == trade.MerNo) ?? new MachineForMerNo();
                        var pos = dbSt.PosMachinesTwo.FirstOrDefault(m => m.Id == posFor.SnId);
                        if (pos != null)
                        {
                            if (trade.SerEntryMode == "N" && trade.ProductType == "1")
                            {
                                pos.SeoKeyword = trade.TradeAmount.ToString("f2");
                                dbSt.SaveChanges();
                            }
                        }

                        // The loop's entity comes from dbSp itself, so this lookup returns the
                        // same tracked trade. Setting Status 2 and saving records it as handled.
                        var tr = dbSp.TradeRecord.FirstOrDefault(m => m.Id == trade.Id);
                        if (tr != null)
                        {
                            tr.Status = 2;
                        }
                        dbSp.SaveChanges();
                    }
                }
                #endregion

                #region 贴费打返验证
                // DiscountRateFlag is compared with the string "True"; matching trades are only
                // marked.
                if (trade.DiscountRateFlag == "True")
                {
                    doIt = false;

                    var tr = dbSp.TradeRecord.FirstOrDefault(m => m.Id == trade.Id);
                    if (tr != null)
                    {
                        tr.Status = 2;
                    }
                    dbSp.SaveChanges();
                }
                #endregion

                #region 验证微信支付是否成功
                // For ProductType "7", only TradeStatus "00" passes; any other status is marked
                // without being inserted.
                if (trade.ProductType == "7" && trade.TradeStatus != "00")
                {
                    doIt = false;
                    var tr = dbSp.TradeRecord.FirstOrDefault(m => m.Id == trade.Id);
                    if (tr != null)
                    {
                        tr.Status = 2;
                    }
                    dbSp.SaveChanges();
                }
                #endregion

                #region 写入交易记录和返现记录
                if (doIt)
                {
                    // The machine is found through MerNo, then MachineForMerNo.SnId, then
                    // PosMachinesTwo.Id. If no machine is found, or it has no bound merchant,
                    // nothing is written and the source trade keeps its status, so the next run
                    // reads it again.
                    var posFor = dbSt.MachineForMerNo.FirstOrDefault(m => m.MerNo == trade.MerNo) ?? new MachineForMerNo();
                    var pos = dbSt.PosMachinesTwo.FirstOrDefault(m => m.Id == posFor.SnId);
                    if (pos != null)
                    {
                        if (pos.BindMerchantId > 0)
                        {
                            // Loads the machine's owner. A missing user becomes an empty Users, so
                            // ParentNav and MerchantType come through as defaults.
                            var u = dbSt.Users.FirstOrDefault(m => m.Id == pos.UserId) ?? new Users();
                           
                            //增加一代
                            int UserIdFather = 0;
                            if (!string.IsNullOrEmpty(u.ParentNav))
                            {
                                // The first id in the comma-delimited ParentNav becomes TopUserId.
                                // For example, ",12,,34," trims to "12,,34", collapses to "12,34"
                                // and yields 12.
                                UserIdFather = int.Parse(u.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                            }

                            // Duplicate guard: only main records with Id at or above 700000 are
                            // compared by RecordNo with the source serial. When a match exists,
                            // the insert, the machine totals and activation are all skipped, but
                            // the source trade is still marked below.
                            bool bExists = dbSt.TradeRecord.Any(m => m.Id >= 700000 && m.RecordNo == trade.TradeSerialNo);
                            if (!bExists)
                            {
                                decimal TradeAmount = trade.TradeAmount;
                                int BankCardType = -1;
                                int QrPayFlag = 0;
                                int VipFlag = 0;
                                int PayType = 0;
                                // Normalisation by machine brand (pos.BrandId). Brands 1 and 3
                                // divide the amount by 100 and parse BankCardType directly;
                                // TradeType "02" sets QrPayFlag, "NQ" sets PayType, and
                                // SettleMethod "E" sets VipFlag. Example: raw 12345 becomes
                                // 123.45. Brands with no branch here keep the raw amount and
                                // BankCardType -1.
                                if (pos.BrandId == 1 || pos.BrandId == 3)
                                {
                                    TradeAmount = TradeAmount / 100;
                                    BankCardType = int.Parse(trade.BankCardType);
                                    if (trade.TradeType == "02")
                                        QrPayFlag = 1;
                                    else if (trade.TradeType == "NQ")
                                        PayType = 1;
                                    if (trade.SettleMethod == "E")
                                        VipFlag = 1;
                                }
                                else if (pos.BrandId == 2)
                                {
                                    // Brand 2 keeps the raw amount. Only "DEBIT_BY_CARD" counts as
                                    // debit (0), every other type counts as 1, and "CLOUD_PAY"
                                    // sets QrPayFlag.
                                    if (trade.TradeType == "DEBIT_BY_CARD")
                                    {
                                        BankCardType = 0;
                                    }
                                    else
                                    {
                                        BankCardType = 1;
                                    }
                                    if (trade.TradeType == "CLOUD_PAY")
                                        QrPayFlag = 1;
                                }
                                else if (pos.BrandId == 4 || pos.BrandId == 5 || pos.BrandId == 8 || pos.BrandId == 9)
                                {
                                    // For brands 4, 5, 8 and 9, card type "100" maps to 1 and
                                    // "200" to 0. Any other code leaves -1, so the trade adds to
                                    // neither the credit nor the debit total below. TradeType
                                    // "200" sets QrPayFlag and Field1 "1" sets VipFlag.
                                    TradeAmount = TradeAmount / 100;
                                    if (trade.BankCardType == "100")
                                    {
                                        BankCardType = 1;
                                    }
                                    else if (trade.BankCardType == "200")
                                    {
                                        BankCardType = 0;
                                    }
                                    if (trade.TradeType == "200")
                                        QrPayFlag = 1;
                                    if (trade.Field1 == "1")
                                        VipFlag = 1;
                                }
                                else if (pos.BrandId == 6)
                                {
                                    TradeAmount = TradeAmount / 100;
                                    // For brand 6, "01" and "11" are debit (0) and anything else
                                    // is 1.
                                    if (trade.BankCardType == "01" || trade.BankCardType == "11")
                                    {
                                        BankCardType = 0;

                                    }
                                    else
                                    {
                                        BankCardType = 1;
                                    }                                  
                                }
                                else if (pos.BrandId == 7)
                                {
                                    TradeAmount = TradeAmount / 100;
                                    // For brand 7, "OA", "CC" and "SCC" map to 1 and anything else
                                    // to 0.
                                    if (trade.BankCardType == "OA" || trade.BankCardType == "CC" || trade.BankCardType == "SCC")
                                    {
                                        BankCardType = 1;
                                    }
                                    else
                                    {
                                        BankCardType = 0;
                                    }
                                }
                                // The stored BrandId comes from the trade's ProductType, not from
                                // the machine. It changes from 1 to 3 when MerNo starts with
                                // "M900", and from 4 to 5 when DeviceType is "200".
                                int BrandId = int.Parse(trade.ProductType);
                                if (BrandId == 1 && trade.MerNo.StartsWith("M900"))
                                {
                                    BrandId = 3;
                                }
                                if (BrandId == 4 && trade.DeviceType == "200")
                                {
                                    BrandId = 5;
                                }
                                // CreditTrade keeps the scaled amount from before the first-amount
                                // deduction, so credit totals count the whole trade.
                                decimal CreditTrade = TradeAmount;
                                // On a brand 7 machine with Sort 0, the amount parsed from
                                // SeoKeyword is deducted and Sort is set to 1, so this happens
                                // once per machine. Example: SeoKeyword "50.00" on a 300.00 trade
                                // leaves 250.00 to record.
                                if (pos.Sort == 0 && pos.BrandId == 7)
                                {
                                    decimal FirstAmount = decimal.Parse(Library.function.CheckNum(pos.SeoKeyword));
                                    if (FirstAmount > 0)
                                    {
                                        TradeAmount -= FirstAmount;
                                        pos.Sort = 1;
                                    }
                                }
                                // Only a positive remainder is inserted. When the deduction uses
                                // up the whole trade, no record is added, but the machine totals
                                // and activation below still run.
                                if (TradeAmount > 0)
                                {
                                    ulong MerHelpFlag = 0;
                                    decimal HelpAmount = decimal.Parse(Library.function.CheckNum(pos.SeoKeyword));
                                    if (HelpAmount > 0)
                                    {
                                        // MerHelpFlag is 1 when SeoKeyword holds a positive amount
                                        // and the machine was bound fewer days ago than the
                                        // brand's help-policy day count read from Redis. Example:
                                        // with Days 30 and binding 10 days ago, the flag is 1.
                                        int HelpDays = int.Parse(RedisDbconn.Instance.Get<string>("pobjrule:" + pos.BrandId.ToString() + ":HelpPolicy:Days"));
                                        if (pos.BindingTime != null && pos.BindingTime.Value.AddDays(HelpDays) > DateTime.Now)
                                        {
                                            MerHelpFlag = 1;
                                        }
                                    }
                                    int CapFlag = 0;
                                    // CapFlag marks debit trades of at least 1666.67 after
                                    // scaling.
                                    if (BankCardType == 0 && TradeAmount >= 1666.67M)
                                    {
                                        CapFlag = 1;
                                    }
                                    dbSt.TradeRecord.Add(new MySystem.Models.TradeRecord
                                    {
                                        ParentNav = u.ParentNav,
                                        CreateDate = trade.CreateDate,
                                        UpdateDate = trade.UpdateDate,
                                        RecordNo = trade.TradeSerialNo,
                                        UserId = pos.UserId,
                                        MerchantId = pos.BindMerchantId,
                                        MerNo = trade.MerNo,
                                        MerHelpFlag = MerHelpFlag,
                                        HelpMonthCount = 0,
                                        MerBuddyType = u.MerchantType,
                                        SnNo = trade.TradeSnNo,
                                        TradeSerialNo = trade.ChannelSerial,
                                        TradeAmount = TradeAmount,
                                        BankCardType = BankCardType,
                                        QrPayFlag = QrPayFlag,
                                        CapFlag = CapFlag,
                                        VipFlag = VipFlag,
                                        PayType = PayType,
                                        BrandId = BrandId,
                                        Remark = trade.Remark,
                                        TopUserId = UserIdFather,
                                        MerUserId = pos.UserId,
                                    });
                                }
                                // The threshold applies to accumulated credit: 1000, or 5000 for
                                // brand 6 machines, and binding must be within the last 30 days.
                                decimal CreditActiveStanderd = 1000;
                                int ActiveDays = 30;
                                if (pos.BrandId == 6)
                                {
                                    CreditActiveStanderd = 5000;
                                }
                                // Credit (1), and for brands 1 and 3 also card type 2, add the
                                // full amount to CreditTrade. Debit (0) adds the amount left after
                                // any first-amount deduction to DebitCardTrade. -1 adds to
                                // neither.
                                if (BankCardType == 1 || (BankCardType == 2 && (pos.BrandId == 1 || pos.BrandId == 3)))
                                {
                                    pos.CreditTrade += CreditTrade;
                                }
                                else if (BankCardType == 0)
                                {
                                    pos.DebitCardTrade += TradeAmount;
                                }

                                // Activation needs accumulated credit at or above the threshold,
                                // ActivationState 0, TransferTime before BindingTime, and binding
                                // within the last 30 days. If either time is null, the lifted
                                // comparison is false and the machine stays inactive.
                                if (pos.CreditTrade >= CreditActiveStanderd && pos.ActivationState == 0 && pos.TransferTime < pos.BindingTime && pos.BindingTime > DateTime.Now.AddDays(-ActiveDays))
                                {
                                    pos.ActivationState = 1;
                                    pos.ActivationTime = DateTime.Now;

                                    // The bound merchant is marked active and saved at once, so
                                    // the copy cached in Redis under its id matches the database.
                                    var m = dbSt.PosMerchantInfo.FirstOrDefault(w => w.Id == pos.BindMerchantId);
                                    if (m != null)
                                    {
                                        m.ActiveStatus = 1;
                                        m.MerStandardDate = DateTime.Now;
                                        dbSt.SaveChanges();
                                        RedisDbconn.Instance.Set("PosMerchantInfo:" + m.Id.ToString(), m);
                                    }
                                    // Machines with a leader user are pushed by id onto
                                    // LeaderPrizeQueue.
                                    if (pos.LeaderUserId > 0)
                                    {
                                        RedisDbconn.Instance.AddList("LeaderPrizeQueue", pos.Id);
                                    }
                                }

                                // Saves the new TradeRecord and all machine changes (Sort, totals,
                                // activation) in one call.
                                dbSt.SaveChanges();


                            }

                            // Runs for every bound machine, whether or not the record already
                            // existed, so the source trade is marked Status 2 either way.
                            var tr = dbSp.TradeRecord.FirstOrDefault(m => m.Id == trade.Id);
                            if (tr != null)
                            {
                                tr.Status = 2;
                            }
                            dbSp.SaveChanges();
                        }
                    }
                }
                #endregion
            }

            // Disposal runs only after the loop completes; an exception leaves the method before
            // reaching it.
            dbSp.Dispose();
            dbSt.Dispose();
        }
    }
}
