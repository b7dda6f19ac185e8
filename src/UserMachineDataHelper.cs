/*
 * Applies queued statistics from the Redis list Pop:UserMachineData to the UserMachineData table,
 * matching rows on IdBrand rather than on Id. An existing row gets nine profit and count fields
 * overwritten and its UserMachineData:{IdBrand} Redis entry cleared. A new item is inserted. Each
 * item is saved on its own, and the loop ends when the list is empty or a pop throws.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// 用户机具统计
    /// </summary>
    public class UserMachineDataHelper
    {
        public static readonly UserMachineDataHelper Instance = new UserMachineDataHelper();

        private UserMachineDataHelper() { }

        /// <summary>
        /// 用户机具统计
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // An empty queue still returns "success"; only an exception replaces it.
            string msg = "success";
            while (flag)
            {
                UserMachineData PopData = new Models.UserMachineData();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<UserMachineData>("Pop:UserMachineData");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var ent = db.UserMachineData.FirstOrDefault(m => m.IdBrand == PopData.IdBrand);
                        if (ent != null)
                        {
                            // Only these nine fields are copied, so every other column of the
                            // stored row keeps its value.
                            ent.FluxProfit = PopData.FluxProfit;
                            ent.OtherProfit = PopData.OtherProfit;
                            ent.DividendsProfit = PopData.DividendsProfit;
                            ent.OpenProfit = PopData.OpenProfit;
                            ent.ActProfit = PopData.ActProfit;
                            ent.TradeProfit = PopData.TradeProfit;
                            ent.BindCount = PopData.BindCount;
                            ent.UnBindCount = PopData.UnBindCount;
                            ent.TotalMachineCount = PopData.TotalMachineCount;
                            // The cache entry is cleared before SaveChanges runs, and only on this
                            // update path; an insert leaves Redis untouched.
                            RedisDbconn.Instance.Clear("UserMachineData:" + PopData.IdBrand);
                        }
                        else
                        {
                            db.UserMachineData.Add(PopData);
                        }
                        // Saved for each item, so a failing item does not hold back the ones
                        // already written.
                        db.SaveChanges();
                        if (string.IsNullOrEmpty(msg)) msg = "success";
                    }
                    else
                    {
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg em = new ErrorMsg();
                    em.Obj = PopData;
                    em.Time = DateTime.Now;
                    em.ErrorContent = ex.ToString();
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:UserMachineData:Error");
                    msg = "有异常，请查看Pop:UserMachineData:Error队列";
                    // The context is replaced so that the next item's SaveChanges does not retry
                    // the failed item's tracked changes.
                    db.Dispose();
                    db = new WebCMSEntities();
                    // A failed lookup or save skips only that item; the run stops only when the
                    // pop itself threw.
                    if (popFailed) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
