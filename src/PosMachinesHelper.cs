/*
 * Moves items from the Redis list Pop:PosMachines into the PosMachines table, updating the row
 * with the same Id or adding a new one, and writes everything in one SaveChanges when RPop reports
 * the list empty. One context serves the run and is disposed before returning. Start reports
 * "success" unless some step threw, in which case it gives back the error text.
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
    public class PosMachinesHelper
    {
        public static readonly PosMachinesHelper Instance = new PosMachinesHelper();
        private PosMachinesHelper()
        {
        }
        public string Start()
        {
            bool flag = true;
            var db = new MySystem.Models.WebCMSEntities();
            // Starting at "success" means an empty list also reports success, and the
            // IsNullOrEmpty check further down never changes the value.
            string rtnstr = "success";
            int PostCount = 0;
            while (flag)
            {
                PosMachines PopData = new PosMachines();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.PosMachines>("Pop:PosMachines");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.PosMachines.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.PosMachines.Add(PopData);                            
                        }
                        // PostCount never rises above 0 in this loop, so this save is not reached
                        // and every change waits for the empty-list branch.
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // If this save throws, the rows popped in this run are not written, and
                        // the catch ends the loop because PopData is null.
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
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:PosMachines:Error");
                    rtnstr = "有异常，请查看Pop:PosMachines:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
