/*
 * Moves every item queued in the Redis list Pop:UserBack into the UserBack table as a new row,
 * with no check for an existing Id. Start pops until the list returns null, writes the tracked
 * inserts in one SaveChanges, disposes the context and returns a status message. Each failure is
 * logged as a JSON ErrorMsg to Pop:UserBack:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;

namespace MySystem
{
    /// <summary>
    /// 我的反馈
    /// </summary>
    public class UserBackHelper
    {
        public static readonly UserBackHelper Instance = new UserBackHelper();

        private UserBackHelper() { }

        /// <summary>
        /// 我的反馈
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Empty on an empty queue and "success" after the first item; any exception replaces
            // it with the error text for good.
            string msg = "";
            int k = 0;
            while (flag)
            {
                UserBack PopData = new Models.UserBack();
                // Cleared after the pop, so the catch stops the loop only for a failed pop or when
                // no item was popped.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<UserBack>("Pop:UserBack");
                    popFailed = false;
                    if (PopData != null)
                    {
                        db.UserBack.Add(PopData);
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:UserBack:Error");
                    msg = "有异常，请查看Pop:UserBack:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
