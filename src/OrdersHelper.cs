/*
 * Drains the Redis list Pop:Orders into the Orders table, matching on Id to update or insert, with
 * one context for the whole run. All changes go out in one SaveChanges when the list is empty. The
 * returned text is empty if nothing was popped, "success" after a handled item, or the error
 * message if anything threw.
 */
using Library;
using MySystem.Models;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;

namespace MySystem
{
    public class OrdersHelper
    {
        public static readonly OrdersHelper Instance = new OrdersHelper();
        private OrdersHelper()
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
                Orders PopData = new Orders();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.Orders>("Pop:Orders");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.Orders.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.Orders.Add(PopData);                            
                        }
                        // PostCount is left at 0 here, so this block is skipped and all popped
                        // orders stay tracked until the final save.
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // Called even with nothing tracked; if it throws, none of this run's
                        // orders is stored and the loop ends because PopData is null.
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
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:Orders:Error");
                    rtnstr = "有异常，请查看Pop:Orders:Error队列";
                    // The catch does not clear tracked changes, so an entity that failed to attach
                    // or update stays in the context.
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
