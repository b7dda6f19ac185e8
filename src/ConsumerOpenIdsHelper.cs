using Library;
using MySystem.Models;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;

namespace MySystem
{
    /// <summary>
    /// Moves queued ConsumerOpenIds from the cache into the database, saving in batches of 20.
    /// </summary>
    public class ConsumerOpenIdsHelper
    {
        public static readonly ConsumerOpenIdsHelper Instance = new ConsumerOpenIdsHelper();
        private ConsumerOpenIdsHelper()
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
                ConsumerOpenIds PopData = new ConsumerOpenIds();
                bool popFailed = true;
                try
                {
                    // RPop takes items one at a time until the list is empty, and the empty list
                    // ends the loop.
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.ConsumerOpenIds>("Pop:ConsumerOpenIds");
                    popFailed = false;
                    if (PopData != null)
                    {
                        // Rows are matched on OpenId, not Id, so a popped record with a known
                        // OpenId is not inserted again.
                        var mdata = db.ConsumerOpenIds.FirstOrDefault(m => m.OpenId == PopData.OpenId);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.ConsumerOpenIds.Add(PopData);                            
                        }
                        PostCount++;
                        // Saving every 20 items means that if a save throws, the items added since
                        // the last save are dropped from the context (see the catch), so the next
                        // batch still saves.
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // Flushes the last partial batch, fewer than 20 items, when the queue runs
                        // dry.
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
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:ConsumerOpenIds:Error");
                    // After an error on a popped item the loop goes on popping; a failed pop or
                    // final flush ends it. The message stays on this error text even if later
                    // items succeed.
                    rtnstr = "有异常，请查看Pop:ConsumerOpenIds:Error队列";
                    if (ex is Microsoft.EntityFrameworkCore.DbUpdateException) db.ChangeTracker.Clear();
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
