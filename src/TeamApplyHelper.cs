/*
 * Drains the Redis list Pop:TeamApply into the TeamApply table, upserting each popped item by Id
 * through one WebCMSEntities context. Start keeps popping until RPop returns null, then writes
 * every tracked add and update in one SaveChanges, disposes the context and returns a status
 * message. Each failure is logged as a JSON ErrorMsg to Pop:TeamApply:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// 伙伴申请
    /// </summary>
    public class TeamApplyHelper
    {
        public static readonly TeamApplyHelper Instance = new TeamApplyHelper();

        private TeamApplyHelper() { }

        /// <summary>
        /// 伙伴申请
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Empty on an empty queue and "success" after the first item. Once an exception sets
            // the error text, later items leave it in place.
            string msg = "";
            int k = 0;
            while (flag)
            {
                TeamApply PopData = new Models.TeamApply();
                // Cleared only when RPop returns, so the catch can end the loop for a failed pop
                // and skip only the item for a failed upsert.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<TeamApply>("Pop:TeamApply");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var ent = db.TeamApply.FirstOrDefault(m => m.Id == PopData.Id);
                        if (ent != null)
                        {
                            // EF copies the popped values onto the tracked row by property name,
                            // so the row is updated rather than inserted twice.
                            db.Entry(ent).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.TeamApply.Add(PopData);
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:TeamApply:Error");
                    msg = "有异常，请查看Pop:TeamApply:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
