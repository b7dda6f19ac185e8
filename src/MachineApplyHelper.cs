/*
 * Empties the Redis list Pop:MachineApply into the MachineApply table, updating the row that
 * shares the popped Id or adding a new one, all through one context. The tracked changes are
 * written when RPop finds the list empty. Start gives back "success" if at least one item was
 * handled without error, the error text if any step threw, or an empty string if nothing was
 * popped.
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
    public class MachineApplyHelper
    {
        public static readonly MachineApplyHelper Instance = new MachineApplyHelper();
        private MachineApplyHelper()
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
                MachineApply PopData = new MachineApply();
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<MySystem.Models.MachineApply>("Pop:MachineApply");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.MachineApply.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.MachineApply.Add(PopData);                            
                        }
                        // PostCount stays 0 in this loop, so this branch is not taken and every
                        // popped row waits for the save in the empty-list branch.
                        if (PostCount >= 20)
                        {
                            PostCount = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";                        
                    }
                    else
                    {
                        // Runs even when nothing was popped. If it throws, the catch sees PopData
                        // as null and ends the loop, and none of the rows popped in this run is
                        // written.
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
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:MachineApply:Error");
                    rtnstr = "有异常，请查看Pop:MachineApply:Error队列";
                    // The tracked changes are not cleared here, so the failing entity stays in the
                    // context.
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
