/*
 * Runs a background thread that, once a second, pushes recent activation records from the SP
 * database onto the matching machines in the Pxc database. Each pass opens fresh contexts and
 * takes the ActivateRecord rows from the last five days that are still at Status 1. It finds each
 * record's machine through MachineForMerNo by MerNo. For brands 2, 4 and 5 it copies SeoTitle into
 * the machine's SeoKeyword and refreshes the machine's two Redis cache entries. Records whose
 * machine was found are set to Status 2, which drops them from the next pass. Exceptions are
 * logged and the loop keeps running.
 */
using System;
using System.Linq;
using System.Threading;
using Library;
using MySystem.Models;
using MySystem.SpModels;
using MySystem.PxcModels;

namespace MySystem
{
    public class SycnSpActiveService
    {
        public static readonly SycnSpActiveService Instance = new SycnSpActiveService();

        private SycnSpActiveService()
        {
        }

        /// <summary>
        /// SP
        /// </summary>
        public void Start()
        {
            Thread t = new Thread(new ThreadStart(StartDo));
            // IsBackground lets the process exit without waiting for this endless loop.
            t.IsBackground = true;
            t.Start();
        }

        public void StartDo()
        {
            while (true)
            {
                try
                {
                    SpModels.WebCMSEntities sp = new SpModels.WebCMSEntities();
                    PxcModels.WebCMSEntities pxc = new PxcModels.WebCMSEntities();
                    string yymm = DateTime.Now.ToString("yyyyMM");
                    string yymmdd = DateTime.Now.ToString("yyyyMMdd");
                    DateTime time = DateTime.Now.AddDays(-5);
                    var acts = sp.ActivateRecord.Where(m => m.ActivateDate >= time && m.Status == 1).OrderByDescending(m => m.Id).ToList();
                    foreach (var act in acts)
                    {
                        //激活状态
                        bool flag = false;
                        // ProductType 1 qualifies only with ActivateStatus "00". Types 2 and 4
                        // qualify whatever their status, and any other type is left at Status 1.
                        if (act.ActivateStatus == "00" && act.ProductType == "1")
                        {
                            flag = true;
                        }
                        else if (act.ProductType == "2" || act.ProductType == "4")
                        {
                            flag = true;
                        }
                        if (flag)
                        {
                            // With no mapping, a blank record is used, so the machine lookup runs
                            // on its default SnId instead of throwing on null.
                            var posFor = pxc.MachineForMerNo.FirstOrDefault(m => m.MerNo == act.MerNo) ?? new PxcModels.MachineForMerNo();
                            var pos = pxc.PosMachinesTwo.FirstOrDefault(m => m.Id == posFor.SnId);
                            if (pos != null)
                            {
                                if (pos.BrandId == 2 || pos.BrandId == 4 || pos.BrandId == 5)
                                {
                                    pos.SeoKeyword = act.SeoTitle;
                                    // Saved at once, for each record, while the SP status changes
                                    // wait for the save at the end of the pass.
                                    pxc.SaveChanges();
                                    // Cached under both the Id key and the PosSn key, so a lookup
                                    // by either one sees the new SeoKeyword.
                                    RedisDbconn.Instance.Set("PosMachinesTwo:" + pos.Id, pos);
                                    RedisDbconn.Instance.Set("PosMachinesTwo:" + pos.PosSn, pos);
                                }

                                // Queried again by Id. In the same tracking context this returns
                                // the instance already loaded, so sp.SaveChanges below saves
                                // Status 2.
                                var spact = sp.ActivateRecord.FirstOrDefault(m => m.Id == act.Id);
                                if (spact != null)
                                {
                                    spact.Status = 2;
                                }
                            }

                            pos = pxc.PosMachinesTwo.FirstOrDefault(m => m.Id == posFor.SnId && m.ActivationState == 1);
                            if (pos != null)
                            {
                                var spact = sp.ActivateRecord.FirstOrDefault(m => m.Id == act.Id);
                                if (spact != null)
                                {
                                    spact.Status = 2;
                                }
                            }
                        }
                    }
                    // If anything threw earlier in the pass, this line is skipped and the records
                    // stay at Status 1, so the next pass handles them again.
                    sp.SaveChanges();
                    sp.Dispose();
                    pxc.SaveChanges();
                    pxc.Dispose();
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + "\n" + ex.ToString(), "同步SP激活数据到MAIN异常");
                }
                Thread.Sleep(1000);
            }
        }


    }
}
