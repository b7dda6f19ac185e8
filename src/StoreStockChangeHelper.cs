/*
 * Moves every item queued in the Redis list Pop:StoreStockChange into the StoreStockChange table
 * as a new row, with no lookup for an existing Id. Start pops until the list returns null, writes
 * all tracked inserts in one SaveChanges, disposes the context and returns a status message. Each
 * failure is logged as a JSON ErrorMsg to Pop:StoreStockChange:Error.
 */
using System;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;
using MySystem.Models;
using Library;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

/// <summary>
/// 库存变动
/// </summary>
namespace MySystem
{
    public class StoreStockChangeHelper
    {
        public static readonly StoreStockChangeHelper Instance = new StoreStockChangeHelper();

        private StoreStockChangeHelper() { }

        /// <summary>
        /// 库存变动
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Stays empty on an empty queue, becomes "success" after the first item, and keeps the
            // error text once any exception has set it.
            string msg = "";
            int k = 0;
            while (flag)
            {
                StoreStockChange PopData = new Models.StoreStockChange();
                // Cleared after RPop returns, so the catch stops the loop only for a failed pop or
                // when no item was popped.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<StoreStockChange>("Pop:StoreStockChange");
                    popFailed = false;
                    if (PopData != null)
                    {
                        db.StoreStockChange.Add(PopData);
                        if (k >= 20)
                        {
                            k = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(msg)) msg = "success";
                    }
                    else
                    {
                        // This is the final save. PopData is null here, so if this save fails, the
                        // catch ends the loop.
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:StoreStockChange:Error");
                    msg = "有异常，请查看Pop:StoreStockChange:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
