/*
 * Drains a Redis list of profit-sync requests on a background thread and moves monthly profit and
 * subsidy figures from staging tables into per-user machine totals and account balances. Each
 * message names a brand, a month, a type and a user name. Type 0 runs the aggregation pass and
 * type 1 the crediting pass, and type 1 reads the ProfitRecord rows and Status 1 subsidy rows that
 * type 0 produces, so type 0 must be handled first for the same brand and month. Status and
 * Version columns record how far rows have moved, and rows whose credit fails are left out of the
 * final update so a later run retries them. Each method resets the shared static
 * OtherMySqlConn.connstr before it runs raw SQL.
 */
using Library;
using Microsoft.EntityFrameworkCore.Storage;
using MySystem.Models;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using ConfigurationManager = Library.ConfigurationManager;

namespace MySystem
{
    /// <summary>
    /// Holds no fields besides the singleton. Each method that uses Entity Framework opens its own
    /// WebCMSEntities context and disposes it at the end.
    /// </summary>
    public class SycnProfitServiceV2
    {
        /// <summary>
        /// Shared instance; the private constructor keeps callers from creating others, and Start
        /// on this instance launches the polling thread.
        /// </summary>
        public static readonly SycnProfitServiceV2 Instance = new SycnProfitServiceV2();

        private SycnProfitServiceV2()
        {

        }

        public void Start()
        {
            // doSomething loops forever, so it gets its own thread; IsBackground lets the process
            // exit without waiting for it.
            System.Threading.Thread thread = new System.Threading.Thread(doSomething);
            thread.IsBackground = true;
            thread.Start();
        }

