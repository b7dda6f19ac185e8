/*
 * Applies computed profit and subsidy amounts for one brand and month to user data. Start launches
 * one background thread running doSomething, which pops tasks from the Redis list SycnProfitQueue
 * and runs DoTradeProfit, then DoSubsidyProfit, for each. OpType selects the stage: 0 accumulates
 * amounts into ProfitRecord and UserMachineData, 1 credits UserAccount balances and writes
 * UserAccountRecord entries. Each grouped amount is handled in its own transaction, and its source
 * rows are then marked OpType+1. So stage 0 moves rows from 0 to 1, and stage 1 picks them up and
 * moves them to 2.
 */
using Library;
using Microsoft.Extensions.Hosting;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;

namespace MySystem
{
    /// <summary>
    /// 同步计算好的分润数据
    /// </summary>
    public class SycnProfitService
    {
        public static readonly SycnProfitService Instance = new SycnProfitService();

        private SycnProfitService()
        {

        }

        public void Start()
        {
            //开一个线程
            Thread thread = new Thread(doSomething);
            thread.IsBackground = true;
            thread.Start();
        }

        public void doSomething()
        {
            while (true)
            {
                string TaskInfo;
                try
                {
                    // Pop errors are logged and retried after five seconds; the loop never ends.
                    TaskInfo = RedisDbconn.Instance.RPop<string>("SycnProfitQueue");
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "同步分润数据异常");
                    Thread.Sleep(5000);
                    continue;
                }
                if (!string.IsNullOrEmpty(TaskInfo))
                {
                    try
                    {
                        function.WriteLog(DateTime.Now.ToString() + "\r\n\r\n", "同步分润数据");

                        // Expected form is BrandId#cut#TradeMonth#cut#OpType#cut#SysUserName. A
                        // missing part or an unparsable number throws before any work, and the
                        // task is logged and dropped.
                        string[] TaskInfo_Arr = TaskInfo.Split(new string[] { "#cut#" }, System.StringSplitOptions.None);

                        int BrandId = int.Parse(TaskInfo_Arr[0]);
                        string TradeMonth = TaskInfo_Arr[1];
                        int OpType = int.Parse(TaskInfo_Arr[2]);
                        // Trade profit runs before subsidies. Each pass catches its own per-row
                        // errors, so one failing user stops neither the rest of that pass nor the
                        // other pass.
                        string SysUserName = TaskInfo_Arr[3];

                        //生成交易类分润的流水明细
                        DoTradeProfit(BrandId, TradeMonth, SysUserName, OpType);

                        //生成补贴分润的流水明细
                        DoSubsidyProfit(BrandId, TradeMonth, OpType);

                        function.WriteLog(DateTime.Now.ToString() + "\r\n\r\n", "同步分润数据");
                    }
                    catch (Exception ex)
                    {
                        function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "同步分润数据异常");
                    }
                }
                else
                {
                    // Empty queue: wait 60000 ms, one minute, before polling again.
                    Thread.Sleep(1000*60);
                }
            }
        }


        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a quoted MySQL
        /// literal; for example a'b becomes a''b. Null is returned as null.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }


        /// <summary>
        /// Reads grouped sums from ProfitRewardRecord rows still at CheckStatus = OpType for this
        /// brand and month. It applies each user-and-ProfitType sum, then marks those rows
        /// OpType+1.
        /// </summary>
        private void DoTradeProfit(int BrandId, string date, string SysUserName, int OpType = 0)
        {
            // Status written after a successful group: 0 becomes 1, 1 becomes 2.
            int opType_sycnprofitrecord = OpType + 1;

            // Only the SQL strings use the escaped month; the EF queries compare against the raw
            // value.
            string date_sql = EscapeSqlString(date);

            var db = new WebCMSEntities();

            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            // Amounts are summed per user and ProfitType across the three profit columns; the QR
            // credit profit is already part of CreditTradeProfit.
            var ds = OtherMySqlConn.dtable("select UserId,ProfitType,sum(CreditTradeProfit+DebitNonTradeCapProfit+DebitTradeCapProfit) from ProfitRewardRecord where CheckStatus=" + OpType + " and BrandId=" + BrandId + " and TradeMonth='" + date_sql + "' group by UserId,ProfitType");

            function.WriteLog("分润:" + BrandId + ":" + ds.Rows.Count, "同步分润数据");

            int i = 0;
            foreach (System.Data.DataRow dr in ds.Rows)
            {
                i = i + 1;

                int UserId = int.Parse(dr["UserId"].ToString());
                // ProfitType is written back unquoted into the status update, so it has to parse
                // as a number here.
                ulong ProfitType = ulong.Parse(dr["ProfitType"].ToString());

                // Column 2 is the unnamed sum, read by position.
                decimal profit = decimal.Parse(dr[2].ToString());

                // One transaction per user and ProfitType group, so a failure rolls back only that
                // group.
                var trans = db.Database.BeginTransaction();

                try
                {
                    // A missing user falls back to a blank Users object, which supplies ParentNav
                    // for a new ProfitRecord.
                    var user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();

                    #region 生成分润记录
                    if (OpType == 0)
                    {
                        // ProfitRecord is keyed by user, brand and month (SeoTitle), not by
                        // ProfitType, so every ProfitType group of a user adds into one record.
                        // Example: groups of 10 and 5 for one user raise ProfitAmount and
                        // TradeProfit by 15 in all, over two iterations.
                        var profitrecord = db.ProfitRecord.Where(m => m.UserId == UserId && m.BrandId == BrandId && m.SeoTitle == date).FirstOrDefault();
                        if (profitrecord == null)
                        {
                            profitrecord = db.ProfitRecord.Add(new ProfitRecord
                            {
                                CreateDate = DateTime.Now,
                                CreateMan = SysUserName,
                                SeoTitle = date,
                                ParentNav = user.ParentNav,
                                BrandId = BrandId,
                                UserId = UserId,
                            }).Entity;

                            // Saved at once so later lookups by the same key find the record in
                            // the database.
                            db.SaveChanges();
                        }

                        //用户总收益
                        profitrecord.ProfitAmount = profitrecord.ProfitAmount + profit;


                        //用户机器分润
                        var IdBrand = UserId.ToString() + "_" + BrandId.ToString();
                        // IdBrand joins user and brand; user 42 with brand 7 gives 42_7.
                        var UserMachineData_ = db.UserMachineData.Where(m => m.IdBrand == IdBrand).FirstOrDefault();
                        if (UserMachineData_ == null)
                        {
                            UserMachineData_ = db.UserMachineData.Add(new UserMachineData { IdBrand = IdBrand }).Entity;
                            db.SaveChanges();
                        }

                        UserMachineData_.TradeProfit = UserMachineData_.TradeProfit + profit; //机器分润，里面包含直拓商户分润，基础服务费
                        db.SaveChanges();

                    }
                    #endregion

                    #region 同步到余额
                    else if (OpType == 1)
                    {
                        //余额
                        var balanceinfo = db.UserAccount.Where(m => m.Id == UserId).FirstOrDefault();
                        // UserAccount is keyed by Id equal to UserId. A missing account is created
                        // and saved first, starting from its default amounts.
                        if (balanceinfo == null)
                        {
                            balanceinfo = db.UserAccount.Add(new UserAccount { Id = UserId, UserId = UserId }).Entity;
                            db.SaveChanges();
                        }

                        // Before-values are captured so the change record shows both sides of the
                        // update.
                        var balance_old_total = balanceinfo.TotalAmount;
                        var balance_old_free = balanceinfo.FreezeAmount;
                        var balance_old_balance = balanceinfo.BalanceAmount;

                        // Balance and total both grow by the profit while the frozen amount is
                        // untouched, so its before and after values match. Example: balance 100,
                        // total 300 and profit 20 give 120 and 320.
                        balanceinfo.BalanceAmount = balanceinfo.BalanceAmount + profit;
                        balanceinfo.TotalAmount = balanceinfo.TotalAmount + profit;

                        var balance_new_total = balanceinfo.TotalAmount;
                        var balance_new_free = balanceinfo.FreezeAmount;
                        var balance_new_balance = balanceinfo.BalanceAmount;

                        //余额变更纪录
                        var AccountRecord = db.UserAccountRecord.Add(new UserAccountRecord
                        {
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now,
                            UserId = UserId,
                            ProductType = BrandId, //账户类型
                            ChangeType = 1, //1:分润到账;2:生成体现纪录;3:审核体现申请;4:完成体现;5:审批体现失败
                            ChangeAmount = profit,
                            BeforeTotalAmount = balance_old_total,
                            AfterTotalAmount = balance_new_total,
                            BeforeFreezeAmount = balance_old_free,
                            AfterFreezeAmount = balance_new_free,
                            BeforeBalanceAmount = balance_old_balance,
                            AfterBalanceAmount = balance_new_balance,
                            Remark = ProfitType == 1 ? "直拓商户分润" : "品牌推广服务费"
                        }).Entity;
                        // ChangeType 1 is used, and the remark depends only on whether ProfitType
                        // is 1.
                        db.SaveChanges();
                    }
                    #endregion

                    // For an OpType other than 0 or 1 neither branch runs, yet the commit and the
                    // status update still happen. The status update is a separate raw SQL call
                    // made after the commit.
                    trans.Commit();

                    //更新此金额已执行
                    OtherMySqlConn.op("update ProfitRewardRecord set CheckStatus=" + opType_sycnprofitrecord + " where BrandId=" + BrandId + " and TradeMonth='" + date_sql + "' and UserId=" + UserId + " and ProfitType=" + ProfitType + "");
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + "\n" + UserId + "," + ProfitType + "," + profit + "\n" + ex.ToString(), "同步到余额异常");

                    // Clearing the change tracker drops this group's pending entity changes, so
                    // the next group's SaveChanges does not write them. The group keeps its old
                    // status and is picked up again by a later run with this OpType.
                    trans.Rollback();
                    db.ChangeTracker.Clear();
                }

                // Progress counter, logged after each group.
                function.WriteLog(i.ToString(), "同步分润数据");
            }

            db.Dispose();
        }


        //兼容直拓商户分润
        private void DoTradeProfit2(int BrandId, string date, string SysUserName, int OpType = 0)
        {
            // Credits each ProfitRecord row for this brand and month (SeoTitle) with UserId above
            // zero, in Id order, to the user's UserAccount, logging a ChangeType 1 record. It
            // writes no remark and sets no status on the source rows.
            var db = new WebCMSEntities();

            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            // Reads individual rows rather than grouped sums, so a user with several rows is
            // credited once per row.
            var ds = OtherMySqlConn.dtable("select UserId,ProfitAmount from ProfitRecord where BrandId=" + BrandId + " and SeoTitle='" + EscapeSqlString(date) + "' and UserId>0 order by Id");

            function.WriteLog("分润:" + BrandId + ":" + ds.Rows.Count, "同步分润数据");

            int i = 0;
            foreach (System.Data.DataRow dr in ds.Rows)
            {
                i = i + 1;

                int UserId = int.Parse(dr["UserId"].ToString());

                decimal profit = decimal.Parse(dr["ProfitAmount"].ToString());

                // One transaction per row.
                var trans = db.Database.BeginTransaction();

                try
                {

                    #region 同步到余额

                    //余额
                    var balanceinfo = db.UserAccount.Where(m => m.Id == UserId).FirstOrDefault();
                    if (balanceinfo == null)
                    {
                        balanceinfo = db.UserAccount.Add(new UserAccount { Id = UserId, UserId = UserId }).Entity;
                        db.SaveChanges();
                    }

                    var balance_old_total = balanceinfo.TotalAmount;
                    var balance_old_free = balanceinfo.FreezeAmount;
                    var balance_old_balance = balanceinfo.BalanceAmount;

                    balanceinfo.BalanceAmount = balanceinfo.BalanceAmount + profit;
                    balanceinfo.TotalAmount = balanceinfo.TotalAmount + profit;

                    var balance_new_total = balanceinfo.TotalAmount;
                    var balance_new_free = balanceinfo.FreezeAmount;
                    var balance_new_balance = balanceinfo.BalanceAmount;

                    //余额变更纪录
                    var AccountRecord = db.UserAccountRecord.Add(new UserAccountRecord
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        UserId = UserId,
                        ProductType = BrandId, //账户类型
                        ChangeType = 1, //1:分润到账;2:生成体现纪录;3:审核体现申请;4:完成体现;5:审批体现失败
                        ChangeAmount = profit,
                        BeforeTotalAmount = balance_old_total,
                        AfterTotalAmount = balance_new_total,
                        BeforeFreezeAmount = balance_old_free,
                        AfterFreezeAmount = balance_new_free,
                        BeforeBalanceAmount = balance_old_balance,
                        AfterBalanceAmount = balance_new_balance
                    }).Entity;
                    db.SaveChanges();
                    #endregion

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + "\n" + UserId + "," + profit + "\n" + ex.ToString(), "同步到余额异常");

                    trans.Rollback();
                }

                function.WriteLog(i.ToString(), "同步分润数据");
            }

            db.Dispose();
        }


        /// <summary>
        /// Same flow as DoTradeProfit, over ProfitSubsidyDetail. It sums SubsidyProfitRate per
        /// SubsidyUserId for rows at Status = OpType, applies each sum, then sets Status to
        /// OpType+1.
        /// </summary>
        private void DoSubsidyProfit(int BrandId, string date, int OpType = 0)
        {
            int opType_sycnprofitrecord = OpType + 1;

            string date_sql = EscapeSqlString(date);

            var db = new WebCMSEntities();

            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

            var ds = OtherMySqlConn.dtable("select SubsidyUserId,sum(SubsidyProfitRate) from ProfitSubsidyDetail where Status=" + OpType + " and BrandId=" + BrandId + " and TradeMonth='" + date_sql + "' GROUP BY SubsidyUserId");

            function.WriteLog("补贴:" + BrandId + ":" + ds.Rows.Count, "同步分润数据");

            int i = 0;
            foreach (System.Data.DataRow dr in ds.Rows)
            {
                i = i + 1;

                int UserId = int.Parse(dr["SubsidyUserId"].ToString());

                // Column 1 is the unnamed sum, read by position; the summed SubsidyProfitRate is
                // used directly as an amount.
                decimal profit = decimal.Parse(dr[1].ToString());

                var trans = db.Database.BeginTransaction();

                try
                {
                    var user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();

                    #region 生成机器分润
                    if (OpType == 0)
                    {
                        //用户机器补贴分润
                        var IdBrand = UserId.ToString() + "_" + BrandId.ToString();
                        // Stage 0 adds the sum to OtherProfit on the same user_brand
                        // UserMachineData row that DoTradeProfit feeds through TradeProfit.
                        var UserMachineData_ = db.UserMachineData.Where(m => m.IdBrand == IdBrand).FirstOrDefault();
                        if (UserMachineData_ == null)
                        {
                            UserMachineData_ = db.UserMachineData.Add(new UserMachineData { IdBrand = IdBrand }).Entity;
                            db.SaveChanges();
                        }

                        UserMachineData_.OtherProfit = UserMachineData_.OtherProfit + profit; //机器省区补贴
                        db.SaveChanges();

                    }
                    #endregion

                    #region 同步到余额
                    else if (OpType == 1)
                    {
                        //余额
                        var balanceinfo = db.UserAccount.Where(m => m.Id == UserId).FirstOrDefault();
                        if (balanceinfo == null)
                        {
                            balanceinfo = db.UserAccount.Add(new UserAccount { Id = UserId, UserId = UserId }).Entity;
                            db.SaveChanges();
                        }

                        var balance_old_total = balanceinfo.TotalAmount;
                        var balance_old_free = balanceinfo.FreezeAmount;
                        var balance_old_balance = balanceinfo.BalanceAmount;

                        // Same balance arithmetic as DoTradeProfit, recorded with ChangeType 111
                        // and a fixed remark.
                        balanceinfo.BalanceAmount = balanceinfo.BalanceAmount + profit;
                        balanceinfo.TotalAmount = balanceinfo.TotalAmount + profit;

                        var balance_new_total = balanceinfo.TotalAmount;
                        var balance_new_free = balanceinfo.FreezeAmount;
                        var balance_new_balance = balanceinfo.BalanceAmount;

                        //余额变更纪录
                        var AccountRecord = db.UserAccountRecord.Add(new UserAccountRecord
                        {
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now,
                            UserId = UserId,
                            ProductType = BrandId, //账户类型
                            ChangeType = 111,
                            ChangeAmount = profit,
                            BeforeTotalAmount = balance_old_total,
                            AfterTotalAmount = balance_new_total,
                            BeforeFreezeAmount = balance_old_free,
                            AfterFreezeAmount = balance_new_free,
                            BeforeBalanceAmount = balance_old_balance,
                            AfterBalanceAmount = balance_new_balance,
                            Remark = "直拓商户补贴"
                        }).Entity;
                        db.SaveChanges();

                    }
                    #endregion

                    // As in DoTradeProfit, an OpType other than 0 or 1 still commits and marks the
                    // rows.
                    trans.Commit();

                    //更新此金额已执行
                    OtherMySqlConn.op("update ProfitSubsidyDetail set Status=" + opType_sycnprofitrecord + " where BrandId=" + BrandId + " and TradeMonth='" + date_sql + "' and SubsidyUserId=" + UserId + "");
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + "\n" + UserId + "," + profit + "\n" + ex.ToString(), "同步到补贴异常");

                    trans.Rollback();
                    // Drops this user's pending changes before the next row; that user's rows keep
                    // their status for a later run.
                    db.ChangeTracker.Clear();
                }

                function.WriteLog(i.ToString(), "同步分润数据");
            }

            db.Dispose();

        }
    }
}
