/*
 * Drains the Redis list Pop:Consumers into the Consumers table, updating the row with the same Id
 * or adding a new one, and writes the tracked changes every 20 items plus once more for any
 * remainder when the list runs empty. The same context serves the whole run and is disposed at the
 * end. The return value is an empty string for an empty list, "success" after any item is handled,
 * and the error text once any step throws.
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
    public class ConsumersHelper
    {
        public static readonly ConsumersHelper Instance = new ConsumersHelper();
        private ConsumersHelper()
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
                Consumers PopData = new Consumers();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.Consumers>("Pop:Consumers");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.Consumers.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.Consumers.Add(PopData);                            
                        }
                        // Counts items tracked since the last save; with 45 queued items, saves
                        // run after the 20th and 40th, and the last 5 go out when RPop returns
                        // null.
                        PostCount++;
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            // A save that fails inside a batch is logged once, and its entities
                            // are dropped from the context, so later saves do not fail again.
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // Skips the final save when the last batch already wrote everything, such
                        // as exactly 40 items.
                        if(PostCount>0)
                        {
                            db.SaveChanges();
                        }
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg errMsg = new ErrorMsg();
                    errMsg.Obj = PopData;                    
                    errMsg.Time = DateTime.Now;
                    errMsg.ErrorContent = ex.ToString();
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:Consumers:Error");
                    rtnstr = "有异常，请查看Pop:Consumers:Error队列";
                    // Only a DbUpdateException clears the tracked changes; any other exception,
                    // such as a failed lookup, leaves earlier tracked items in the context for the
                    // next save.
                    if (ex is Microsoft.EntityFrameworkCore.DbUpdateException) db.ChangeTracker.Clear();
                    // A throwing RPop or a failed final save ends the loop; an error on one popped
                    // item lets it go on.
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
