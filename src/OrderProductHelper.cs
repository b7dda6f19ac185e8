/*
 * Empties the Redis list Pop:OrderProduct into the OrderProduct table, updating the row that has
 * the popped Id or adding a new one, using one context for the whole run. Every change is written
 * by a single SaveChanges once RPop finds the list empty. Start returns "success" after a handled
 * item, the error text if any step threw, or an empty string when nothing was queued.
 */
using Library;
using MySystem.Models;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using Pomelo.EntityFrameworkCore.MySql.Storage.Internal;
using System;
using System.Linq;
using System.Web;

namespace MySystem
{
    public class OrderProductHelper
    {
        public static readonly OrderProductHelper Instance = new OrderProductHelper();
        private OrderProductHelper()
        {
        }
        public string Start()
        {
            bool flag = true;
            var db = new MySystem.Models.WebCMSEntities();
            string rtnstr = "";
            int PostCount = 0;
            while (flag)
            {
                OrderProduct PopData = new OrderProduct();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.OrderProduct>("Pop:OrderProduct");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.OrderProduct.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.OrderProduct.Add(PopData);                            
                        }
                        // The counter is never raised in this loop, so the batch save here is not
                        // reached and rows build up until the list is empty.
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // A failure here loses every row popped in this run, since they have
                        // already left the list, and the catch then ends the loop because PopData
                        // is null.
                        db.SaveChanges();
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg errMsg = new ErrorMsg();
                    errMsg.Obj = PopData;                    
                    errMsg.Time = DateTime.Now;
                    errMsg.ErrorContent = ex.ToString();
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:OrderProduct:Error");
                    rtnstr = "有异常，请查看Pop:OrderProduct:Error队列";
                    // After an error on a popped item the loop goes on, and the failing entity
                    // stays tracked for the final save.
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
