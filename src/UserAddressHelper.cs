/*
 * Drains the Redis list Pop:UserAddress into the UserAddress table, upserting each popped item by
 * Id through one WebCMSEntities context. Start pops until RPop returns null, then writes every
 * tracked add and update in one SaveChanges, disposes the context and returns a status message.
 * Each failure is logged as a JSON ErrorMsg to Pop:UserAddress:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// 收货地址
    /// </summary>
    public class UserAddressHelper
    {
        public static readonly UserAddressHelper Instance = new UserAddressHelper();

        private UserAddressHelper() { }

        /// <summary>
        /// 收货地址
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Stays empty on an empty queue and becomes "success" after the first item. Once an
            // exception has set the error text, it is kept.
            string msg = "";
            int k = 0;
            while (flag)
            {
                UserAddress PopData = new Models.UserAddress();
                // Cleared only after RPop returns, so the catch ends the loop for a failed pop and
                // skips only the item for a failed upsert.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<UserAddress>("Pop:UserAddress");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var ent = db.UserAddress.FirstOrDefault(m => m.Id == PopData.Id);
                        if (ent != null)
                        {
                            // EF copies the popped values onto the tracked row by property name,
                            // turning a repeated Id into an update.
                            db.Entry(ent).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.UserAddress.Add(PopData);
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:UserAddress:Error");
                    msg = "有异常，请查看Pop:UserAddress:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
