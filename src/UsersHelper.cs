/*
 * Drains the Redis list Pop:Users into the Users table, upserting each popped item by Id through
 * one WebCMSEntities context. Start pops until RPop returns null, then writes every tracked add
 * and update in one SaveChanges, disposes the context and returns a status message. Each failure
 * is logged as a JSON ErrorMsg to Pop:Users:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UsersHelper
    {
        public static readonly UsersHelper Instance = new UsersHelper();

        private UsersHelper() { }

        /// <summary>
        /// 用户信息
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Empty on an empty queue and "success" after the first item. After an exception the
            // error text stays, because later items only fill an empty msg.
            string msg = "";
            int k = 0;
            while (flag)
            {
                Users PopData = new Models.Users();
                // Cleared only when RPop returns, so the catch ends the loop for a failed pop and
                // skips only the item for a failed upsert.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<Users>("Pop:Users");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var ent = db.Users.FirstOrDefault(m => m.Id == PopData.Id);
                        if (ent != null)
                        {
                            // EF copies the popped user's values onto the tracked row by property
                            // name, so a repeated Id becomes an update.
                            db.Entry(ent).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.Users.Add(PopData);
                        }
                        if (k >= 20)
                        {
                            k = 0;
                            db.SaveChanges();
                        }
                        if (string.IsNullOrEmpty(msg)) msg = "success";
                    }
                    else
                    {
                        // The final save. PopData is null here, so if this save throws, the catch
                        // ends the loop.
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:Users:Error");
                    msg = "有异常，请查看Pop:Users:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
