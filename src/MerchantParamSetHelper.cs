/*
 * Drains the Redis list Pop:MerchantParamSet into the MerchantParamSet table, updating the row
 * with the popped Id or adding a new one, in batches of 20 saves plus a final save of any
 * remainder once the list is empty. One context lives for the whole run and is disposed before
 * returning. The result is empty for an empty list, "success" after a handled item, or the error
 * text if anything threw.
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
    public class MerchantParamSetHelper
    {
        public static readonly MerchantParamSetHelper Instance = new MerchantParamSetHelper();
        private MerchantParamSetHelper()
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
                MerchantParamSet PopData = new MerchantParamSet();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.MerchantParamSet>("Pop:MerchantParamSet");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.MerchantParamSet.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.MerchantParamSet.Add(PopData);                            
                        }
                        // With 20 items tracked the batch is written and the count resets; 7 items
                        // left over at the end are written by the save in the empty-list branch.
                        PostCount++;
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // Avoids a needless final save when the count is 0, either because nothing
                        // was popped or the last batch was just written.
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
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:MerchantParamSet:Error");
                    rtnstr = "有异常，请查看Pop:MerchantParamSet:Error队列";
                    // Clearing after a failed save drops that whole batch from the context so the
                    // next batch is not blocked by it; other exceptions leave tracked items in
                    // place.
                    if (ex is Microsoft.EntityFrameworkCore.DbUpdateException) db.ChangeTracker.Clear();
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
