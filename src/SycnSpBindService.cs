/*
 * Copies recent device-binding records from the SP database into the main database on a background
 * thread that polls once a second. Each pass reads SP bind records from the last five days that
 * are still at status 1. For each one, inside a main-database transaction, it marks the matching
 * machine as bound, ensures a merchant-number-to-machine link exists, adjusts the
 * per-user-and-brand counters and caches the machine and counters in Redis. A record whose machine
 * cannot be found is left at 1, so every pass retries it until it falls outside the five-day
 * window.
 */
using System;
using System.Linq;
using System.Threading;
using Library;
using LitJson;

using Microsoft.AspNetCore.Mvc.Filters;
using MySystem.SpModels;
using MySystem.PxcModels;


namespace MySystem
{
    public class SycnSpBindService
    {
        /// <summary>
        /// Single shared instance; each call to Start launches another polling thread over the same
        /// records.
        /// </summary>
        public static readonly SycnSpBindService Instance = new SycnSpBindService();
        private SycnSpBindService() { }

        public void Start()
        {           
            Thread thread = new Thread(StartDo);
            // A background thread does not keep the process alive when the application shuts down.
            thread.IsBackground = true;
            thread.Start();
        }
        public void StartDo()
        {
            
            while (true)
            {
                try
                {
                    // Five-day look-back window; older records still at status 1 are no longer
                    // picked up.
                    var start = DateTime.Now.AddDays(-5);
                    SpModels.WebCMSEntities WebCMSEntities = new SpModels.WebCMSEntities();
                    PxcModels.WebCMSEntities pxc = new PxcModels.WebCMSEntities();
                    // Only the needed columns are loaded, newest record first.
                    var data = WebCMSEntities.BindRecord.Select(m => new { m.Id, m.CreateTime, m.Status, m.MerNo, m.MerSnNo }).Where(m => m.CreateTime >= start && m.Status == 1).OrderByDescending(m => m.Id).ToList();
                    foreach (var Bind in data)
                    {
                        using (var posMain = pxc.Database.BeginTransaction())
                        {
                            try
                            {
                                // An unknown SN falls back to an empty link whose SnId keeps its
                                // default, so the machine lookup below normally finds nothing and
                                // the record is skipped.
                                var posFor = pxc.MachineForSnNo.Where(m => m.SnNo == Bind.MerSnNo).FirstOrDefault() ?? new MachineForSnNo();
                                var pos = pxc.PosMachinesTwo.Where(m => m.Id == posFor.SnId).FirstOrDefault();

                                if (pos != null)
                                {
                                    pos.BindingState = 1;
                                    pos.BindingTime = Bind.CreateTime;
                                    // This merchant-number link is what the merchant sync later
                                    // uses to reach this machine from a merchant number.
                                    var merNo = pxc.MachineForMerNo.Where(m => m.MerNo == Bind.MerNo).FirstOrDefault();
                                    if (merNo == null)
                                    {
                                        merNo = pxc.MachineForMerNo.Add(new MachineForMerNo()
                                        {
                                            MerNo = Bind.MerNo,
                                            SnId = pos.Id
                                        }).Entity;
                                    }
                                    pxc.SaveChanges();
                                    // Cache key uses the machine Id, for example
                                    // PosMachinesTwo:42.
                                    RedisDbconn.Instance.Set($"PosMachinesTwo:{pos.Id}", pos);

                                    // Counter rows are keyed by user and brand; user 12 with brand
                                    // 3 gives "12_3".
                                    var IdBrand = $"{pos.UserId}_{pos.BrandId}";
                                    var UserMachineData = pxc.UserMachineData.Where(m => m.IdBrand == IdBrand).FirstOrDefault();
                                    if (UserMachineData == null)
                                    {
                                        UserMachineData = pxc.UserMachineData.Add(new UserMachineData()
                                        {
                                            IdBrand = IdBrand
                                        }).Entity;
                                        // The new row is saved at once so it exists before its
                                        // counters are changed and saved again.
                                        pxc.SaveChanges();
                                    }
                                    // Binding moves one device from the unbound count to the bound
                                    // count.
                                    UserMachineData.BindCount += 1;
                                    UserMachineData.UnBindCount -= 1;
                                    pxc.SaveChanges();
                                    posMain.Commit();
                                    // The provider database is not part of the main transaction,
                                    // so the record is marked 2 only once the main changes are
                                    // committed; a record whose changes rolled back stays at 1.
                                    var sp = WebCMSEntities.BindRecord.Where(m => m.Id == Bind.Id).FirstOrDefault();
                                    if (sp != null)
                                    {
                                        sp.Status = 2;
                                        WebCMSEntities.SaveChanges();
                                    }
                                    RedisDbconn.Instance.Set($"UserMachineData:{IdBrand}", UserMachineData);

                                }

                            }
                            catch (Exception ex3)
                            {
                                posMain.Rollback();
                                // Clearing the tracker keeps the failed entities from being sent
                                // again by a later SaveChanges in this loop or by the final save
                                // after it.
                                pxc.ChangeTracker.Clear();
                                function.WriteLog($"{DateTime.Now.ToString()}\n{ex3.ToString()}\n{Bind.Id.ToString()}", "同步SP绑定数据到MAIN异常");

                            }
                        }


                    }
                    // Each pass uses fresh contexts that are disposed here, so no tracked entities
                    // carry over between passes.
                    WebCMSEntities.SaveChanges();
                    WebCMSEntities.Dispose();
                    pxc.SaveChanges();
                    pxc.Dispose();
                }
                catch (Exception ex)
                {
                    function.WriteLog($"{DateTime.Now.ToString()}\n{ex.ToString()}", "同步SP绑定数据到MAIN异常");
                }
                // One-second pause; the next pass queries the window again from scratch.
                Thread.Sleep(1000);
            }
        }
    }
}
