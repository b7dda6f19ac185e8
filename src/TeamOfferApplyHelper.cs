/*
 * Drains the Redis list Pop:TeamOfferApply into the TeamOfferApply table, upserting each popped
 * item by Id through one WebCMSEntities context. Start pops until RPop returns null, then writes
 * every tracked add and update in one SaveChanges, disposes the context and returns a status
 * message. Each failure is logged as a JSON ErrorMsg to Pop:TeamOfferApply:Error.
 */
using Library;
using Newtonsoft.Json;
using MySystem.Models;
using System;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// 运营报盘申请
    /// </summary>
    public class TeamOfferApplyHelper
    {
        public static readonly TeamOfferApplyHelper Instance = new TeamOfferApplyHelper();

        private TeamOfferApplyHelper() { }

        /// <summary>
        /// 运营报盘申请
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Empty on an empty queue and "success" after the first item. After any exception the
            // error text stays, because later items do not overwrite a non-empty msg.
            string msg = "";
            int k = 0;
            while (flag)
            {
                TeamOfferApply PopData = new Models.TeamOfferApply();
                // Cleared only once RPop returns, so the catch stops the loop for a failed pop and
                // otherwise skips just the failing item.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<TeamOfferApply>("Pop:TeamOfferApply");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var ent = db.TeamOfferApply.FirstOrDefault(m => m.Id == PopData.Id);
                        if (ent != null)
                        {
                            // EF copies the popped item's values onto the tracked row by property
                            // name, and those changes are saved in the final SaveChanges.
                            db.Entry(ent).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.TeamOfferApply.Add(PopData);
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
                        // The final save. PopData is null here, so if this save fails, the catch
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:TeamOfferApply:Error");
                    msg = "有异常，请查看Pop:TeamOfferApply:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
