/*
 * Drains the Redis list Pop:Products into the Products table through one WebCMSEntities context,
 * upserting each popped item by its Id, and returns a status message. Start keeps calling RPop
 * until it gets null, then runs SaveChanges, disposes the context and returns. Each failure is
 * written as a JSON ErrorMsg to the Pop:Products:Error log. The loop ends early only when the pop
 * itself threw or the failure came with no popped item.
 */
using Library;
using Microsoft.Extensions.Configuration;
using MySystem.Models;
using Newtonsoft.Json;
using Pomelo.EntityFrameworkCore.MySql.Scaffolding.Internal;
using System;
using System.Linq;

/// <summary>
/// 商品
/// </summary>
namespace MySystem
{
    public class ProductsHelper
    {
        public static readonly ProductsHelper Instance = new ProductsHelper();

        private ProductsHelper() { }

        /// <summary>
        /// 商品
        /// </summary>
        public string Start()
        {
            bool flag = true;
            WebCMSEntities db = new WebCMSEntities();
            // Stays empty until the first item is handled, so a run on an empty queue returns an
            // empty string. After any exception the error text stays, because later items set
            // "success" only while msg is still empty.
            string msg = "";
            int k = 0;
            while (flag)
            {
                Products PopData = new Models.Products();
                // Cleared only after RPop returns, so the catch can tell a failed pop, which stops
                // the loop, from a failed upsert, which skips that item and keeps popping.
                bool popFailed = true;
                try
                {
                    PopData = RedisDbconn.Instance.RPop<Products>("Pop:Products");
                    popFailed = false;
                    if (PopData != null)
                    {
                        var ent = db.Products.FirstOrDefault(m => m.Id == PopData.Id);
                        if (ent != null)
                        {
                            // EF copies the popped item's property values onto the tracked row by
                            // matching property names and marks the changed ones for update.
                            db.Entry(ent).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.Products.Add(PopData);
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
                        // A null pop is treated as an empty queue, and every add and update
                        // tracked so far is written here in one SaveChanges. If this save throws,
                        // PopData is null, so the catch ends the loop.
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
                    function.WriteLog(JsonConvert.SerializeObject(em), "Pop:Products:Error");
                    msg = "有异常，请查看Pop:Products:Error队列";
                    if (popFailed || PopData == null) flag = false;
                }
            }
            db.Dispose();
            return msg;
        }
    }
}