        //执行同步操作
        public void doSomething()
        {
            // Handles one message per iteration and sleeps 60 seconds whenever the queue is empty
            // or Redis throws.
            while (true)
            {
                string result;
                try
                {
                    // RPop removes the item before it is processed, so a message that later fails
                    // parsing or processing is only logged and is not put back.
                    result = RedisDbconn.Instance.RPop<string>("SycnProfitQueue2");
                }
                catch (Exception ex)
                {
                    Library.function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "同步分润数据异常");
                    Thread.Sleep(1000 * 60);
                    continue;
                }
                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        Library.function.WriteLog(DateTime.Now.ToString() + "\r\n\r\n", "同步分润数据");

                        // A message is four fields joined by "#cut#": brand id, month string, type
                        // and system user name. For example "3#cut#M#cut#1#cut#name" gives BrandId
                        // 3, date "M" and type 1. Fewer than four fields, or a brand or type that
                        // is not an integer, throws and lands in the catch below.
                        string[] results = result.Split(new string[] {"#cut#" }, StringSplitOptions.None);
                        int BrandId = int.Parse(results[0]);
                        string date = results[1];
                        int type = int.Parse(results[2]);
                        string SysUserName = results[3];

                        // Type 0 aggregates: trade profit goes into ProfitRecord and machine
                        // totals, and subsidies go into OtherProfit and Status 1. Type 1 credits
                        // user accounts from those results. Any other type only writes the two log
                        // lines.
                        if (type == 0)
                        {
                            DoTradeProfit(BrandId, date, SysUserName);
                            DoSubsidyProfit(BrandId, date);
                        }
                        else if (type == 1)
                        {
                            DoTradeProfit2(BrandId, date, SysUserName);
                            DoSubsidyProfit2(BrandId, date);
                        }

                        Library.function.WriteLog(DateTime.Now.ToString() + "\r\n\r\n", "同步分润数据");
                    }
                    catch (Exception ex)
                    {
                        Library.function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "同步分润数据异常");
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1000 * 60);
                }
            }
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted MySQL literal by doubling backslashes and
        /// single quotes, e.g. a'b\c becomes a''b\\c. Null stays null, which string concatenation
        /// then renders as empty.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        //刷卡收益处理
        private void DoTradeProfit(int BrandId, string date, string SysUserName)
        {
            // Type 0 trade pass. It reads unchecked ProfitRewardRecord rows for the brand and
            // month, stages them into ProfitRecord for the crediting pass, and adds each user's
            // total to UserMachineData.TradeProfit. The month is escaped because it is
            // concatenated into every statement below.
            date = SqlEscape(date);
            var db = new WebCMSEntities();
            // The connection string lives in a static field shared by all methods, so it is set
            // again before each batch of raw SQL.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            // Stages one ProfitRecord row per user and ProfitType. SeoTitle holds the month,
            // DirectFlag holds ProfitType, ProfitAmount holds the sum of the three profit columns,
            // and ParentNav is copied from Users. DoTradeProfit2 later selects these rows by
            // SeoTitle and Version.
            OtherMySqlConn.op("insert into ProfitRecord (CreateDate,CreateMan,SeoTitle,ParentNav,BrandId,UserId,DirectFlag,ProfitAmount) select now(),'root','" + date + "',(select ParentNav from Users where Id=p.UserId)," + BrandId.ToString() + ",UserId,ProfitType,sum(CreditTradeProfit+DebitNonTradeCapProfit+DebitTradeCapProfit) from ProfitRewardRecord p where CheckStatus=0 and BrandId=" + BrandId.ToString() + " and UserId>0 and TradeMonth='" + date + "' group by UserId,ProfitType order by UserId");

            // Sums the same rows again, this time per user across all ProfitTypes. Example: a user
            // whose ProfitType 1 rows total 3 and whose ProfitType 0 rows total 2 gets two
            // ProfitRecord rows (3 and 2) above, and one row here that adds 5 to TradeProfit.
            var dt = OtherMySqlConn.dtable("select UserId,sum(CreditTradeProfit+DebitNonTradeCapProfit+DebitTradeCapProfit) from ProfitRewardRecord where CheckStatus=0 and BrandId=" + BrandId.ToString() + " and UserId>0 and TradeMonth='" + date + "' group by UserId");
            Library.function.WriteLog("分润:" + BrandId.ToString() + ":" + dt.Rows.Count.ToString(), "同步分润数据");
            int k = 0;
            foreach (DataRow dr in dt.Rows)
            {
                k++;
                int UserId = int.Parse(dr["UserId"].ToString());
                decimal ProfitAmount = decimal.Parse(dr[1].ToString());

                try
                {
                    // UserMachineData is keyed by user id and brand id joined with an underscore,
                    // e.g. user 12 and brand 3 give "12_3".
                    String IdBrand = UserId.ToString() + "_" + BrandId.ToString();
                    var userMachineData = db.UserMachineData.FirstOrDefault(m => m.IdBrand == IdBrand);
                    if (userMachineData == null)
                    {
                        // A missing row is created and saved first, so the increment below applies
                        // to a persisted entity starting from the entity's default TradeProfit.
                        var userMach = new UserMachineData();
                        userMach.IdBrand = IdBrand;
                        userMachineData = db.UserMachineData.Add(userMach).Entity;
                        db.SaveChanges();
                    }
                    userMachineData.TradeProfit += ProfitAmount;
                    db.SaveChanges();

                }
                catch (Exception ex)
                {
                    // A failing user is only logged. The loop goes on, and that user's source rows
                    // are still flagged by the update after the loop.
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + ProfitAmount.ToString() + "\n" + ex.ToString(), "同步到余额异常");
                }
                Library.function.WriteLog(k.ToString(), "同步分润数据");
            }

            // Uses the same filter as the two queries above. Afterwards, a repeated type 0 message
            // for this brand and month matches no rows and stages nothing a second time.
            OtherMySqlConn.op("update ProfitRewardRecord set CheckStatus=1 where CheckStatus=0 and BrandId=" + BrandId.ToString() + " and UserId>0 and TradeMonth='" + date + "'");

            db.Dispose();
        }

        /// <summary>
        /// Type 1 trade pass. It credits each staged ProfitRecord row with Version 0 to the user's
        /// UserAccount, one database transaction per row, and writes a UserAccountRecord with the
        /// before and after amounts. After the loop, rows whose credit succeeded are set to Version
        /// 1; the others keep Version 0 and are picked up by the next type 1 message for this brand
        /// and month.
        /// </summary>
        private void DoTradeProfit2(int BrandId, string date, string SysUserName)
        {
            date = SqlEscape(date);
            var db = new WebCMSEntities();
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            // Rows are not grouped here. A user with rows for both DirectFlag values is credited
            // once per row, each time with its own remark.
            var dt = OtherMySqlConn.dtable("select UserId,DirectFlag,ProfitAmount from ProfitRecord where BrandId=" + BrandId.ToString()+ " and SeoTitle='" + date + "' and Version=0 and UserId>0");
            string failed = "";
            Library.function.WriteLog("分润:" + BrandId.ToString() + ":" + dt.Rows.Count.ToString(), "同步分润数据");
            int k = 0;
            foreach (DataRow dr in dt.Rows)
            {
                k++;
                int UserId = int.Parse(dr["UserId"].ToString());
                int DirectFlag = int.Parse(dr["DirectFlag"].ToString());
                decimal ProfitAmount = decimal.Parse(dr["ProfitAmount"].ToString());
                // Per-row transaction: the account creation, the credit and the ledger entry
                // commit or roll back together, so one bad row does not undo the others.
                var trans = db.Database.BeginTransaction();
                try
                {
                    var account = db.UserAccount.FirstOrDefault(m => m.Id == UserId);
                    if (account == null)
                    {
                        // A missing account is created with Id equal to the user id, which is the
                        // key the lookup above searches on.
                        account = db.UserAccount.Add(new UserAccount { Id = UserId, UserId = UserId }).Entity;
                        db.SaveChanges();
                    }

                    // Takes before and after snapshots for the ledger row. Example: balance 100,
                    // total 150, freeze 10 and profit 20 give balance 120, total 170, and freeze
                    // 10 in both snapshots, since this method does not change the freeze amount.
                    decimal BeforeTotalAmount = account.TotalAmount;
                    decimal BeforeFreezeAmount = account.FreezeAmount;
                    decimal BeforeBalanceAmount = account.BalanceAmount;
                    account.BalanceAmount += ProfitAmount;
                    account.TotalAmount += ProfitAmount;
                    decimal AfterTotalAmount = account.TotalAmount;
                    decimal AfterFreezeAmount = account.FreezeAmount;
                    decimal AfterBalanceAmount = account.BalanceAmount;
                    // The ledger entry uses ChangeType 1 with ProductType set to the brand. The
                    // remark separates DirectFlag 1 from every other flag value.
                    var userAccountRecord = db.UserAccountRecord.Add(new UserAccountRecord
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        UserId = UserId,                     //用户Id
                        ProductType = BrandId,
                        ChangeType = 1,                     //受分成类型1:单笔分拥,2：提现，3：购买课程支出，4：添加测量店内，5：会员费用支出,6：提现失败返还； 7：账户冻结；8：账户解冻；9：品牌移交；10：品牌购买交易；101：服务商交易返现 102：服务商补贴
                        ChangeAmount = ProfitAmount,              //变更的金额
                        BeforeTotalAmount = BeforeTotalAmount,            //变更前的总金额
                        AfterTotalAmount = AfterTotalAmount,             //变更后的总金额
                        BeforeFreezeAmount = BeforeFreezeAmount,           //变更前可冻结的金额
                        AfterFreezeAmount = AfterFreezeAmount,            //变更后可冻结的金额
                        BeforeBalanceAmount = BeforeBalanceAmount,          //变更前账户可用金额
                        AfterBalanceAmount = AfterBalanceAmount,           //变更后账户可用金额
                        Remark = DirectFlag==1?"直拓商户分润":"品牌推广服务费"
                    }).Entity;
                    db.SaveChanges();

                    trans.Commit();
                    
                }
                catch (Exception ex)
                {
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + ProfitAmount.ToString() + "\n" + ex.ToString(), "同步到余额异常");
                    trans.Rollback();
                    // After the rollback, the context still tracks the modified account and the
                    // added ledger row. Clearing it stops the next row's SaveChanges from writing
                    // them again.
                    db.ChangeTracker.Clear();
                    // Builds an exclusion for the Version update. For example, user 7 with
                    // DirectFlag 1 appends " and not (UserId=7 and DirectFlag=1)", so only that
                    // pair stays at Version 0.
                    failed += " and not (UserId=" + UserId.ToString() + " and DirectFlag=" + DirectFlag.ToString() + ")";
                }
                Library.function.WriteLog(k.ToString(), "同步分润数据");
            }

            // Sets Version=1 on the staged rows for the month, except rows whose credit was
            // rolled back above, so those rows are retried.
            OtherMySqlConn.dtable("update ProfitRecord set Version=1 where BrandId=" + BrandId.ToString() + " and SeoTitle='" + date + "' and Version=0 and UserId>0" + failed);

            db.Dispose();
        }

        //补贴处理
        private void DoSubsidyProfit(int BrandId, string date)
        {
            // Type 0 subsidy pass. It sums SubsidyProfitRate per subsidised user over Status 0
            // rows, adds the sum to UserMachineData.OtherProfit, then moves those rows to Status
            // 1, which is the status DoSubsidyProfit2 reads. The summed column is added to the
            // total as it stands.
            date = SqlEscape(date);
            var db = new WebCMSEntities();
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            var dt = OtherMySqlConn.dtable("select SubsidyUserId,sum(SubsidyProfitRate) from ProfitSubsidyDetail where Status=0 and BrandId=" + BrandId.ToString() + " and TradeMonth='" + date + "' GROUP BY SubsidyUserId");
            Library.function.WriteLog("补贴:" + BrandId.ToString() + ":" + dt.Rows.Count.ToString(), "同步补贴数据");
            int k = 0;
            foreach (DataRow dr in dt.Rows)
            {
                k++;
                int UserId = int.Parse(dr["SubsidyUserId"].ToString());
                decimal ProfitAmount = decimal.Parse(dr[1].ToString());
                try
                {
                    
                    var u = db.Users.FirstOrDefault(m => m.Id == UserId)??new Users();
                    // Uses the same user_brand key and the same create-then-increment steps as the
                    // trade pass.
                    String IdBrand = UserId.ToString() + "_" + BrandId.ToString();
                    var userMachineData = db.UserMachineData.FirstOrDefault(m => m.IdBrand == IdBrand);
                    if (userMachineData == null)
                    {
                        var userMach = new UserMachineData();
                        userMach.IdBrand = IdBrand;
                        userMachineData = db.UserMachineData.Add(userMach).Entity;
                        db.SaveChanges();
                    }
                    userMachineData.OtherProfit += ProfitAmount;
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Logged only; this user's rows still move to Status 1 below.
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + ProfitAmount.ToString() + "\n" + ex.ToString(), "同步到补贴异常");
                }
                Library.function.WriteLog(k.ToString(), "同步补贴数据");
            }
            // Moving rows from Status 0 to 1 marks them as aggregated. A repeated type 0 message
            // then finds none, and the crediting pass selects exactly this status.
            OtherMySqlConn.dtable("update ProfitSubsidyDetail set Status=1 where Status=0 and BrandId=" + BrandId.ToString() + " and TradeMonth='" + date + "'");

            db.Dispose();
        }

        /// <summary>
        /// Type 1 subsidy pass. It credits each user's summed Status 1 subsidy to UserAccount in
        /// its own transaction with ChangeType 111, then moves the rows of successful users to
        /// Status 2. Rows of failed users stay at Status 1 and are retried by a later type 1
        /// message.
        /// </summary>
        private void DoSubsidyProfit2(int BrandId, string date)
        {
            date = SqlEscape(date);
            var db = new WebCMSEntities();
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            var dt = OtherMySqlConn.dtable("select SubsidyUserId,sum(SubsidyProfitRate) from ProfitSubsidyDetail where Status=1 and BrandId=" + BrandId.ToString() + " and TradeMonth='" + date + "' GROUP BY SubsidyUserId");
            string failed = "";
            Library.function.WriteLog("补贴:" + BrandId.ToString() + ":" + dt.Rows.Count.ToString(), "同步补贴数据");
            int k = 0;
            foreach (DataRow dr in dt.Rows)
            {
                k++;
                int UserId = int.Parse(dr["SubsidyUserId"].ToString());
                decimal ProfitAmount = decimal.Parse(dr[1].ToString());

                // Uses the same per-row transaction, rollback and change-tracker clearing as
                // DoTradeProfit2.
                var trans = db.Database.BeginTransaction();
                try
                {
                    var u = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                    
                    var account = db.UserAccount.FirstOrDefault(m => m.Id == UserId);
                    if (account == null)
                    {
                        account = db.UserAccount.Add(new UserAccount { Id = UserId, UserId = UserId }).Entity;
                        db.SaveChanges();
                    }

                    decimal BeforeTotalAmount = account.TotalAmount;
                    decimal BeforeFreezeAmount = account.FreezeAmount;
                    decimal BeforeBalanceAmount = account.BalanceAmount;
                    account.BalanceAmount += ProfitAmount;
                    account.TotalAmount += ProfitAmount;
                    decimal AfterTotalAmount = account.TotalAmount;
                    decimal AfterFreezeAmount = account.FreezeAmount;
                    decimal AfterBalanceAmount = account.BalanceAmount;
                    // The ledger entry uses ChangeType 111, ProductType set to the brand, and a
                    // fixed remark.
                    var userAccountRecord = db.UserAccountRecord.Add(new UserAccountRecord
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        UserId = UserId,                     //用户Id
                        ProductType = BrandId,
                        ChangeType = 111,                     //受分成类型1:单笔分拥,2：提现，3：购买课程支出，4：添加测量店内，5：会员费用支出,6：提现失败返还； 7：账户冻结；8：账户解冻；9：品牌移交；10：品牌购买交易；101：服务商交易返现 102：服务商补贴
                        ChangeAmount = ProfitAmount,              //变更的金额
                        BeforeTotalAmount = BeforeTotalAmount,            //变更前的总金额
                        AfterTotalAmount = AfterTotalAmount,             //变更后的总金额
                        BeforeFreezeAmount = BeforeFreezeAmount,           //变更前可冻结的金额
                        AfterFreezeAmount = AfterFreezeAmount,            //变更后可冻结的金额
                        BeforeBalanceAmount = BeforeBalanceAmount,          //变更前账户可用金额
                        AfterBalanceAmount = AfterBalanceAmount,           //变更后账户可用金额
                        Remark = "直拓商户补贴"
                    }).Entity;
                    db.SaveChanges();

                    trans.Commit();

                }
                catch (Exception ex)
                {
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + ProfitAmount.ToString() + "\n" + ex.ToString(), "同步到补贴异常");
                    trans.Rollback();
                    // Clearing the tracked changes keeps the rolled-back balance from being saved
                    // along with the next user.
                    db.ChangeTracker.Clear();
                    // Subsidy rows are grouped by user only, so the exclusion is per user, e.g. "
                    // and SubsidyUserId<>7".
                    failed += " and SubsidyUserId<>" + UserId.ToString();
                }
                Library.function.WriteLog(k.ToString(), "同步补贴数据");
            }
            // Moves rows to Status 2 after the loop, except those of users whose credit was rolled back.
            OtherMySqlConn.dtable("update ProfitSubsidyDetail set Status=2 where Status=1 and BrandId=" + BrandId.ToString() + " and TradeMonth='" + date + "'" + failed);

            db.Dispose();
        }

        /// <summary>
        /// Moves the month's HelpProfitReward rows from Status 0 to 1 across all brands.
        /// DoHelpProfit2 credits only Status 1 rows, so this must run first for a month. It is
        /// public and separate from the queue loop.
        /// </summary>
        public void DoHelpProfit(string month)
        {
            month = SqlEscape(month);
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            OtherMySqlConn.dtable("update HelpProfitReward set Status=1 where Status=0 and TradeMonth='" + month + "'");
        }

        /// <summary>
        /// Credits each user's summed Status 1 help reward, grouped by user and RewardType, to
        /// UserAccount, one transaction per group. Successful groups then move to Status 2; failed
        /// user and RewardType pairs stay at Status 1 for a later run.
        /// </summary>
        public void DoHelpProfit2(string month)
        {
            month = SqlEscape(month);
            var db = new WebCMSEntities();
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            var dt = OtherMySqlConn.dtable("select UserId,RewardType,sum(CreditRewardAmount),sum(CreditTradeAmt) from HelpProfitReward where Status=1 and TradeMonth='" + month + "' GROUP BY UserId,RewardType");
            string failed = "";
            Library.function.WriteLog("数量:" + dt.Rows.Count.ToString(), "同步助力宝分润数据");
            int k = 0;
            foreach(DataRow dr in dt.Rows)
            {
                k++;
                int UserId = int.Parse(dr["UserId"].ToString());
                int RewardType = int.Parse(dr["RewardType"].ToString());
                // Column 2 is the summed reward credited to the account. Column 3 is the summed
                // trade amount, used only in the remark.
                decimal ProfitAmount = decimal.Parse(dr[2].ToString());
                decimal brandTradeAmt = decimal.Parse(dr[3].ToString());
                var trans = db.Database.BeginTransaction();
                try
                {
                    var u = db.Users.FirstOrDefault(m => m.Id == UserId)??new Users();
                    var account = db.UserAccount.FirstOrDefault(m => m.Id == UserId);
                    if (account == null)
                    {
                        account = db.UserAccount.Add(new UserAccount { Id = UserId, UserId = UserId }).Entity;
                        db.SaveChanges();
                    }

                    decimal BeforeTotalAmount = account.TotalAmount;
                    decimal BeforeFreezeAmount = account.FreezeAmount;
                    decimal BeforeBalanceAmount = account.BalanceAmount;
                    account.BalanceAmount += ProfitAmount;
                    account.TotalAmount += ProfitAmount;
                    decimal AfterTotalAmount = account.TotalAmount;
                    decimal AfterFreezeAmount = account.FreezeAmount;
                    decimal AfterBalanceAmount = account.BalanceAmount;
                    // ProductType is fixed at 101 and ChangeType takes RewardType. The remark is
                    // the first character of the user's real name (or nothing), then "**:",
                    // yesterday's date as yyyy-MM-dd, "交易", and the trade amount to two decimals,
                    // e.g. 1234.5 shows as 1234.50.
                    var userAccountRecord = db.UserAccountRecord.Add(new UserAccountRecord
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        UserId = UserId,                     //用户Id
                        ProductType = 101,
                        ChangeType = RewardType ,                     //受分成类型1:单笔分拥,2：提现，3：购买课程支出，4：添加测量店内，5：会员费用支出,6：提现失败返还； 7：账户冻结；8：账户解冻；9：品牌移交；10：品牌购买交易；101：服务商交易返现 102：服务商补贴
                        ChangeAmount = ProfitAmount,              //变更的金额
                        BeforeTotalAmount = BeforeTotalAmount,            //变更前的总金额
                        AfterTotalAmount = AfterTotalAmount,             //变更后的总金额
                        BeforeFreezeAmount = BeforeFreezeAmount,           //变更前可冻结的金额
                        AfterFreezeAmount = AfterFreezeAmount,            //变更后可冻结的金额
                        BeforeBalanceAmount = BeforeBalanceAmount,          //变更前账户可用金额
                        AfterBalanceAmount = AfterBalanceAmount,           //变更后账户可用金额
                        Remark = (string.IsNullOrEmpty(u.RealName) ? "" : u.RealName.Substring(0,1)) + "**:"+DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "交易" + brandTradeAmt.ToString("f2")
                    }).Entity;
                    db.SaveChanges();

                    trans.Commit();

                }
                catch (Exception ex)
                {
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + ProfitAmount.ToString() + "\n" + ex.ToString(), "同步助利宝分润异常");
                    trans.Rollback();
                    db.ChangeTracker.Clear();
                    // Example: user 7 with RewardType 2 appends " and not (UserId=7 and
                    // RewardType=2)".
                    failed += " and not (UserId=" + UserId.ToString() + " and RewardType=" + RewardType.ToString() + ")";
                }
                Library.function.WriteLog(k.ToString(), "同步补贴数据");
            }
            // Set to 2 after the loop, except rows whose credit was rolled back.
            OtherMySqlConn.dtable("update HelpProfitReward set Status=2 where Status=1 and TradeMonth='" + month + "'" + failed);

            db.Dispose();
        }

    }
}
