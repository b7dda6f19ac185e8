/*
 * Rebuilds a user's per-day trade summaries on request, both for the user alone and for every user
 * in the chain above it. Start launches one background thread running doSomething, which pops
 * tasks from the Redis list ResetUserTradeQueue; each task names a user, an inclusive date range
 * and a brand. For each day, UserTradeDaySummary rows tagged self are deleted with raw SQL and
 * rebuilt from TradeRecord through an EF context. The same is then done with rows tagged team for
 * each id in the user's ParentNav chain and the user itself. An empty queue or a failed pop waits
 * five seconds.
 */
using Library;
using Microsoft.Extensions.Hosting;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MySystem
{
    /// <summary>
    /// 重置创客交易额
    /// </summary>
    public class ResetUserTradeService
    {
        public static readonly ResetUserTradeService Instance = new ResetUserTradeService();

        private ResetUserTradeService()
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
                    // Pop errors are logged and retried after 5000 ms; they never end the loop.
                    TaskInfo = RedisDbconn.Instance.RPop<string>("ResetUserTradeQueue");
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "重置创客交易额异常");
                    Thread.Sleep(5000);
                    continue;
                }
                if (!string.IsNullOrEmpty(TaskInfo))
                {
                    try
                    {
                        // Shared static connection string, set before the raw SQL calls below.
                        OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

                        var Now_Date = DateTime.Now;

                        // One EF context serves the whole task across all days and is disposed
                        // only after the full range completes.
                        var db = new WebCMSEntities();

                        // Expected form is UserId#cut#BeginDate#cut#EndDate#cut#BrandId. A missing
                        // part or bad value throws and the task is logged and dropped. Days
                        // already finished keep their rebuilt rows.
                        string[] TaskInfo_Arr = TaskInfo.Split(new string[] { "#cut#" }, System.StringSplitOptions.None);

                        int UserId = int.Parse(TaskInfo_Arr[0]);
                        DateTime BeginDate = DateTime.Parse(TaskInfo_Arr[1]);
                        DateTime EndDate = DateTime.Parse(TaskInfo_Arr[2]);
                        int BrandId = int.Parse(TaskInfo_Arr[3]);

                        Now_Date = DateTime.Now;

                        function.WriteLog(Now_Date.ToString(), "重置创客交易额");

                        // Keys join a user id to the day's start string, so each id in the chain
                        // is rebuilt at most once per day within this task.
                        var ProcessUser = new List<string>();

                        // If the user does not exist, no day is processed and only the log lines
                        // are written.
                        var dt_user = OtherMySqlConn.dtable("select Id,ParentNav from Users where Id=" + UserId);

                        if (dt_user.Rows.Count > 0)
                        {
                            // Both dates are inclusive; a BeginDate after EndDate processes
                            // nothing.
                            while (BeginDate <= EndDate)
                            {
                                // A yyyy-MM-dd day gives TradeDate yyyyMMdd and TradeMonth yyyyMM.
                                // The query window runs from that midnight up to, but not
                                // including, the next midnight.
                                string Date = BeginDate.ToString("yyyy-MM-dd");
                                string TradeDate = Date.Replace("-", "");
                                string TradeMonth = TradeDate.Substring(0, 6);
                                string BeginDate_Str = Date + " 00:00:00";
                                Now_Date = DateTime.Parse(Date);
                                Now_Date = Now_Date.AddDays(1);
                                string EndDate_Str = Now_Date.ToString("yyyy-MM-dd") + " 00:00:00";

                                // These bounds are fixed, so the Id filter in the queries admits
                                // every record id from 0 to 9999999999.
                                string Min_TradeRecordId = "0";
                                string Max_TradeRecordId = "9999999999";

                                var dr_user = dt_user.Rows[0];
                                var ParentNav = dr_user["ParentNav"].ToString();

                                #region 本人交易统计

                                //删除本人交易额统计表
                                OtherMySqlConn.op("delete from UserTradeDaySummary where UserId=" + UserId + " and BrandId=" + BrandId + " and TradeMonth='" + TradeMonth + "' and TradeDate='" + TradeDate + "' and SeoTitle='self'");

                                //按BrandId、BankCardType、QrPayFlag分组汇总，并添加到本人交易额统计表中
                                var dt_user_self = OtherMySqlConn.dtable("select BrandId,BankCardType,QrPayFlag,sum(TradeAmount) from TradeRecord where Id>=" + Min_TradeRecordId + " and Id<=" + Max_TradeRecordId + " and CreateDate>='" + BeginDate_Str + "' and CreateDate<'" + EndDate_Str + "' and UserId=" + UserId + " and BrandId=" + BrandId + " group by BrandId,BankCardType,QrPayFlag");
                                // Groups differ by BankCardType and QrPayFlag, but the summary row
                                // is keyed only by QrPayFlag (stored in QueryCount). So groups
                                // that differ only in card type add into one row. Example: (card
                                // 0, flag 0, 100) and (card 1, flag 0, 50) give one self row with
                                // DirectDebitTradeAmt 100 and DirectTradeAmt 50.
                                foreach (System.Data.DataRow drs in dt_user_self.Rows)
                                {
                                    int BankCardType = int.Parse(drs["BankCardType"].ToString());
                                    int QrPayFlag = int.Parse(drs["QrPayFlag"].ToString());
                                    // Column 3 is the unnamed sum(TradeAmount), read by position.
                                    decimal TradeAmt = decimal.Parse(drs[3].ToString());

                                    // The raw delete above already cleared this day's self rows,
                                    // so this lookup normally finds only a row created earlier in
                                    // this same loop.
                                    var UserTradeDaySummary_ = db.UserTradeDaySummary.Where(m => m.UserId == UserId && m.TradeMonth == TradeMonth && m.TradeDate == TradeDate && m.BrandId == BrandId && m.QueryCount == QrPayFlag && m.SeoTitle == "self").FirstOrDefault();
                                    if (UserTradeDaySummary_ == null)
                                    {
                                        UserTradeDaySummary_ = db.UserTradeDaySummary.Add(new UserTradeDaySummary
                                        {
                                            UserId = UserId,
                                            TradeMonth = TradeMonth,
                                            TradeDate = TradeDate,
                                            BrandId = BrandId,
                                            QueryCount = QrPayFlag,
                                            SeoTitle = "self"
                                        }).Entity;
                                        // Saving the new row at once lets a later group with the
                                        // same QrPayFlag find it through the database query.
                                        db.SaveChanges();
                                    }
                                    // BankCardType 0 feeds the debit column; any other value feeds
                                    // DirectTradeAmt.
                                    if (BankCardType == 0)
                                    {
                                        UserTradeDaySummary_.DirectDebitTradeAmt += TradeAmt;
                                    }
                                    else
                                    {
                                        if (BankCardType != 0)
                                        {

                                            UserTradeDaySummary_.DirectTradeAmt += TradeAmt;
                                        }
                                    }
                                    db.SaveChanges();
                                }
                                #endregion

                                #region 团队交易统计
                                // An empty ParentNav skips the team rebuild entirely, including
                                // the user's own team row.
                                if (!string.IsNullOrEmpty(ParentNav))
                                {
                                    ParentNav = ParentNav + "," + UserId + ",";

                                    // Example: ParentNav ",1,,5," with UserId 9 becomes
                                    // ",1,,5,,9,". Trimming and collapsing doubled commas gives
                                    // "1,5,9", which splits into [1, 5, 9]: the chain above the
                                    // user, then the user.
                                    var UserNav_Arr = ParentNav.Trim(',').Replace(",,", ",").Split(',');

                                    foreach (string str in UserNav_Arr)
                                    {

                                        if (!ProcessUser.Contains(str + BeginDate_Str))
                                        {
                                            ProcessUser.Add(str + BeginDate_Str);

                                            // An empty or non-numeric entry throws here and aborts
                                            // the rest of the task.
                                            int NavUserId = int.Parse(str);

                                            //删除下级交易额统计表
                                            OtherMySqlConn.op("delete from UserTradeDaySummary where UserId=" + NavUserId + " and BrandId=" + BrandId + " and TradeMonth='" + TradeMonth + "' and TradeDate='" + TradeDate + "' and SeoTitle='team'");

                                            //按BrandId、BankCardType、QrPayFlag分组汇总，并添加到下级交易额统计表中
                                            var dt_user_team = OtherMySqlConn.dtable("select BrandId,BankCardType,QrPayFlag,sum(TradeAmount) from TradeRecord where Id>=" + Min_TradeRecordId + " and Id<=" + Max_TradeRecordId + " and CreateDate>='" + BeginDate_Str + "' and CreateDate<'" + EndDate_Str + "' and UserId in (select Id from Users where ParentNav like '%," + NavUserId + ",%' or Id=" + NavUserId + ") and BrandId=" + BrandId + " group by BrandId,BankCardType,QrPayFlag");
                                            // Each team sum covers TradeRecord rows of the id
                                            // itself and of every user whose ParentNav contains
                                            // ",id,", for this brand and day.
                                            foreach (System.Data.DataRow drs in dt_user_team.Rows)
                                            {
                                                int BankCardType = int.Parse(drs["BankCardType"].ToString());
                                                int QrPayFlag = int.Parse(drs["QrPayFlag"].ToString());
                                                decimal TradeAmt = decimal.Parse(drs[3].ToString());

                                                // Team rows use the same key as self rows but with
                                                // SeoTitle team, and their amounts go to the
                                                // NonDirect columns.
                                                var UserTradeDaySummary_up = db.UserTradeDaySummary.Where(m => m.UserId == NavUserId && m.TradeMonth == TradeMonth && m.TradeDate == TradeDate && m.BrandId == BrandId && m.QueryCount == QrPayFlag && m.SeoTitle == "team").FirstOrDefault();
                                                if (UserTradeDaySummary_up == null)
                                                {
                                                    UserTradeDaySummary_up = db.UserTradeDaySummary.Add(new UserTradeDaySummary
                                                    {
                                                        UserId = NavUserId,
                                                        TradeMonth = TradeMonth,
                                                        TradeDate = TradeDate,
                                                        BrandId = BrandId,
                                                        QueryCount = QrPayFlag,
                                                        SeoTitle = "team"
                                                    }).Entity;
                                                    db.SaveChanges();
                                                }
                                                // BankCardType 0 feeds NonDirectDebitTradeAmt; any
                                                // other value feeds NonDirectTradeAmt.
                                                if (BankCardType == 0)
                                                {
                                                    UserTradeDaySummary_up.NonDirectDebitTradeAmt += TradeAmt;
                                                }
                                                else
                                                {
                                                    if (BankCardType != 0)
                                                    {

                                                        UserTradeDaySummary_up.NonDirectTradeAmt += TradeAmt;
                                                    }
                                                }

                                                db.SaveChanges();
                                            }
                                        }

                                    }
                                }
                                #endregion

                                // Moves to the next day after a 200 ms pause.
                                BeginDate = BeginDate.AddDays(1);
                                Thread.Sleep(200);
                            }
                        }

                        db.Dispose();

                        Now_Date = DateTime.Now;
                        function.WriteLog(Now_Date.ToString() + "\r\n\r\n", "重置创客交易额");

                    }
                    catch (Exception ex)
                    {
                        DateTime Now_Date = DateTime.Now;
                        function.WriteLog(Now_Date.ToString() + ":" + ex.ToString(), "重置创客交易额异常");
                    }
                }
                else
                {
                    // Empty queue: wait five seconds before polling again.
                    Thread.Sleep(5000);
                }
            }
        }

    }
}
