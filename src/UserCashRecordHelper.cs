/*
 * Inserts every record queued in the Redis list Pop:UserCashRecord into the UserCashRecord table
 * and saves them together once the list returns null. Alongside the context it keeps a pending
 * list of records that were added but not yet saved. When the run stops on an error, those records
 * are logged as one JSON entry to Pop:UserCashRecord:Error, in addition to the ErrorMsg for each
 * failing item.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;
using System.Collections.Generic;

namespace MySystem
{
    /// <summary>
    /// 用户提现记录
    /// </summary>
    public class UserCashRecordHelper
    {
        public static readonly UserCashRecordHelper Instance = new UserCashRecordHelper();

        private UserCashRecordHelper() { }

        /// <summary>
        /// 用户提现记录
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            string msg = "";
            int k = 0;
            // Mirrors the context's unsaved inserts and is cleared only after a successful save.
            List<UserCashRecord> pending = new List<UserCashRecord>();
            while (flag)
            {
                UserCashRecord PopData = new Models.UserCashRecord();
                // Cleared only when RPop returns, so the catch can tell a failed pop from a failed
                // add.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<UserCashRecord>("Pop:UserCashRecord");
                    popFailed = false;
                    if (PopData != null)
                    {
                        db.UserCashRecord.Add(PopData);
                        pending.Add(PopData);
                        if (k >= 20)
                        {
                            k = 0;
                            db.SaveChanges();
                            pending.Clear();
                        }
                        if (string.IsNullOrEmpty(msg)) msg = "success";
                    }
                    else
                    {
                        // flag is cleared before the save, so if SaveChanges throws, the catch
                        // sees !flag and logs the whole pending list.
                        flag = false;
                        db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg em = new ErrorMsg();
                    em.Obj = PopData;
                    em.Time = DateTime.Now;
                    em.ErrorContent = ex.ToString();
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:UserCashRecord:Error");
                    // A null PopData alone does not stop this loop; it stops on a failed pop, or
                    // on a failed final save because flag is already false by then.
                    if (popFailed) flag = false;
                    if (!flag) function.WriteLog(JsonConvert.SerializeObject(pending), "Pop:UserCashRecord:Error");
                    msg = "有异常，请查看Pop:UserCashRecord:Error队列";
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
