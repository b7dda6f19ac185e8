/*
 * Drains JSON trade messages from the Redis list "TradeStatQueueTest" on a background thread and
 * adds each trade amount into daily summary rows in the WebCMSEntities database. Start launches
 * DoWorks, which loops forever: it pops a message, parses its fields and resolves the merchant to
 * a POS machine and its owning user. It then credits a "self" row for the trading user and a
 * "team" row for each user in the owner's ParentNav chain, all inside one transaction per message.
 * Failures are logged and the message is not requeued, while an empty queue or a Redis error
 * pauses the loop for five seconds.
 */
using LitJson;
using System;
using System.Linq;
using System.Threading;

public class TradeStatTimer2
{
    /// <summary>
    /// Private, so the static Instance is the only object of this class.
    /// </summary>
    private TradeStatTimer2() { }
    public void Start()
    {
        // Each call to Start launches a further consumer thread on the same queue.
        Thread thread = new Thread(DoWorks);
        // A background thread, so the endless loop does not keep the process alive at shutdown.
        thread.IsBackground = true;
        thread.Start();
    }
    private void DoWorks()
    {
        while (true)
        {
            string tjmsg;
            try
            {
                // RPop removes the message as it reads it, so if any later step fails the message
                // is gone and survives only in the log.
                tjmsg = MySystem.RedisDbconn.Instance.RPop<string>("TradeStatQueueTest");
            }
            catch (Exception emsg)
            {
                Library.function.WriteLog(DateTime.Now.ToString() + "\n" + emsg.ToString(), "统计交易额异常2");
                // Backs off after a Redis error instead of retrying at full speed.
                Thread.Sleep(5000);
                continue;
            }
            if (!string.IsNullOrEmpty(tjmsg))
            {
                try
                {
                // A missing key, bad number or bad date in the payload throws here or in the next
                // lines, before any transaction opens, and is caught by the outer handler at the
                // end of the loop body.
                JsonData tjData = JsonMapper.ToObject(tjmsg);
                string DateString = tjData["DateString"].ToString();
                int UserId = int.Parse(tjData["UserId"].ToString());
                int BrandId = int.Parse(tjData["BrandId"].ToString());
                int BankCardType = int.Parse(tjData["BankCardType"].ToString());
                int MerchantId = int.Parse(tjData["MerchantId"].ToString());
                int QrPayFlag = int.Parse(tjData["QrPayFlag"].ToString());
                decimal TradeAmount = decimal.Parse(tjData["TradeAmount"].ToString());

                // Both keys come from the same DateString: TradeMonth is the year and month as six
                // digits, and TradeDate adds the day as eight digits.
                string TradeMonth = DateTime.Parse(DateString).ToString("yyyyMM");
                string TradeDate = DateTime.Parse(DateString).ToString("yyyyMMdd");
                var dbConn = new MySystem.LannorelModels.WebCMSEntities();
                // All summary changes for one message share this transaction, so a failure part
                // way through rolls back the self and team rows together.
                var dbTran = dbConn.Database.BeginTransaction();
                try
                {
                    // Each lookup falls back to a blank entity when nothing matches. The chain
                    // merchant → MachineForMerNo → PosMachinesTwo therefore continues, and
                    // pos.SeoTitle and pos.UserId read default values instead of throwing.
                    var merchant = dbConn.PosMerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new MySystem.LannorelModels.PosMerchantInfo();
                    var machineFor = dbConn.MachineForMerNo.FirstOrDefault(m => m.MerNo == merchant.KqMerNo) ?? new MySystem.LannorelModels.MachineForMerNo();
                    var pos = dbConn.PosMachinesTwo.FirstOrDefault(m => m.Id == machineFor.SnId) ?? new MySystem.LannorelModels.PosMachinesTwo();
                    // pos.SeoTitle is taken as a user id. When it names an existing user whose
                    // MerchantType is 1, that user replaces the message's UserId.
                    int MerchantTypeUserId = int.Parse(Library.function.CheckInt(pos.SeoTitle));
                    if (MerchantTypeUserId > 0)
                    {
                        var posPurchaseUser = dbConn.Users.FirstOrDefault(m => m.Id == MerchantTypeUserId && m.MerchantType == 1);
                        if (posPurchaseUser != null)
                        {
                            UserId = MerchantTypeUserId;
                        }
                    }
                    var userModel = dbConn.Users.FirstOrDefault(m => m.Id == UserId);
                    if (userModel != null)
                    {
                        // Users whose AuthFlag is not 1 get no self or team credit at all. Only a
                        // missing user falls to the else branch.
                        if (userModel.AuthFlag == 1)
                        {
                            // A summary row is keyed by user, month, date, brand, QueryCount
                            // holding QrPayFlag, Sort holding MerchantId, and SeoTitle "self" or
                            // "team".
                            var ModelSelf = dbConn.UserTradeDaySummary.FirstOrDefault(m =>
                            m.UserId == UserId &&
                            m.TradeMonth == TradeMonth &&
                            m.TradeDate == TradeDate &&
                            m.BrandId == BrandId &&
                            m.QueryCount == QrPayFlag &&
                            m.Sort == MerchantId &&
                            m.SeoTitle == "self"
                            );
                            if (ModelSelf == null)
                            {
                                ModelSelf = dbConn.UserTradeDaySummary.Add(new MySystem.LannorelModels.UserTradeDaySummary()
                                {
                                    UserId = UserId,
                                    TradeMonth = TradeMonth,
                                    TradeDate = TradeDate,
                                    BrandId = BrandId,
                                    QueryCount = QrPayFlag,
                                    Sort = MerchantId,
                                    SeoTitle = "self"
                                }).Entity;
                                // Saving right after Add writes the row inside the transaction, so
                                // a later query for the same key in this message finds it rather
                                // than adding a second row.
                                dbConn.SaveChanges();
                            }
                            // Only BankCardType 0 and 1 add to an amount. Any other value still
                            // creates the row but leaves its totals unchanged.
                            if (BankCardType == 0)
                            {
                                ModelSelf.DirectDebitTradeAmt += TradeAmount;
                            }
                            else if (BankCardType == 1)
                            {
                                ModelSelf.DirectTradeAmt += TradeAmount;
                            }
                            dbConn.SaveChanges();

                            string ParentNav = userModel.ParentNav;
                            // The team chain follows the POS owner rather than the credited user.
                            // If the owner exists, its ParentNav and id replace the current ones;
                            // otherwise the credited user's chain is kept.
                            if (UserId != pos.UserId)
                            {
                                userModel = dbConn.Users.FirstOrDefault(m => m.Id == pos.UserId);
                                if (userModel != null)
                                {
                                    ParentNav = userModel.ParentNav;
                                    UserId = pos.UserId;
                                }
                            }
                            if (!string.IsNullOrEmpty(ParentNav))
                            {
                                // The user's own id is appended so it also gets a team row. For
                                // example, ParentNav ",1,,5," with UserId 9 becomes ",1,,5,,9,",
                                // trims to "1,,5,,9", collapses to "1,5,9" and yields users 1, 5
                                // and 9.
                                ParentNav = ParentNav + "," + UserId + ",";
                                string[] ParentNavStrArr = ParentNav.Trim(',').Replace(",,", ",").Split(',');
                                foreach (var navItem in ParentNavStrArr)
                                {
                                    // A non-numeric entry throws here and rolls back the whole
                                    // message.
                                    int ParentUserId = int.Parse(navItem);
                                    var NavModel = dbConn.UserTradeDaySummary.FirstOrDefault(m =>
                                     m.UserId == ParentUserId &&
                                     m.TradeMonth == TradeMonth &&
                                     m.TradeDate == TradeDate &&
                                     m.BrandId == BrandId &&
                                     m.QueryCount == QrPayFlag &&
                                     m.Sort == MerchantId &&
                                     m.SeoTitle == "team"
                                     );
                                    if (NavModel == null)
                                    {
                                        NavModel = dbConn.UserTradeDaySummary.Add(new MySystem.LannorelModels.UserTradeDaySummary()
                                        {
                                            UserId = ParentUserId,
                                            TradeMonth = TradeMonth,
                                            TradeDate = TradeDate,
                                            BrandId = BrandId,
                                            QueryCount = QrPayFlag,
                                            Sort = MerchantId,
                                            SeoTitle = "team"
                                        }).Entity;
                                        dbConn.SaveChanges();
                                    }
                                    if (BankCardType == 0)
                                    {
                                        // Team rows accumulate into the NonDirect fields, while
                                        // the self row uses the Direct ones.
                                        NavModel.NonDirectDebitTradeAmt += TradeAmount;
                                    }
                                    else if (BankCardType == 1)
                                    {
                                        NavModel.NonDirectTradeAmt += TradeAmount;
                                    }
                                    dbConn.SaveChanges();
                                }
                            }
                        }
                    }
                    else
                    {
                        // When no user matches the id, the amount is credited to the team row of
                        // user id 1.
                        int ParentUserId = 1;
                        var NavModel = dbConn.UserTradeDaySummary.FirstOrDefault(m =>
                        m.UserId == ParentUserId &&
                        m.TradeMonth == TradeMonth &&
                        m.TradeDate == TradeDate &&
                        m.BrandId == BrandId &&
                        m.QueryCount == QrPayFlag &&
                        m.Sort == MerchantId &&
                        m.SeoTitle == "team"
                        );
                        if (NavModel == null)
                        {
                            NavModel = dbConn.UserTradeDaySummary.Add(new MySystem.LannorelModels.UserTradeDaySummary()
                            {
                                UserId = ParentUserId,
                                TradeMonth = TradeMonth,
                                TradeDate = TradeDate,
                                BrandId = BrandId,
                                QueryCount = QrPayFlag,
                                Sort = MerchantId,
                                SeoTitle = "team"
                            }).Entity;
                            dbConn.SaveChanges();
                        }
                        if (BankCardType == 0)
                        {
                            NavModel.NonDirectDebitTradeAmt += TradeAmount;
                        }
                        else if (BankCardType == 1)
                        {
                            NavModel.NonDirectTradeAmt += TradeAmount;
                        }
                        dbConn.SaveChanges();
                    }
                    dbTran.Commit();
                }
                catch (Exception emsg)
                {
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + tjmsg + "\n" + emsg.ToString(), "统计交易额异常2");
                    // Rollback discards every summary change from this message, and the message
                    // itself is kept only in the log.
                    dbTran.Rollback();
                }
                // Disposed after commit or rollback, so each message gets a fresh context.
                dbTran.Dispose();
                dbConn.Dispose();
                }
                catch (Exception emsg)
                {
                    // Catches parse errors from before the transaction and logs them with the raw
                    // message.
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + tjmsg + "\n" + emsg.ToString(), "统计交易额异常2");
                }
            }
            else
            {
                // When the queue is empty, waits five seconds before polling again.
                Thread.Sleep(5000);
            }
        }
    }
    /// <summary>
    /// Created when the class is first used; Start must be called on it before any messages are
    /// consumed.
    /// </summary>
    public static readonly TradeStatTimer2 Instance = new TradeStatTimer2();
}
