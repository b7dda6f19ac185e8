/*
 * Rebuilds per-day merchant trade totals on request. Start launches one background thread that
 * runs doSomething forever, popping tasks from the Redis list ResetMerchantTradeQueue. Each task
 * names a merchant and an inclusive date range. For every day in that range, the merchant's
 * PosMerchantTradeSummay rows are deleted and regenerated from TradeRecord, and the
 * PosMerchantAmount cache keys are cleared. An empty queue or a failed pop waits five seconds
 * before polling again.
 */
using Library;
using Microsoft.Extensions.Hosting;
using MySystem.Models;
using System;
using System.Linq;
using System.Threading;

namespace MySystem
{
    /// <summary>
    /// 重置商户交易额
    /// </summary>
    public class ResetMerchantTradeService
    {
        public static readonly ResetMerchantTradeService Instance = new ResetMerchantTradeService();

        private ResetMerchantTradeService()
        {

        }

        public void Start()
        {
            //开一个线程
            Thread thread = new Thread(doSomething);
            // A background thread does not keep the process alive at shutdown.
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
                    // Pop errors are logged and retried after a 5000 ms pause, so they never end
                    // the loop.
                    TaskInfo = RedisDbconn.Instance.RPop<string>("ResetMerchantTradeQueue");
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "重置商户交易额异常");
                    Thread.Sleep(5000);
                    continue;
                }
                if (!string.IsNullOrEmpty(TaskInfo))
                {
                    try
                    {
                        // Sets the shared static connection string before any query. The other
                        // reset and sync services assign this same field.
                        OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

                        // Expected form is MerchantId#cut#BeginDate#cut#EndDate. A missing part or
                        // an unparsable value throws, and the whole task is logged and dropped.
                        string[] TaskInfo_Arr = TaskInfo.Split(new string[] { "#cut#" }, System.StringSplitOptions.None);

                        int MerchantId = int.Parse(TaskInfo_Arr[0]);
                        DateTime BeginDate = DateTime.Parse(TaskInfo_Arr[1]);
                        DateTime EndDate = DateTime.Parse(TaskInfo_Arr[2]);

                        DateTime Now_Date = DateTime.Now;

                        function.WriteLog(Now_Date.ToString(), "重置商户交易额");


                        // Both ends are inclusive. If BeginDate is after EndDate, no day is
                        // processed, but the start and end log lines are still written.
                        while (BeginDate <= EndDate)
                        {
                            // A day formatted yyyy-MM-dd gives TradeDate yyyyMMdd and TradeMonth
                            // yyyyMM, its first six characters. The query window runs from that
                            // day's midnight up to, but not including, the next day's midnight.
                            string Date = BeginDate.ToString("yyyy-MM-dd");
                            string TradeDate = Date.Replace("-", "");
                            string TradeMonth = TradeDate.Substring(0, 6);
                            string BeginDate_Str = Date + " 00:00:00";
                            Now_Date = DateTime.Parse(Date);
                            Now_Date = Now_Date.AddDays(1);
                            // The delete runs before the insert, so rerunning a task for the same
                            // merchant and day replaces that day's totals rather than adding a
                            // second set. The trailing now() in the insert fills CreateDate.
                            string EndDate_Str = Now_Date.ToString("yyyy-MM-dd") + " 00:00:00";

                            //删除商户当日交易额统计表
                            OtherMySqlConn.op("delete from PosMerchantTradeSummay where MerchantId=" + MerchantId + " and TradeMonth='" + TradeMonth + "' and TradeDate='" + TradeDate + "'");

                            //从交易表中生成订单统计结果，并新增到商户当日交易额统计表中
                            OtherMySqlConn.op("insert into PosMerchantTradeSummay (MerchantId,BrandId,TradeDate,TradeMonth,TradeAmount,CreateDate)  select *,now() from (select MerchantId,BrandId,DATE_FORMAT(CreateDate,'%Y%m%d') as TradeDate,DATE_FORMAT(CreateDate,'%Y%m') as TradeMonth,sum(TradeAmount) as TradeAmount from TradeRecord where MerchantId=" + MerchantId + " and CreateDate>='" + BeginDate_Str + "' and CreateDate<'" + EndDate_Str + "' group by MerchantId,BrandId,DATE_FORMAT(CreateDate,'%Y%m%d'),TradeDate,DATE_FORMAT(CreateDate,'%Y%m') order by MerchantId,BrandId,DATE_FORMAT(CreateDate,'%Y%m%d')) tb");

                            //清除商户交易额相关缓存
                            RedisDbconn.Instance.Clear("PosMerchantAmount:*");
                            RedisDbconn.Instance.Clear("PosMerchantAmount:*" + ":" + Date.Replace("-", "").Substring(0, 6));
                            RedisDbconn.Instance.Clear("PosMerchantAmount:*" + ":" + Date.Replace("-", ""));

                            // Moves to the next day after a 200 ms pause.
                            BeginDate = BeginDate.AddDays(1);
                            Thread.Sleep(200);
                        }

                        Now_Date = DateTime.Now;
                        function.WriteLog(Now_Date.ToString() + "\r\n\r\n", "重置商户交易额");

                    }
                    catch (Exception ex)
                    {
                        DateTime Now_Date = DateTime.Now;
                        function.WriteLog(Now_Date.ToString() + ":" + ex.ToString(), "重置商户交易额异常");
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
