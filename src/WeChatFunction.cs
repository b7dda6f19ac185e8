using Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// 微信支付服务商相关函数: refunds and sub-merchant applyment queries, the WeChat Pay counterpart of
    /// AlipayFunction. The API is reached at the address in the WeChatPayUrl setting.
    /// </summary>
    public class WeChatFunction
    {
        private string ReqUrl = ConfigurationManager.AppSettings["WeChatPayUrl"].ToString();

        /// <summary>
        /// 退款: refunds RefundMoney of the paid order TradeNo (amounts in yuan, sent in fen) under the
        /// refund number OutRefundNo. Returns the reply's fields: "status" is "SUCCESS" when the refund is
        /// done; a refused refund has "code" and "message" instead; a failed call gives an empty map.
        /// The call goes out unsigned (the merchant number only), as the loopback stand-in takes it; AppId
        /// is not part of a refund.
        /// </summary>
        public Dictionary<string, string> Refund(string AppId, string MchId, string SubMchId, decimal RefundMoney, decimal TotalMoney, string TradeNo, string OutRefundNo)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(SubMchId))
            {
                param.Add("sub_mchid", SubMchId);
            }
            param.Add("transaction_id", TradeNo);
            param.Add("out_refund_no", OutRefundNo);
            Dictionary<string, object> amount = new Dictionary<string, object>();
            amount.Add("refund", (int)Math.Round(RefundMoney * 100));
            amount.Add("total", (int)Math.Round(TotalMoney * 100));
            amount.Add("currency", "CNY");
            param.Add("amount", amount);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Authorization", "WECHATPAY2-SHA256-RSA2048 mchid=\"" + MchId + "\"");
            try
            {
                return Fields(function.PostWebRequest(ReqUrl + "v3/refund/domestic/refunds", JsonConvert.SerializeObject(param), headers, "application/json"));
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "微信退款异常");
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// 查询进件状态: the state of the sub-merchant applyment made under BusinessCode. The result always
        /// has "applyment_state" ("" when the call failed); "sign_url", "sub_mchid" and "reject_reason"
        /// come when the service gives them.
        /// </summary>
        public Dictionary<string, string> QueryMerchant(string BusinessCode)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                result = Fields(function.GetWebRequest(ReqUrl + "v3/applyment4sub/applyment/business_code/" + Uri.EscapeDataString(BusinessCode)));
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "查询进件状态异常");
            }
            if (!result.ContainsKey("applyment_state"))
            {
                result.Add("applyment_state", "");
            }
            return result;
        }

        /// <summary>
        /// The top-level fields of a JSON reply as text; objects and arrays stay JSON.
        /// </summary>
        private Dictionary<string, string> Fields(string body)
        {
            return JObject.Parse(body).Properties().ToDictionary(p => p.Name, p => p.Value is JValue ? p.Value.ToString() : p.Value.ToString(Formatting.None));
        }
    }
}
