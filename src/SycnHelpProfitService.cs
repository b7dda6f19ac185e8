/*
 * Runs a background loop that pops messages from the Redis list SycnHelpProfitQueue and settles
 * one month of help-profit rewards in two stages chosen by the message. Stage 0 marks the month's
 * raw HelpProfitReward rows as taken, moving Status from 0 to 1 with raw SQL. Stage 1 sums the
 * taken rows per user and reward type, credits each user's wallet and writes a UserAccountRecord
 * through Entity Framework, one transaction per pair, then moves the month's rows to Status 2
 * except pairs whose credit failed. Stage 0 must run for a month before stage 1 finds anything to
 * credit, and errors are logged while the loop keeps going.
 */
using Library;
using System;
using System.Linq;
using System.Threading;
using System.Data;
using MySystem.Models;

namespace MySystem
{
    /// <summary>
    /// 同步助利宝分润数据
    /// </summary>
    public class SycnHelpProfitService
    {
        /// <summary>
        /// The private constructor together with the static Instance makes this one shared object.
        /// </summary>
        private SycnHelpProfitService()
        {
        }
        public static readonly SycnHelpProfitService Instance = new SycnHelpProfitService();
        public void Start()
        {
            var thread = new Thread(new ThreadStart(doSomething));
            // A background thread does not keep the process alive, and each call to Start adds
            // another thread popping the same queue.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Loops forever: an empty queue or a Redis error waits 60 seconds before the next pop,
        /// while a message is handled at once and the next pop follows straight after.
        /// </summary>
        public void doSomething()
        {
            while (true)
            {
                string str;
                try
                {
                    str = RedisDbconn.Instance.RPop<string>("SycnHelpProfitQueue");
                }
                catch (Exception ex)
                {
                    Library.function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "同步助利宝分润数据异常");
                    Thread.Sleep(60000);
                    continue;
                }
                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        Library.function.WriteLog(DateTime.Now.ToString() + "\r\n\r\n", "同步助利宝分润数据");
                        // The message splits on #cut# into month, stage and operator name, e.g.
                        // M#cut#0#cut#name gives month M and stage 0; too few parts or a
                        // non-numeric stage throws, gets logged, and the message is lost since it
                        // was already popped.
                        var strarr = str.Split(new string[] { "#cut#" }, StringSplitOptions.None);
                        var month = strarr[0]; //月
                        var type = int.Parse(strarr[1]);  //数据样式，0，原始,1同步完成，2数据完成
                        var sysUser = strarr[2]; //后台操作用户姓名
                        // Any stage other than 0 or 1 only writes the two log lines.
                        if (type == 0)
                        {
                            DoHelpProfit(month, sysUser);
                        }
                        else if (type == 1)
                        {
                            DoHelpProfit2(month, sysUser);
                        }
                        Library.function.WriteLog(DateTime.Now.ToString() + "\r\n\r\n", "同步助利宝分润数据");
                    }
                    catch (Exception ex)
                    {
                        Library.function.WriteLog(DateTime.Now.ToString()+":"+ex.ToString(), "同步助利宝分润数据异常");
                    }
                }
                else
                {
                    Thread.Sleep(60000); //睡一分钟
                }
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the month text can sit inside a single-quoted
        /// MySQL literal; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public void DoHelpProfit(string month, string sysUserName)
        {
            // The connection string is set on a shared static before each query, so every stage
            // reads the SqlConnStr app setting again.
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
            // Only rows still at Status 0 move to 1, so a second run for the same month touches
            // only rows added since.
            string update = "update HelpProfitReward set Status=1 where Status=0 and TradeMonth='"+EscapeSql(month)+"'";
            var data = Library.OtherMySqlConn.dtable(update);
        }

