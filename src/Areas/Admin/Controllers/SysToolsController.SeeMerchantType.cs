/*
 * Looks up the latest merchant-type setting record for an input that is either a maker code
 * starting with "K" or a device SN, and returns a plain-text, multi-line report. A maker code is
 * first resolved to a user id through UserForMakerCode and matched against ToUserId; any other
 * input is matched on PosSn. When several records match, the one with the highest Id is reported.
 * The operator and target users are then loaded to fill in their code, name and mobile.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using System.Xml.Serialization;
using System.Net.Security;
using System.Security.Cryptography;
using Pomelo.EntityFrameworkCore.MySql;
using System.Data;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Microsoft.AspNetCore.Http;

namespace MySystem.Areas.Admin.Controllers
{    /// <summary>
     /// 系统工具
     /// </summary>
    public partial class SysToolsController : BaseController
    {
        /// <summary>
        /// 查询商户类型设置记录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string SeeMerchantTypeDo(string PosSn)
        {
            // A fresh record has Id 0, which serves as the not-found marker tested below.
            SetMerchantTypeRecord pos = new SetMerchantTypeRecord();

            if (string.IsNullOrEmpty(PosSn)) { return $"请输入机具SN或者创客编号"; }

            // The prefix test is case-sensitive, so "k..." is searched as an SN.
            if (PosSn.StartsWith("K"))
            {
                // An unknown maker code yields a new object, so the record search runs with its
                // default UserId.
                UserForMakerCode userfor = db.UserForMakerCode.Where(m => m.MakerCode == PosSn).FirstOrDefault() ?? new UserForMakerCode();
                var ishas = db.SetMerchantTypeRecord.Any(m => m.ToUserId == userfor.UserId);
                if (ishas == true)
                {
                    // Descending by Id makes FirstOrDefault return the highest-Id match.
                    pos = db.SetMerchantTypeRecord.Where(m => m.ToUserId == userfor.UserId).OrderByDescending(m => m.Id).FirstOrDefault() ?? new SetMerchantTypeRecord();
                }
            }
            else
            {
                var is1 = db.SetMerchantTypeRecord.Any(m => m.PosSn == PosSn);
                if (is1 == true)
                {
                    pos = db.SetMerchantTypeRecord.Where(m => m.PosSn == PosSn).OrderByDescending(m => m.Id).FirstOrDefault() ?? new SetMerchantTypeRecord();
                }
            }
            // Id is still 0 only when neither branch found a record.
            if (pos.Id == 0) { return $"查无信息"; }

            // A missing user becomes an empty object, so its fields print blank instead of
            // throwing.
            Users FromUser = db.Users.Where(m => m.Id == pos.FromUserId).FirstOrDefault() ?? new Users();
            Users ToUser = db.Users.Where(m => m.Id == pos.ToUserId).FirstOrDefault() ?? new Users();
            // Null dates print as empty text; others use a 24-hour timestamp.
            string createdate = pos.CreateDate == null ? "" : pos.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string binddate = pos.BindDate == null ? "" : pos.BindDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string actdate = pos.ActDate == null ? "" : pos.ActDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            // Only the value 1 counts as set; 0 or any other value reads as the negative label, as
            // in the next two lines.
            string bindstatus = pos.BindStatus == 1 ? "已绑定" : "未绑定";
            string actstatus = pos.ActStatus == 1 ? "已激活" : "未激活";
            string recycstatus = pos.IsRecyc == 1 ? "已循环" : "未循环";
            string str = "";
            str += "机具SN：" + pos.PosSn + "\n";
            str += "操作人：创客编号：" + FromUser.MakerCode + "，姓名：" + FromUser.RealName + "，手机号：" + FromUser.Mobile + "\n";
            str += "操作对象：创客编号：" + ToUser.MakerCode + "，姓名：" + ToUser.RealName + "，手机号：" + ToUser.Mobile + "\n";
            str += "商户编号：" + pos.MerNo + "\n";
            str += "操作时间：" + createdate + "\n";
            str += "绑定状态：" + bindstatus + "(绑定时间：" + binddate + ")\n";
            str += "激活状态：" + actstatus + "(激活时间：" + actdate + ")\n";
            str += "贷记卡交易额：" + pos.CreditAmount.ToString() + "\n";
            str += "是否循环：" + recycstatus + "\n";
            return str;
        }
    }
}
