/*
 * Admin tools for POS machines: export a report of bound machines with credit trade under 1000,
 * swap old machines for new ones, and unbind a machine from its merchant. ExportPosDo builds
 * report rows and writes its progress to the Redis key "ExportPosCheck", which ExportPosCheck
 * reads and clears once it holds "finish". ChangePosDo saves a MachineChange header first so its
 * Id exists, then for each old/new SN pair copies binding and trade data onto the new machine,
 * logs a MachineChangeDetail and finally adjusts stock in both stores. UnbindDo checks the
 * machine, maker and merchant, removes the merchant link, logs an audited MachineUnBind and resets
 * the binding. Both write actions can queue a personal message on "MsgPersonalQueue" when IsSend
 * is 1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Library;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Net.Http;
using System.Xml.Serialization;
using Microsoft.EntityFrameworkCore;
using MySystem.Models.Status;

namespace MySystem.Areas.Admin.Controllers
{
    public partial class SysToolsController : BaseController
    {

#region EXCEL

        /// <summary>
        /// Returns the report as JSON (Status, file name in Info, rows in Obj, column headers in
        /// Fields) rather than a file; each row is one machine.
        /// </summary>
        [HttpPost]
        public JsonResult ExportPosDo()
        {
            WebCMSEntities db = new WebCMSEntities();
            
            // Only bound machines (BindingState 1) whose CreditTrade is below 1000 are exported;
            // the whole set is loaded before looping so the total is known for progress.
            var poslist = db.PosMachinesTwo.Where(m=>m.CreditTrade<1000 && m.BindingState==1).ToList();
            var total = poslist.Count;
            var c = 0;

            List<Dictionary<string, object>> rowList = new List<Dictionary<string, object>>();
            

            foreach (var pos in poslist)
            {
                c++;
                // Each lookup falls back to an empty entity, so a missing merchant, owner or
                // parent gives empty columns instead of stopping the export.
                var merchant = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId) ?? new PosMerchantInfo();
                var user = db.Users.FirstOrDefault(m => m.Id == pos.BuyUserId) ?? new Users();
                
                // Walks two levels up the ParentUserId chain from the machine's buyer: puser is
                // the direct parent and upuser the grandparent.
                var puser = db.Users.FirstOrDefault(m => m.Id == user.ParentUserId) ?? new Users();
                var upuser = db.Users.FirstOrDefault(m => m.Id == puser.ParentUserId) ?? new Users();
                Dictionary<string, object> dic = new Dictionary<string, object>();
                var TopRealName = "";
                var TopMakerCode = "";

                var ParentNav = user.ParentNav;
                if (!string.IsNullOrEmpty(ParentNav))
                {
                    // ParentNav is a comma-separated ancestor list; for example ",1,,5,9," trims
                    // to "1,,5,9", collapses to "1,5,9" and splits to three ids, so arr[1] = "5"
                    // is taken as the top user.
                    var arr = ParentNav.Trim(',').Replace(",,",",").Split(',');
                    // With fewer than two ids there is no top user and both Top columns stay
                    // empty.
                    if (arr.Length > 1)
                    {
                        var TopId = int.Parse(Library.function.CheckInt(arr[1]));
                        var topuser = db.Users.FirstOrDefault(m => m.Id == TopId) ?? new Users();
                        TopRealName = topuser.RealName;
                        TopMakerCode = topuser.MakerCode;
                    }
                }
                dic.Add("TopRealName", TopRealName);
                dic.Add("TopMakerCode", TopMakerCode);

                dic.Add("UpUpRealName", upuser.RealName);
                dic.Add("UpRealName", puser.RealName);
                dic.Add("RealName", user.RealName);
                dic.Add("MakerCode", user.MakerCode);
                dic.Add("Mobile", user.Mobile);
                dic.Add("MerchantName", merchant.MerchantName);
                dic.Add("MerchantMobile", merchant.MerchantMobile);
                // A machine with no binding time gets an empty open date.
                dic.Add("OpenTime", !pos.BindingTime.HasValue ? "" : pos.BindingTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                dic.Add("Sn", pos.PosSn);

                rowList.Add(dic);
                // Progress is rewritten after every row, e.g. "3 / 10", so ExportPosCheck can be
                // polled while the export runs.
                RedisDbconn.Instance.Set("ExportPosCheck", c + " / " + total);
            }
            db.Dispose();
            
            var result = new Dictionary<string,object>();
            result.Add("Status","1");
            // The suggested file name carries the current timestamp to the second.
            result.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            
            result.Add("Obj",rowList);

            // Keys must match the row dictionary keys exactly; the values are the column headers
            // shown in the sheet.
            var FiledList = new Dictionary<string,object>();
            FiledList.Add("TopRealName", "顶级姓名");
            FiledList.Add("TopMakerCode", "顶级编号");
            FiledList.Add("UpUpRealName", "上上级姓名");
            FiledList.Add("UpRealName", "上级姓名");
            FiledList.Add("RealName", "代理姓名");
            FiledList.Add("MakerCode", "代理编号");
            FiledList.Add("Mobile", "代理手机号");
            FiledList.Add("MerchantName", "客户姓名");
            FiledList.Add("MerchantMobile", "客户电话");
            FiledList.Add("OpenTime", "开机日期");
            FiledList.Add("Sn", "SN");
            
            result.Add("Fields",FiledList);

            // Set only after all rows are built, so a poller seeing "finish" knows the JSON is
            // about to be returned.
            RedisDbconn.Instance.Set("ExportPosCheck", "finish");

            var json = Json(result);
            return json;
        }

        /// <summary>
        /// Polled by the client during an export; returns the current progress string.
        /// </summary>
        public string ExportPosCheck()
        {
            var count = RedisDbconn.Instance.Get<string>("ExportPosCheck");
            if (count == "finish")
            {
                // The "finish" marker is cleared on first read so the next export does not report
                // completion straight away.
                RedisDbconn.Instance.Clear("ExportPosCheck");
            }
            return count;
        }
         #endregion

        /// <summary>
        /// Renders the change page with the caller's right info and the right parameter.
        /// </summary>
        public IActionResult ChangePos(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// OldSn and NewSn are newline-separated SN lists paired by position: line j of OldSn is
        /// replaced by line j of NewSn.
        /// </summary>
        [HttpPost]
        public String ChangePosDo(string OldSn,string NewSn,string BackStoreNo,string OutStoreNo,string MerNo="",int IsSend = 0)
        {
            if (string.IsNullOrEmpty(OldSn))
            {
                return "请输入原机具SN";
            }

            if (string.IsNullOrEmpty(NewSn))
            {
                return "请输入新机具SN";
            }

            var oldarr = OldSn.Split('\n');
            var newarr = NewSn.Split('\n');
            // Counts must match, e.g. three old SNs need exactly three new SNs.
            if (oldarr.Length != newarr.Length)
            {
                return "原机具SN数量和新机具SN数量不一致";
            }

            WebCMSEntities db = new WebCMSEntities();
           
            var firstOldSn = oldarr[0];
            // The first old SN's machine is only used at the end, as the recipient (BuyUserId) of
            // the notification.
            var pos = db.PosMachinesTwo.FirstOrDefault(m => m.PosSn == firstOldSn);
            
            
            // Store codes resolve to StoreForCode and then to StoreHouse; unknown codes fall back
            // to empty entities.
            var backstore = db.StoreForCode.FirstOrDefault(m => m.Code == BackStoreNo ) ?? new StoreForCode();
            var outstore = db.StoreForCode.FirstOrDefault(m => m.Code== OutStoreNo) ?? new StoreForCode();

            var backcode = db.StoreHouse.FirstOrDefault(m => m.Id == backstore.StoreId) ?? new StoreHouse();
            var outcode = db.StoreHouse.FirstOrDefault(m => m.Id == outstore.StoreId) ?? new StoreHouse();

            // Change number is "BMC", the time to the millisecond, then the result of
            // function.get_Random(3).
            var changeNo = "BMC" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(3);

            var BackProduct = new KqProducts();
            var OutProduct = new KqProducts();

            // OutProductType is parsed from the outgoing store's BrandId string.
            var bc = db.MachineChange.Add(new MachineChange()
            {
                CreateDate = DateTime.Now,
                UpdateDate = DateTime.Now,
                CreateMan = this.SysUserName + "-" + this.SysRealName,
                ChangeNo = changeNo,
                UserId = 0,
                ChangeTime = DateTime.Now,
                BackStoreId = backcode.Id,
                BackStoreName = backcode.StoreName,
                Remark = "机具更换",
                BackStoreUserId = backcode.UserId,
                OutProductType = int.Parse(outcode.BrandId),
                OutProductName = outcode.ProductName,
                OutStoreId = outcode.Id,
                OutStoreName = outcode.StoreName,
                OutStoreAreas = outcode.Areas,
                OutStoreAddress = outcode.Address,
                OutStoreManager = "",
                OutStoreManagerMobile = outcode.ManageMobile
            }).Entity;
            // Saved before the loop so bc.Id is assigned and can be referenced as ChangeId by
            // every detail row.
            db.SaveChanges();
    
           

            var BackProductType = 0;
            var BackProductName = "";
            var ChangeDeviceName = "";
            var ChangeSnExpand = "";
            // Each pair is processed and saved on its own; returning on a bad SN leaves the header
            // and all earlier pairs already stored.
            for (var j = 0; j < oldarr.Length; j++)
            {
                string OldSnNum = oldarr[j];
                string NewSnNum = newarr[j];
                // SNs are resolved through MachineForSnNo to a machine id; an unknown SN falls
                // through to the PosMachinesTwo lookup and is rejected there when no machine
                // matches.
                var oldForSnNo = db.MachineForSnNo.FirstOrDefault(m => m.SnNo == OldSnNum) ??
                                 new MachineForSnNo();
                var newForSnNo = db.MachineForSnNo.FirstOrDefault(m => m.SnNo == NewSnNum) ??
                                 new MachineForSnNo();

                var oldpos = db.PosMachinesTwo.FirstOrDefault(m => m.Id==oldForSnNo.SnId);
                if (oldpos==null)
                {
                    return "原机具SN不正确";
                }

                var newpos = db.PosMachinesTwo.FirstOrDefault(m => m.Id == newForSnNo.SnId);
                if (newpos==null)
                {
                    return "新机具SN不正确";
                }

                BackProduct = db.KqProducts.FirstOrDefault(m => m.Id == oldpos.BrandId) ?? new KqProducts();
                OutProduct = db.KqProducts.FirstOrDefault(m => m.Id == newpos.BrandId) ?? new KqProducts();
            
                PosMerchantInfo merchant = new PosMerchantInfo();
                // A supplied merchant number overrides the old machine's bound merchant; the same
                // merchant is then used for every pair.
                if (!string.IsNullOrEmpty(MerNo))
                {
                     merchant = db.PosMerchantInfo.FirstOrDefault(m => m.KqMerNo == MerNo) ?? new PosMerchantInfo();
                }
                else
                {
                    merchant = db.PosMerchantInfo.FirstOrDefault(m => m.Id == oldpos.BindMerchantId) ??
                               new PosMerchantInfo();
                }

                // The new machine takes over the merchant, owner, trade totals, binding and
                // activation state of the old one.
                newpos.BindMerchantId = merchant.Id;
                newpos.BuyUserId = oldpos.BuyUserId;
                newpos.UserId = oldpos.UserId;
                newpos.RecycEndDate = oldpos.RecycEndDate;
                newpos.ScanQrTrade = oldpos.ScanQrTrade;
                newpos.DebitCardTrade = oldpos.DebitCardTrade;
                newpos.CreditTrade = oldpos.CreditTrade;
                
                newpos.PosSnType = oldpos.PosSnType;
                newpos.TransferTime = oldpos.TransferTime;
                
                newpos.IsPurchase = oldpos.IsPurchase;
                newpos.BindingState = oldpos.BindingState;
                newpos.ActivationState = oldpos.ActivationState;
                

                newpos.BindingTime = oldpos.BindingTime;
                newpos.ActivationTime = oldpos.ActivationTime;
                newpos.IsFirst = oldpos.IsFirst;
                newpos.SeoKeyword = oldpos.SeoKeyword;
                newpos.PrizeParams = oldpos.PrizeParams;
                newpos.LeaderUserId = oldpos.LeaderUserId;
                newpos.IsFirst = oldpos.IsFirst;
                
                
                // The old machine is kept but marked Trouble.
                oldpos.Status = (int)PosStatus.Trouble;//原机具不可用

                // The merchant-number mapping is pointed at the new machine so later lookups by
                // merchant number find it.
                var MerCodeInfo = db.MachineForMerNo.FirstOrDefault(m => m.MerNo == merchant.KqMerNo);
                if (MerCodeInfo != null)
                {
                    MerCodeInfo.SnId = newpos.Id;
                }
            

                // The merchant record now carries the new SN.
                merchant.KqSnNo = NewSnNum;

                
                db.MachineChangeDetail.Add(new MachineChangeDetail()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    CreateMan = this.SysUserName + "-" + this.SysRealName,
                    ChangeNo = changeNo,
                    ChangeId = bc.Id,
                    BackProductType = oldpos.BrandId,
                    BackProductName = BackProduct.Name,
                    UserId = 0,
                    BackSnNo = oldpos.PosSn,
                    OutProductType = newpos.BrandId,
                    OutProductName = OutProduct.Name,
                    OutSnNo = newpos.PosSn,
                    OutSnType = newpos.PosSnType,
                    Remark = "机具更换",
                    BackSnType = oldpos.PosSnType
                });
                // Commits this pair's machine, merchant and mapping changes together with its
                // detail row.
                db.SaveChanges();
                

                // After the loop the header keeps the last pair's brand, name and device name;
                // ChangeSnExpand accumulates every old SN, e.g. "A\nB\n".
                BackProductType = oldpos.BrandId;
                BackProductName = OutProduct.Name;
                ChangeDeviceName = oldpos.DeviceName;
                ChangeSnExpand += oldpos.PosSn + "\n";
                // Recounts machines for the old machine's buyer and brand after the change is
                // saved.
                PublicFunction.SycnMachineCount(oldpos.BuyUserId, oldpos.BrandId);
            }

            bc.BackProductType = BackProductType;
            bc.BackProductName = BackProductName;
            bc.ChangeDeviceName = ChangeDeviceName;
            bc.ChangeDeviceNum = oldarr.Length;
            bc.ChangeSnExpand = ChangeSnExpand;
            

            // Stock moves by the pair count: with three pairs the return store gains 3 and the
            // outgoing store loses 3.
            backcode.LaveNum += oldarr.Length;
            outcode.LaveNum -= oldarr.Length;
            

            db.SaveChanges();
            db.Dispose();

            // The message quotes the raw OldSn and NewSn text and the product names from the last
            // pair processed.
            if (IsSend == 1)
            {
                RedisDbconn.Instance.AddList("MsgPersonalQueue",
                    JsonConvert.SerializeObject(new MsgPersonal()
                    {
                        UserId = pos.BuyUserId,
                        MsgType = 2,
                        Title = "换绑成功通知",
                        Summary = "您的 " + BackProduct.Name + " SN:" + OldSn + "已经成功为客户换绑为" +
                                  OutProduct.Name + "SN:" + NewSn + "请告知客户进行绑定。",
                        CreateDate = DateTime.Now
                    }));
            }
            return "success";
        }

        /// <summary>
        /// Renders the unbind page with the caller's right info and the right parameter.
        /// </summary>
        public IActionResult Unbind(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Checks run in order and the first failure returns its message; nothing is changed until
        /// all checks pass.
        /// </summary>
        [HttpPost]
        public String UnbindDo(string PosSn, string MakerCode, string MerNo,int IsSend = 0)
        {
            if (string.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN";
            }

            if (string.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }
            
            var forSnNo = db.MachineForSnNo.FirstOrDefault(m => m.SnNo == PosSn);
            if (forSnNo == null)
            {
                return "机具SN不存在";
            }
            var pos = db.PosMachinesTwo.FirstOrDefault(m => m.Id == forSnNo.SnId);
            if (pos == null)
            {
                return "机具SN不存在";
            }
            // Brands 1 and 3 may be unbound without a merchant number; every other brand requires
            // one.
            if (string.IsNullOrEmpty(MerNo))
            {
                if (pos.BrandId != 1 && pos.BrandId != 3)
                {
                    return "请输入商户编号";
                }
            }
            
            var userForMakerCode = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (userForMakerCode == null)
            {
                return "创客不存在";
            }

            // md can be null only for brands 1 and 3; for other brands the next check rejects it.
            var md = db.MachineForMerNo.FirstOrDefault(m => m.MerNo == MerNo);//获取商户编号的数据

            if (md == null && pos.BrandId != 1 && pos.BrandId != 3)
            {
                return "商户编号不存在";
            }

            // A merchant number mapped to a different machine is rejected.
            if (md != null && md.SnId != pos.Id)
            {
                return "商户编号和机具不匹配";
            }

            // The maker code must belong to the machine's buyer.
            if (pos.BuyUserId != userForMakerCode.UserId)
            {
                return "机具SN和创客不匹配";
            }

            if (pos.ActivationState == 1)
            {
                return "机具已激活，不能解绑";
            }

            if (pos.BuyUserId ==0)
            {
                return "机具是仓库机，不支持解绑";
            }

            if (pos.BindingState == 0)
            {
                return "机具未绑定，不支持解绑";
            }

            // Only bindings from the last 30 days can be undone; a machine bound 31 days ago is
            // rejected.
            if (pos.BindingTime < DateTime.Now.AddDays(-30))
            {
                return "机具绑定已超过30天，不支持解绑";
            }
            
            // The merchant record and its number mapping are removed only when a mapping was
            // found.
            if (md != null)
            {
                var merchant = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
                if (merchant != null)
                {
                    db.PosMerchantInfo.Remove(merchant);
                }
                db.MachineForMerNo.Remove(md);
                
                db.SaveChanges();
            }

            
            
            //解绑申请
            db.MachineUnBind.Add(new MachineUnBind()
            {
                CreateDate = DateTime.Now,
                SeoTitle = this.SysUserName + "-" + this.SysRealName,
                MerchantId = pos.BindMerchantId,
                AuditDate = DateTime.Now,
                AuditDesc = "平台操作解绑",
                AuditStatus = 1,
                SnNo = pos.PosSn,
                BrandId = pos.BrandId,
                UserId = pos.BuyUserId,
                ApplyNo = "U" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8)
            });
            
            
            // Clears the binding: merchant 0, state 0, binding time 1900-01-01, and the user reset
            // to the buyer.
            pos.BindMerchantId = 0;
            pos.BindingState = 0;
            pos.BindingTime = DateTime.Parse("1900-01-01");
            pos.UserId = pos.BuyUserId;
            

            db.SaveChanges();
            
            // Recounts the buyer's machines for this brand after the unbind is saved.
            PublicFunction.SycnMachineCount(pos.BuyUserId, pos.BrandId);

            // The message warns the buyer to wait 2 working days before binding the same customer
            // again.
            if (IsSend == 1)
            {
                RedisDbconn.Instance.AddList("MsgPersonalQueue",
                    JsonConvert.SerializeObject(new MsgPersonal()
                    {
                        UserId = pos.BuyUserId,
                        MsgType = 2,
                        Title = "解绑成功通知",
                        Summary = PosSn + "机具已成功解绑，当前机具如需绑定同一客户请再2个工作日后再进行绑定，直接绑定会导致数控异常，相关损失由您本人承担。",
                        CreateDate = DateTime.Now
                    }));
            }
            return "success";
        }


    }

}
