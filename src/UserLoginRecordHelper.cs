/*
 * Moves every item queued in the Redis list Pop:UserLoginRecord into the UserLoginRecord table as
 * a new row, with no check for an existing Id. Start pops until the list returns null, writes the
 * tracked inserts in one SaveChanges, disposes the context and returns a status message. Each
 * failure is logged as a JSON ErrorMsg to Pop:UserLoginRecord:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;

namespace MySystem
{
    /// <summary>
    /// 用户登录记录
    /// </summary>
    public class UserLoginRecordHelper
    {
        public static readonly UserLoginRecordHelper Instance = new UserLoginRecordHelper();

        private UserLoginRecordHelper() { }

        /// <summary>
        /// 用户登录记录
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Empty on an empty queue and "success" after the first item. Once an exception sets
            // the error text, it is what the method returns.
            string msg = "";
            int k = 0;
            while (flag)
            {
                UserLoginRecord PopData = new Models.UserLoginRecord();
                // Cleared after the pop, so the catch stops the loop only for a failed pop or when
                // no item was popped.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<UserLoginRecord>("Pop:UserLoginRecord");
                    popFailed = false;
                    if (PopData != null)
                    {
                        db.UserLoginRecord.Add(PopData);
                        if (k >= 20)
                        {
                            k = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(msg)) msg = "success";
                    }
                    else
                    {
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:UserLoginRecord:Error");
                    msg = "有异常，请查看Pop:UserLoginRecord:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
