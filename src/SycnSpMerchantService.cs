/*
 * Turns recent SP merchant records into main-database merchant entries on a background thread that
 * polls once a second. Each pass reads SP merchants from the last five days at status 1 and finds
 * their machine through the merchant-number link written by the bind sync. It proceeds only when
 * that machine is already marked bound; otherwise the merchant waits for a later pass. For a bound
 * machine it derives the top-level user and the brand, inserts a PosMerchantInfo row, links it
 * back to the machine, marks the SP record 2 and commits. Failures roll back the main transaction
 * and are logged with the merchant Id.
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
    public class SycnSpMerchantService
    {
        public static readonly SycnSpMerchantService Instance = new SycnSpMerchantService();
        private SycnSpMerchantService() { }

        public void Start()
        {
            Thread thread = new Thread(StartDo);
            thread.IsBackground = true;
            thread.Start();
        }
        public void StartDo()
        {

            while (true)
            {
                try
                {
                    SpModels.WebCMSEntities WebCMSEntities = new SpModels.WebCMSEntities();
                    PxcModels.WebCMSEntities pxc = new PxcModels.WebCMSEntities();
                    var start = DateTime.Now.AddDays(-5);
                    var data = WebCMSEntities.Merchants.Where(m => m.CreateTime >= start && m.Status == 1).OrderByDescending(m => m.Id).ToList();
                    foreach (var Mer in data)
                    {
                        using (var posMain = pxc.Database.BeginTransaction())
                        {
                            try
                            {
                                // A missing link or machine falls back to an empty object, so a
                                // merchant whose device has not been bound yet skips the block
                                // below instead of throwing.
                                var posFor = pxc.MachineForMerNo.Where(m => m.MerNo == Mer.MerNo).FirstOrDefault() ?? new MachineForMerNo();
                                var pos = pxc.PosMachinesTwo.Where(m => m.Id == posFor.SnId).FirstOrDefault() ?? new PosMachinesTwo();
                                if (pos.BindingState == 1)
                                {
                                    // An unknown user falls back to an empty Users with no
                                    // ParentNav, which leaves topuid at 0.
                                    var by = pxc.Users.Where(m => m.Id == pos.UserId).FirstOrDefault() ?? new Users();
                                    int topuid = 0;
                                    if (!string.IsNullOrEmpty(by.ParentNav))
                                    {
                                        // The first Id in the parent chain is taken: ",5,,12,,30,"
                                        // trims to "5,,12,,30", becomes "5,12,30" and yields 5. A
                                        // non-numeric entry throws and rolls back this merchant.
                                        topuid = int.Parse(by.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                                    }
                                    // ProductType must parse as an integer; otherwise the
                                    // exception rolls back this merchant and it is retried on the
                                    // next pass.
                                    int brand = int.Parse(Mer.ProductType);
                                    // ProductType "1" with a merchant number starting "M900"
                                    // becomes brand 3, and "4" with SeoTitle "200" becomes 5;
                                    // other values pass through unchanged.
                                    if (brand == 1 && Mer.MerNo.StartsWith("M900"))
                                    {
                                        brand = 3;
                                    }
                                    if (brand==4&&Mer.SeoTitle=="200")
                                    {
                                        brand = 5;
                                    }
                                    // Store, SN type and user come from the bound machine; the
                                    // merchant details come from the SP record.
                                    var Mach = pxc.PosMerchantInfo.Add(new PosMerchantInfo()
                                    {
                                        CreateDate = Mer.CreateTime,
                                        UpdateDate = Mer.UpdateTime,
                                        TopUserId = topuid,                                      
                                        BrandId = brand,
                                        SnStoreId = pos.StoreId,
                                        SnType = pos.PosSnType,
                                        UserId = pos.UserId,
                                        MgrName = Mer.AgentName,
                                        MerStatus = 1,
                                        KqSnNo = Mer.SnNo,
                                        KqMerNo = Mer.MerNo,
                                        MerIdcardNo = Mer.MerIdcardNo,
                                        MerRealName = Mer.MerRealName,
                                        MerchantMobile = Mer.MerMobile,
                                        MerchantName = Mer.MerName,
                                        MerchantNo = Mer.MerNo,
                                    }).Entity;
                                    // Saving first sets Mach.Id, which is then copied onto the
                                    // machine.
                                    pxc.SaveChanges();
                                    // This link is saved inside the transaction, so it is rolled
                                    // back together with the merchant row.
                                    pos.BindMerchantId = Mach.Id;
                                    pxc.SaveChanges();

                                    // The SP record is marked 2 and saved through its own context
                                    // before the main transaction commits, so posMain does not
                                    // cover this change.
                                    var sp = WebCMSEntities.Merchants.Where(m => m.Id == Mer.Id).FirstOrDefault();
                                    if (sp != null)
                                    {
                                        sp.Status = 2;
                                        WebCMSEntities.SaveChanges();
                                    }
                                    posMain.Commit();

                                }

                            }
                            catch (Exception ex3)
                            {
                                // A merchant that failed before its SP status was saved stays at 1
                                // and is tried again on the next pass.
                                posMain.Rollback();
                                function.WriteLog(DateTime.Now.ToString() + "\n" + ex3.ToString() + "\n" + Mer.Id.ToString(), "同步SP商户数据到MAIN异常");

                            }
                        }


                    }
                    // Fresh contexts are created for each pass and disposed here after a final
                    // save.
                    WebCMSEntities.SaveChanges();
                    WebCMSEntities.Dispose();
                    pxc.SaveChanges();
                    pxc.Dispose();
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString(), "同步SP商户数据到MAIN异常");
                }
                // One-second pause before the window is queried again.
                Thread.Sleep(1000);
            }
        }
    }
}
