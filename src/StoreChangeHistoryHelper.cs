/*
 * Moves every item queued in the Redis list Pop:StoreChangeHistory into the StoreChangeHistory
 * table as a new row, with no check for an existing Id. Start pops until the list returns null,
 * writes all tracked inserts in one SaveChanges, disposes the context and returns the status
 * message. Each failure is logged as a JSON ErrorMsg to Pop:StoreChangeHistory:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;

namespace MySystem
{
    /// <summary>
    /// 交易明细
    /// </summary>
    public class StoreChangeHistoryHelper
    {
        public static readonly StoreChangeHistoryHelper Instance = new StoreChangeHistoryHelper();

        private StoreChangeHistoryHelper() { }

        /// <summary>
        /// 交易明细
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Starts as "success", so an empty queue also reports success; any exception replaces
            // it with the error text.
            string msg = "success";
            int k = 0;
            while (flag)
            {
                StoreChangeHistory PopData = new Models.StoreChangeHistory();
                // Cleared after the pop, so the catch ends the loop when the pop itself threw or
                // when no item was popped, and otherwise moves on to the next item.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<StoreChangeHistory>("Pop:StoreChangeHistory");
                    popFailed = false;
                    if (PopData != null)
                    {
                        db.StoreChangeHistory.Add(PopData);
                        if (k >= 20)
                        {
                            k = 0;
                            db.SaveChanges();
                        }
                    }
                    else
                    {
                        db.SaveChanges();
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg em = new ErrorMsg();
                    em.Obj = PopData;
                    em.Time = DateTime.Now;
                    em.ErrorContent = ex.ToString();
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:StoreChangeHistory:Error");
                    msg = "有异常，请查看Pop:StoreChangeHistory:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
