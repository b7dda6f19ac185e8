/*
 * Moves queued consumer orders from the Redis list Pop:ConsumerOrders into the ConsumerOrders
 * table, one order at a time, matching on Id to update an existing row or insert a new one. Each
 * order is saved on its own, and only newly inserted orders are then pushed onto two Redis lists.
 * Start returns an empty string if the list was already empty, "success" once an order is handled,
 * or the error text once any order fails.
 */
using Library;
using MySystem.Models;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem
{
    public class ConsumerOrdersHelper
    {
        public static readonly ConsumerOrdersHelper Instance = new ConsumerOrdersHelper();
        private ConsumerOrdersHelper()
        {
        }
        public string Start()
        {
            bool flag = true;
            MySystem.Models.WebCMSEntities db = new MySystem.Models.WebCMSEntities();
            string rtnstr = "";
            while (flag)
            {
                ConsumerOrders PopData = new ConsumerOrders();
                bool popFailed = true;
                try
                {
                    // RPop takes from the right end of the list and gives null once the list is
                    // empty, which ends the loop.
                    PopData = RedisDbconn.Instance.RPop<ConsumerOrders>("Pop:ConsumerOrders");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var mdata = db.ConsumerOrders.FirstOrDefault(m => m.Id == PopData.Id);
                        if (mdata != null)
                        {
                            // SetValues copies every mapped property of the popped order onto the
                            // tracked row, so fields left unset in the queued object overwrite the
                            // stored ones too.
                            db.Entry(mdata).CurrentValues.SetValues(PopData);
                            db.SaveChanges();
                        }
                        else
                        {
                            // The pushes below come after SaveChanges, so an insert that fails
                            // never reaches the lists, and an order whose Id already exists takes
                            // the update path and is never pushed.
                            mdata = db.ConsumerOrders.Add(PopData).Entity;
                            db.SaveChanges();
                            RedisDbconn.Instance.AddList("ConsumerOrders:Divi:" + PopData.MerchantId, mdata);
                            // One list holds the whole order under its merchant's key; the other
                            // holds only the Id as text, across all merchants.
                            RedisDbconn.Instance.AddList("ConsumerOrders:Divi:List", mdata.Id.ToString());
                        }
                        if (string.IsNullOrEmpty(rtnstr)) rtnstr = "success";
                    }
                    else
                    {
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg errMsg = new ErrorMsg();
                    errMsg.Obj = PopData;
                    errMsg.Time = DateTime.Now;
                    errMsg.ErrorContent = ex.ToString();
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:ConsumerOrders:Error");
                    // The popped item is logged with the error; since it has already left the
                    // queue, the log is the only record of it. It is no longer tracked, so the
                    // next order's save does not carry it.
                    rtnstr = "有异常，请查看Pop:ConsumerOrders:Error队列";
                    db.ChangeTracker.Clear();
                    // A failed RPop ends the loop, but a failure on a popped order does not, so
                    // the loop goes on with the next item.
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return rtnstr;
        }
    }
}
