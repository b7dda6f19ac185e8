using System;
using Microsoft.AspNetCore.Http;
using MySystem;
using Newtonsoft.Json.Linq;

namespace Alipay
{
    /// <summary>
    /// Alipay calls for the shop's own orders, made with the app id and keys from PublicAccountSet.
    /// </summary>
    public class AlipayPublicClass
    {
        private HttpContext _context;

        public AlipayPublicClass(HttpContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Refunds amount of the order through AlipayFunction's refund path. Returns "success|" and the
        /// reply when Alipay answers code 10000, otherwise "fail|" and the reason (an empty reply means
        /// the call itself failed and was logged).
        /// </summary>
        public string Refund(string AppId, string PrivateKey, string AlipayPublicKey, string OrderNo, decimal Amount)
        {
            string body = new AlipayFunction(_context, AppId, PrivateKey, AlipayPublicKey).Refund(OrderNo, Amount.ToString("f2"), null);
            if (string.IsNullOrEmpty(body))
            {
                return "fail|";
            }
            JToken reply = JObject.Parse(body)["alipay_trade_refund_response"];
            if (reply != null && (string)reply["code"] == "10000")
            {
                return "success|" + body;
            }
            return "fail|" + (string)(reply?["sub_msg"] ?? reply?["msg"]);
        }
    }
}
