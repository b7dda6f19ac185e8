/*
 * Admin tools for two jobs: checking and paying a 100-unit referral prize on a maker's first paid
 * order, and pushing fee or deposit settings for a list of POS devices to a remote service.
 * Prize100Do reports whether the prize for an order was already paid and, if not, returns the
 * order Id that AddPrize100 takes. AddPrize100 then walks up the referrer chain and credits the
 * first qualifying ancestor through DirectPrize. LisFeeDo loops over serial numbers, sends a
 * signed request per device through SetLiSFee or SetLiSDeposit (both signed by LiSSign), and
 * stores progress in Redis for LisFeeProcess to poll.
 */
using Library;
using MySystem.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace MySystem.Areas.Admin.Controllers
{
    public partial class SysToolsController : BaseController
    {
        string LiSAgentId = "YOUR_LIS_AGENT_ID";
        /// <summary>
        /// Base64 PKCS#8 RSA private key read from app settings; LiSSign decodes it on every call.
        /// </summary>
        string LiSPrivateKey = Library.ConfigurationManager.AppSettings["LiSPrivateKey"];
        /// <summary>
        /// Base URL of the remote fee service; the operation name "FEE003" is appended to it when
        /// posting.
        /// </summary>
        string LiSReqUrl = Library.ConfigurationManager.AppSettings["LiSReqUrl"].ToString();



        /// <summary>
        /// POS大奖100兑奖
        /// </summary>
        /// <param name="MakerCode"></param>
        /// <returns></returns>
        [HttpPost]
        public Dictionary<string, string> Prize100Do(string MakerCode)
        {
            Dictionary<string, string> answer = new Dictionary<string, string>();
            string result = "";

            // The maker code is resolved to a user id; every later lookup keys on that user id.
            UserForMakerCode forMakerCode = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (forMakerCode == null)
            {
                result += "创客编号不存在\n";
                answer.Add("code", "1");
                answer.Add("result", result);
                return answer;
            }

            // Only paid orders with a total of exactly 600 count, and exactly one such order is
            // required: zero means no purchase, two or more means the order is no longer the
            // first.
            int buyCount = db.Orders.Count(m => m.UserId == forMakerCode.UserId && m.PayStatus == 1 && m.TotalPrice == 600);
            if (buyCount == 0)
            {
                result += "该创客未下单\n";
                answer.Add("code", "1");
                answer.Add("result", result);
                return answer;
            }
            if (buyCount > 1)
            {
                result += "该创客已不是首笔下单\n";
                answer.Add("code", "1");
                answer.Add("result", result);
                return answer;
            }

            // With buyCount already 1 this query normally finds the order; the empty Orders
            // fallback has PayStatus 0 and so would end at the unpaid message below.
            Orders order = db.Orders.FirstOrDefault(m => m.UserId == forMakerCode.UserId && m.PayStatus == 1 && m.TotalPrice == 600) ?? new Orders();
            if (order.PayStatus < 1)
            {
                result += "未付款\n";
                answer.Add("code", "1");
                answer.Add("result", result);
                return answer;
            }

            // Empty Users fallbacks keep the report text from throwing; a missing user or parent
            // just shows blank fields.
            Users user = db.Users.FirstOrDefault(m => m.Id == order.UserId) ?? new Users();
            Users puser = db.Users.FirstOrDefault(m => m.Id == user.ParentUserId) ?? new Users();

            result += "订单号：" + order.OrderNo + "\n";
            result += "下单创客\n创客编号：" + user.MakerCode + "，姓名：" + user.RealName + "，手机号：" + user.Mobile + "\n";
            result += "上级创客\n创客编号：" + puser.MakerCode + "，姓名：" + puser.RealName + "，手机号：" + puser.Mobile + "\n";

            // A machine is counted in both totals if it has PosSnType 0 and is activated, so one
            // such machine adds 2 towards the threshold of 3.
            int jgDf = db.PosMachinesTwo.Count(m => m.UserId == puser.Id && m.PosSnType == 0);
            int jgJh = db.PosMachinesTwo.Count(m => m.UserId == puser.Id && m.ActivationState == 1);
            if (jgDf + jgJh >= 3)
            {
                string t = "未发放";
                int ToUserId = 0;
                // DirectPrize writes the order Id into QueryCount with ChangeType 112, so this
                // finds prizes paid through AddPrize100 for this exact order.
                UserAccountRecord jl = db.UserAccountRecord.FirstOrDefault(m => m.QueryCount == order.Id && m.ChangeType == 112);
                if (jl == null)
                {
                    // Fallback for records without an order link: a 100-unit type-112 credit to
                    // the parent within two minutes of payment, e.g. a payment at 10:00:00 matches
                    // records from 09:58:00 to 10:02:00.
                    var start = order.PayDate.Value.AddMinutes(-2);
                    var end = order.PayDate.Value.AddMinutes(2);
                    jl = db.UserAccountRecord.FirstOrDefault(m => m.UserId == puser.Id && m.ChangeType == 112 && m.ChangeAmount == 100 && m.CreateDate >= start && m.CreateDate <= end);
                }
                if (jl != null)
                {
                    t = "已发放(发放时间:" + jl.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + ")";
                    ToUserId = jl.UserId;
                    // Code "1" with no id tells the caller that nothing is left to pay; code "0"
                    // below carries the order Id for AddPrize100.
                    answer.Add("code", "1");
                }
                else
                {
                    answer.Add("id", order.Id.ToString());
                    answer.Add("code", "0");
                }
                // When nothing was paid ToUserId stays 0, so the actual recipient lines show the
                // empty fallback user.
                Users tuser = db.Users.FirstOrDefault(m => m.Id == ToUserId) ?? new Users();
                result += "是否发放：" + t + "\n";

                result += "应该发放对象\n创客编号：" + puser.MakerCode + "，姓名：" + puser.RealName + "，手机号：" + puser.Mobile + "\n";
                result += "实际发放对象\n创客编号：" + tuser.MakerCode + "，姓名：" + tuser.RealName + "，手机号：" + tuser.Mobile + "\n";
            }
            else
            {
                // The report shows both counts so the operator can see how far the parent is from
                // the threshold of 3.
                result += "上级创客未满足条件\n购买机：" + jgDf + "台，激活机：" + jgJh + "台\n";
                answer.Add("code", "1");
            }
            answer.Add("result", result);
            return answer;
        }


        /// <summary>
        /// 补发大奖
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpPost]
        public string AddPrize100(int Id)
        {
            var order = this.db.Orders.FirstOrDefault(m => m.Id == Id);
            if (order != null)
            {
                var orderProduct = this.db.OrderProduct.FirstOrDefault(m => m.OrderId == Id);
                if (orderProduct != null)
                {
                    // Only orders whose first order line is product 10 or 11 qualify; any other
                    // product falls through to the failure message.
                    if (orderProduct.ProductId == 10 || orderProduct.ProductId == 11)
                    {
                        var OrderId = order.Id;
                        // Idempotency check on the same order link DirectPrize writes, so the
                        // prize for an order is paid once.
                        var zf = this.db.UserAccountRecord.Any(m => m.QueryCount == OrderId && m.ChangeType == 112);
                        if (!zf)
                        {
                            var user = this.db.Users.FirstOrDefault(m => m.Id == order.UserId);
                            if (user != null)
                            {
                                bool ff = false;
                                int parentUserId = user.ParentUserId;
                                // Walks upward through ParentUserId until a qualifying ancestor is
                                // found or the chain reaches id 0.
                                while (parentUserId > 0)
                                {
                                    Users parentUser = this.db.Users.FirstOrDefault(m => m.Id == parentUserId) ?? new Users();

                                    int jgDf = this.db.PosMachinesTwo.Count(m => m.UserId == parentUserId && m.PosSnType == 0);
                                    int jgJh = this.db.PosMachinesTwo.Count(m => m.UserId == parentUserId && m.ActivationState == 1);
                                    int couponCount = this.db.PosCoupons.Count(m => m.UserId == parentUserId && m.IsUse == 0);
                                    // Unlike Prize100Do, unused coupons also count towards the
                                    // threshold of 3, and any LeaderLevel above 0 qualifies on its
                                    // own. The first match gets the prize and the method returns.
                                    if ((jgDf + jgJh + couponCount >= 3 || parentUser.LeaderLevel > 0) && !ff)
                                    {
                                        // The prize scales with the ordered quantity, e.g.
                                        // ProductCount 2 credits 200.
                                        this.DirectPrize(db, order.Id, parentUserId, orderProduct.ProductCount);
                                        ff = true;
                                        this.db.SaveChanges();
                                        return "发放成功";
                                    }
                                    parentUserId = parentUser.ParentUserId;
                                }
                            }
                        }
                        return "已发放，请勿重复发放";
                    }
                }
            }
            return "操作失败";
        }

        /// <summary>
        /// 奖励
        /// </summary>
        /// <param name="db"></param>
        /// <param name="UserId"></param>
        /// <param name="Count"></param>
        [NonAction]
        public void DirectPrize(WebCMSEntities db, int OrderId, int UserId, int Count = 1)
        {
            // The account row uses the user id as its own Id; a missing row is created and saved
            // first so the update below works on a stored entity.
            var tmp1 = db.UserAccount.FirstOrDefault(m => m.Id == UserId);
            if (tmp1 == null)
            {
                tmp1 = db.UserAccount.Add(new UserAccount()
                {
                    Id = UserId,
                    UserId = UserId
                }).Entity;
                db.SaveChanges();
            }

            decimal Before1 = tmp1.TotalAmount;
            decimal Before2 = tmp1.FreezeAmount;
            decimal Before3 = tmp1.BalanceAmount;

            // Balance and total rise by 100 per unit while the frozen amount is untouched, so its
            // before and after values are equal in the record.
            tmp1.BalanceAmount += 100 * Count;
            tmp1.TotalAmount += 100 * Count;

            decimal After1 = tmp1.TotalAmount;
            decimal After2 = tmp1.FreezeAmount;
            decimal After3 = tmp1.BalanceAmount;

            // The record keeps before and after snapshots of all three amounts plus the order Id
            // in QueryCount, which is what Prize100Do and AddPrize100 search for to detect a paid
            // prize.
            var UserAccountRecord = db.UserAccountRecord.Add(new UserAccountRecord()
            {
                CreateDate = DateTime.Now,
                UpdateDate = DateTime.Now,
                UserId = UserId,
                ChangeType = 112,
                ChangeAmount = 100 * Count,
                BeforeTotalAmount = Before1,
                AfterTotalAmount = After1,
                BeforeFreezeAmount = Before2,
                AfterFreezeAmount = After2,
                BeforeBalanceAmount = Before3,
                AfterBalanceAmount = After3,
                QueryCount = OrderId
            }).Entity;
            db.SaveChanges();
        }

        #region  立刷费率
        public IActionResult LisFee(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string LisFeeDo(string PosSns, decimal Fee, string Kind, string Fix)
        {
            if (string.IsNullOrEmpty(PosSns))
                return "请输入机具号";

            string log = SysUserName + "设置\n";

            // Input is one serial per line; the '\r' is stripped below so CRLF text from a browser
            // textarea gives clean serials.
            string[] snList = PosSns.Split('\n');
            int Total = snList.Length;
            int Count = 0;
            foreach (string sn in snList)
            {
                Count++;
                var nsn = sn.Replace("\r", "");
                log += nsn + ":" + Fee.ToString() + "\n";
                // Kind selects the request: "M5" sets a rate, "N1" sets a deposit from the integer
                // part of Fee, and any other value only logs the serial.
                if (Kind == "M5")
                {
                    log += this.SetLiSFee(nsn, Fee) + "\n";
                }
                else if (Kind == "N1")
                {
                    log += this.SetLiSDeposit(nsn, (int)Fee);
                }
                // Progress is stored after each device under a key per admin user, e.g. "3 / 10",
                // so LisFeeProcess can be polled while this request is still running.
                RedisDbconn.Instance.Set("LisFeeProcess:" + this.SysId.ToString(), Count.ToString() + " / " + Total.ToString());
            }

            log += "\n\n";
            function.WriteLog(log, "设置立刷费率");

            return log;
        }

        /// <summary>
        /// Returns the last progress string written by LisFeeDo for the current admin user.
        /// </summary>
        public string LisFeeProcess()
        {
            return RedisDbconn.Instance.Get<string>("LisFeeProcess:" + this.SysId.ToString());
        }

        [NonAction]
        public string LiSSign(string data)
        {
            RSA rsa = RSA.Create();
            //加载私钥
            byte[] privatebytes = Convert.FromBase64String(LiSPrivateKey);
            int keylength;
            rsa.ImportPkcs8PrivateKey(privatebytes, out keylength);
            byte[] Source = Encoding.UTF8.GetBytes(data);
            //用私钥进行签名
            byte[] signeddata = rsa.SignData(Source, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signeddata);
        }

        [NonAction]
        public string SetLiSFee(string sn, decimal serviceFee)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("agentId", LiSAgentId);
            param.Add("deviceSn", sn);
            List<Dictionary<string, object>> feeList = new List<Dictionary<string, object>>();
            Dictionary<string, object> fee = new Dictionary<string, object>();
            fee.Add("feeCalcType", "M5");
            fee.Add("fixed", "0");
            fee.Add("rate", serviceFee);
            feeList.Add(fee);
            param.Add("feeList", feeList);
            param.Add("signMethod", "02");

            // The signed text concatenates agentId, deviceSn, feeCalcType, fixed, rate and
            // signMethod in that order, matching the JSON values; the rate is formatted with
            // decimal.ToString, so it must match how the body serializes it.
            string signMate = LiSAgentId + sn + "M50" + serviceFee.ToString() + "02";
            string sign = LiSSign(signMate);
            param.Add("signData", sign);

            string jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(param);
            string reqpost = function.PostWebRequest(LiSReqUrl + "FEE003", jsonBody, new Dictionary<string, string>(), "application/json");

            return reqpost;
        }

        [NonAction]
        public string SetLiSDeposit(string sn, int serviceFee)
        {
            // The deposit is sent in units one hundredth the size of the input, e.g. Fee 99.5 is
            // cut to 99 by the caller and sent as 9900.
            serviceFee *= 100;
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("agentId", LiSAgentId);
            param.Add("deviceSn", sn);
            List<Dictionary<string, object>> feeList = new List<Dictionary<string, object>>();
            Dictionary<string, object> fee = new Dictionary<string, object>();
            fee.Add("feeCalcType", "N1");
            fee.Add("fixed", "1");
            fee.Add("rate", serviceFee);
            feeList.Add(fee);
            param.Add("feeList", feeList);
            param.Add("signMethod", "02");

            // Same signing layout as SetLiSFee, with feeCalcType "N1" and fixed "1" followed by
            // the scaled amount.
            string signMate = LiSAgentId + sn + "N11" + serviceFee.ToString() + "02";
            string sign = LiSSign(signMate);
            param.Add("signData", sign);

            string jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(param);
            string reqpost = function.PostWebRequest(LiSReqUrl + "FEE003", jsonBody, new Dictionary<string, string>(), "application/json");

            return reqpost;
        }
        #endregion

        #region    查看商户类型
        /// <summary>
        /// Only renders the view with the admin's right info; no data is loaded here.
        /// </summary>
        public IActionResult SeeMerchantType(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        #endregion
    }
}
