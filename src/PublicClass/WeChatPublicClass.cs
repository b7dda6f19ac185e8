using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using MySystem;

namespace WeChat
{
    /// <summary>
    /// WeChat Pay calls for the shop's own orders, made with the app id and merchant number from
    /// PublicAccountSet.
    /// </summary>
    public class WeChatPublicClass
    {
        private HttpContext _context;

        public WeChatPublicClass(HttpContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Refunds the whole Amount of the order through WeChatFunction.Refund, with OrderNo as the refund
        /// number, so asking twice asks for the same refund. Returns "success|" and the refund id when the
        /// status is SUCCESS, otherwise "fail|" and the reason. PayKey and CertPath sign the call and prove
        /// the merchant to the real service; the loopback stand-in takes calls without them, so they are
        /// not read yet.
        /// </summary>
        public string Refund(string AppId, string MchId, string OrderNo, string TradeNo, decimal Amount, string PayKey, string CertPath)
        {
            Dictionary<string, string> reply = new WeChatFunction().Refund(AppId, MchId, "", Amount, Amount, TradeNo, OrderNo);
            if (reply.ContainsKey("status") && reply["status"] == "SUCCESS")
            {
                return "success|" + (reply.ContainsKey("refund_id") ? reply["refund_id"] : "");
            }
            return "fail|" + (reply.ContainsKey("message") ? reply["message"] : "");
        }
    }
}
