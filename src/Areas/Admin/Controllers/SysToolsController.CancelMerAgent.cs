/*
 * Admin actions that cancel a merchant-type agent for one POS device, plus two actions that only
 * render views. The cancel action checks the inputs and loads the device, its brand, the user and
 * the merchant record. It then hands the device and merchant back to the device's buying user,
 * clears the merchant-type flags and saves. A device with no bound merchant is bound to this
 * merchant and can trigger a queued notice. Each successful run is logged.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using Newtonsoft.Json;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    // Area 用于某一模块,一个模块的内容都可以写在一个 Area 里,这样就可以解决命名空间冲突的问题,例如商户模块可以建一个Merchant的Area
    public partial class SysToolsController : BaseController
    {
        /// <summary>
        /// 取消商户代理
        /// </summary>
        [HttpPost]
        public string CancelMerAgentDo(string MakerCode,string PosSn,int IsSend=0)
        {
            // Each failed check returns a Chinese error message as plain text, and only a full
            // pass returns "success".
            if (String.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }

            if (String.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN";
            }

            var pos = db.PosMachinesTwo.FirstOrDefault(m => m.PosSn == PosSn);
            if (pos == null)
            {
                return "机具SN不存在";
            }
            var brand = db.KqProducts.FirstOrDefault(m => m.Id == pos.BrandId);

            var user = db.Users.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (user == null)
            {
                return "创客编号不存在";
            }

            var mer = db.PosMerchantInfo.FirstOrDefault(m => m.KqSnNo == PosSn);
            if (mer == null)
            {
                return "找不到机具所属商户";
            }


            // Ownership of both device and merchant reverts to BuyUserId; the user is matched by
            // maker code alone, not through the device.
            pos.UserId= pos.BuyUserId;
            mer.UserId = pos.BuyUserId;
            mer.MerUserType = 0;
            user.MerchantType = 0;

            db.SaveChanges();

            // A BindMerchantId of 0 means no merchant is bound, and the second SaveChanges stores
            // the new binding after the reassignment is already saved.
            if (pos.BindMerchantId == 0)
            {
                pos.BindMerchantId = mer.Id;
                db.SaveChanges();
                // The default IsSend of 0 skips the message; only 1 sends it.
                if (IsSend == 1)
                {
                    // 发消息给平台公众号用户消息队列
                    RedisDbconn rredis = RedisDbconn.Instance;

                    string listOrderKey = "MsgPersonalQueue";
                    MsgPersonal am = new MsgPersonal();
                    am.UserId = pos.BuyUserId;
                    am.MsgType = 2;
                    am.Title = "商户型代理取消成功";
                    am.Summary = "您的 " + brand.Name + " SN:" + pos.PosSn + "已给下级代理" + user.RealName + MakerCode + "取消成功";
                    am.CreateDate = DateTime.Now;

                    // The message is serialized to JSON and appended to the MsgPersonalQueue Redis
                    // list.
                    rredis.AddList(listOrderKey, JsonConvert.SerializeObject(am));
                }
            }   

            string mess = string.Format("取消商户代理，创客编号: " + user.MakerCode + "，机具SN：" + pos.PosSn + "，操作人：" + SysRealName + "，Time：" + DateTime.Now.ToString());
            Library.function.WriteLog(mess, "CancelMerAgent");

            return "success";
        }


        /// <summary>
        /// 查看SP数据
        /// </summary>
        public IActionResult SeeSpLog(string right)
        {
            // Both view actions pass the current RightInfo and the incoming right value to the
            // view.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }


        /// <summary>
        /// 查看SN码详细
        /// </summary>
        public IActionResult SeeSnDetail(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
    }
}