        public void DoHelpProfit2(string month, string sysUserName)
        {
            WebCMSEntities service = new WebCMSEntities();
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
            // The two sums have no alias and are read by position; e.g. rows (user 5, type 1,
            // 10.00) and (user 5, type 1, 2.50) become one row summing to 12.50.
            string query = "select UserId,RewardType,sum(CreditRewardAmount),sum(CreditTradeAmt) from HelpProfitReward where Status=1 and TradeMonth='" + EscapeSql(month) + "' GROUP BY UserId,RewardType";
            var data = Library.OtherMySqlConn.dtable(query);

            Library.function.WriteLog("数量:"+data.Rows.Count.ToString(), "同步助力宝分润数据");

            int i = 0;
            string failed = "";
            foreach (DataRow dr in data.Rows)
            {
                i++;
                // Parsing happens outside the per-user try, so a bad value ends the whole stage
                // before the final status update runs.
                int UserId = int.Parse(dr["UserId"].ToString());
                int changType = int.Parse(dr["RewardType"].ToString());
                decimal changamount = decimal.Parse(dr[2].ToString());
                decimal tradeamount = decimal.Parse(dr[3].ToString());
                // Each user and type pair gets its own transaction, so a failure rolls back only
                // that pair's wallet change and record.
                var transaction = service.Database.BeginTransaction();

                try
                {
                    // A missing user is replaced by an empty Users object so the remark can still
                    // be built; the credit goes ahead anyway.
                    Users user = service.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                    // The wallet is found by Id equal to the user id; a new one is saved at once
                    // inside the transaction, so a later failure rolls it back too.
                    UserAccount userBalanceNew = service.UserAccount.FirstOrDefault(m => m.Id == UserId);
                    if (userBalanceNew == null)
                    {
                        userBalanceNew = service.UserAccount.Add(new UserAccount() { Id = UserId, UserId = UserId }).Entity;
                        service.SaveChanges();
                    }
                    // Before and after values frame the change, e.g. balance 100 and total 300
                    // with a credit of 12.50 become 112.50 and 312.50, while FreezeAmount stays
                    // the same.
                    decimal beforeTotalAmount = userBalanceNew.TotalAmount;
                    decimal beforeFreezeAmount = userBalanceNew.FreezeAmount;
                    decimal beforeBalanceAmount = userBalanceNew.BalanceAmount;
                    userBalanceNew.BalanceAmount += changamount;
                    userBalanceNew.TotalAmount += changamount;
                    decimal afterTotalAmount = userBalanceNew.TotalAmount;
                    decimal afterFreezeAmount = userBalanceNew.FreezeAmount;
                    decimal afterBalanceAmount = userBalanceNew.BalanceAmount;
                    //记录钱包收支明细
                    var uar = service.UserAccountRecord.Add(new UserAccountRecord()
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        UserId = UserId,
                        ProductType = 101, //助力宝101
                        ChangeType = changType,
                        ChangeAmount = changamount,	//变动金额
                        BeforeTotalAmount = beforeTotalAmount,
                        AfterTotalAmount = afterTotalAmount,
                        BeforeFreezeAmount = beforeFreezeAmount,
                        AfterFreezeAmount = afterFreezeAmount,
                        BeforeBalanceAmount = beforeBalanceAmount,
                        AfterBalanceAmount = afterBalanceAmount,
                        Remark = (string.IsNullOrEmpty(user.RealName) ? "" : user.RealName.Substring(0, 1)) + "**:" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "交易" + tradeamount.ToString("f2") + ""
                    }).Entity;
                    // One SaveChanges writes the balance change and the record together before
                    // Commit; the remark holds the first character of the real name, asterisks,
                    // the previous day's date and the summed trade amount.
                    service.SaveChanges();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Library.function.WriteLog(DateTime.Now.ToString()+"\n"+UserId.ToString()+","+changamount.ToString()+"\n"+ex.ToString(), "同步助利宝分润异常");
                    // Rollback undoes saved rows but the context still tracks the changed
                    // entities, and Clear drops them so the next user's save does not carry them.
                    transaction.Rollback();
                    service.ChangeTracker.Clear();
                    // Each failed pair adds an exclusion, e.g. user 5 type 1 appends and not
                    // (UserId=5 and RewardType=1), keeping those rows at Status 1 so a later
                    // stage-1 run credits them again.
                    failed += " and not (UserId=" + UserId.ToString() + " and RewardType=" + changType.ToString() + ")";
                }

                Library.function.WriteLog(i.ToString(), "同步补贴数据");
            }
            // Moves the month's status 1 rows to 2 once the loop ends, except rows whose credit failed.
            string update = "update HelpProfitReward set Status=2 where Status=1 and TradeMonth='" + EscapeSql(month) + "'" + failed;
            var rd= Library.OtherMySqlConn.dtable(update);
            service.Dispose();
        }

    }
}
