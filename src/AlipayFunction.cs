/*
 * Wraps Alipay Open API gateway calls that register a merchant through an agent application and
 * then take, query, refund and split payments for it. Every method builds a fresh DefaultAopClient
 * from the instance's AppId, PrivateKey and AlipayPublicKey, fills one request, executes it and
 * returns the raw JSON response body. If the call throws, the exception is logged through
 * function.WriteLog and an empty string is returned. The numbered summaries give the call order:
 * GetBatchNo opens the application, CommonSign, CommonSignConfirm and QuerySignStatus work on its
 * BatchNo, and the trade, refund and settle calls act for the merchant through a Token.
 */
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Aop.Api.Util;
using Library;
using Microsoft.AspNetCore.Http;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MySystem
{
    /// <summary>
    /// 支付宝相关函数，包括服务端对应接口，方便支付宝接口调试
    /// A-进件 B-支付（包括分账与退款） 
    /// </summary>
    public class AlipayFunction
    {

        private HttpContext _context;
        /// <summary>
        /// AppId, PrivateKey and AlipayPublicKey are read by every method when it builds its
        /// client; the four-argument constructor replaces all three.
        /// </summary>
        private string AppId = "YOUR_ALIPAY_APP_ID";
        private string PrivateKey = "YOUR_APP_PRIVATE_KEY";
        private string PublicKey = "YOUR_APP_PUBLIC_KEY";

        /// <summary>
        /// Passed to each DefaultAopClient as the Alipay public key used to check the signatures of
        /// responses.
        /// </summary>
        private string AlipayPublicKey = "YOUR_ALIPAY_PUBLIC_KEY";

        public AlipayFunction(HttpContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Calls with the given app id and keys (a shop's own Alipay app) instead of the ones above.
        /// </summary>
        public AlipayFunction(HttpContext context, string appId, string privateKey, string alipayPublicKey) : this(context)
        {
            // this(context) has already run, so _context is set before the three defaults are
            // overwritten; PublicKey keeps its initial value.
            AppId = appId;
            PrivateKey = privateKey;
            AlipayPublicKey = alipayPublicKey;
        }
        /// <summary>
        /// 1.使用接口创建入驻申请单
        /// </summary>
        /// <param name="AlipayAccount">服务商的支付宝账号，支持邮箱、英文字母或手机号格式</param>
        /// <param name="Name"></param>
        /// <param name="Mobile"></param>
        /// <param name="Email"></param>

        /// <returns></returns>
        public string GetBatchNo(string AlipayAccount, string Name, string Mobile, string Email)
        {

            // The arguments are the gateway URL, app id, private key, json format, version 1.0,
            // RSA2 signing, Alipay public key and utf-8 charset; the final false makes the SDK
            // treat the keys as key text rather than file paths.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayOpenAgentCreateRequest request = new AlipayOpenAgentCreateRequest();
            // Arguments are pasted into the JSON as they are, giving
            // {"account":"<AlipayAccount>","contact_info":{"contact_name":"<Name>","contact_mobile":"<Mobile>","contact_email":"<Email>"}}.
            request.BizContent = "{" +
            "\"account\":\"" + AlipayAccount + "\"," +
            "\"contact_info\":{" +
            "\"contact_name\":\"" + Name + "\"," +
            "\"contact_mobile\":\"" + Mobile + "\"," +
            "\"contact_email\":\"" + Email + "\"" +
            "}" +

            "}";
            string body = "";
            // Any exception from signing, sending or checking the response ends in "", so callers
            // test for an empty string instead of catching.
            try
            {
                AlipayOpenAgentCreateResponse response = client.Execute(request);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "接口创建应用事务异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 2.代签约产品通用接口
        /// </summary>

        /// <param name="MccCode">2020</param>

        /// <param name="BusinessLicenseNo"></param>
        /// <param name="BusinessLicensePicPath">图片电子版都必须上传jpg格式</param>
        /// <param name="ShopScenePicPath"></param>
        /// <param name="ShopSignBoardPicPath"></param>
        public string CommonSign(string BatchNo, string MccCode, string BusinessLicenseNo = "", string BusinessLicensePicPath = "", string ShopScenePicPath = "", string ShopSignBoardPicPath = "")
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayOpenAgentCommonSignRequest request = new AlipayOpenAgentCommonSignRequest();
            // BatchNo ties these documents to the application opened by GetBatchNo.
            request.BatchNo = BatchNo;
            request.MccCode = MccCode;
            // The special licence picture is attached on every call and built from
            // BusinessLicensePicPath, even when that path is empty.
            FileItem fileItem = new FileItem(BusinessLicensePicPath);//文件路径
            request.SpecialLicensePic = fileItem;

            // An empty or null licence number leaves the property unset, so it is left out of the
            // request.
            if (!string.IsNullOrEmpty(BusinessLicenseNo))
            {
                request.BusinessLicenseNo = BusinessLicenseNo;//统一社会信用代码
            }

            if (!string.IsNullOrEmpty(BusinessLicensePicPath))
            {
                FileItem businessLicensePic = new FileItem(BusinessLicensePicPath);//文件路径
                request.BusinessLicensePic = businessLicensePic;
            }//非必传

            // The authorisation letter picture is also built from BusinessLicensePicPath, with no
            // empty-path check.
            FileItem authPic = new FileItem(BusinessLicensePicPath);//文件路径
            request.BusinessLicenseAuthPic = authPic;//授权函扫描件

            // Validity is fixed to long term, so every request sends LongTerm true with
            // DateLimitation "长期".
            request.LongTerm = true;//证照有效期是否至长期有效 长期
            request.DateLimitation = "长期";//本必要参数 证照有效期，非长期填具体有效期，如2008.08.08-2088.08.08

            if (!string.IsNullOrEmpty(ShopScenePicPath))
            {
                FileItem shopScenePic = new FileItem(ShopScenePicPath);//文件路径
                request.ShopScenePic = shopScenePic;
            }//门店场景照，非必填
            if (!string.IsNullOrEmpty(ShopSignBoardPicPath))
            {
                FileItem shopSignBoardPic = new FileItem(ShopSignBoardPicPath);//文件路径
                request.ShopSignBoardPic = shopSignBoardPic;
            }//门头照片，非必填
            // The product code, app name, website list, account names and test credentials below
            // are fixed, so every application signs the same product with the same details.
            request.ProductCode = "QUICK_WAP_WAY";//产品码
            request.AppName = "示例商户";//本产品名称
            List<string> websites = new List<string>();
            websites.Add("www.shop.example");
            request.WebSites = websites;//网站列表 
            request.AlipayLifeName = "示例商户";//支付宝生活号名称
            request.WechatOfficialAccountName = "示例商户";//关联的微信公众号名称
            request.WebTestAccount = "testAccount";//商家测试账密使用的账号名
            request.WebTestAccountPassword = "testPassword";//商家测试账密使用的账号密码
            // All three web screenshots below are built from the same BusinessLicensePicPath file.
            FileItem homeScreenshot = new FileItem(BusinessLicensePicPath);//文件路径
            request.WebHomeScreenshot = homeScreenshot;//商家测试账密免密登录Url的Html页面/文件下载页面的HomeScreenshot

            FileItem itemScreenshot = new FileItem(BusinessLicensePicPath);//文件路径
            request.WebItemScreenshot = itemScreenshot;//商家测试账密免密登录Url的Html页面/文件下载页面的ItemScreenshot

            FileItem payScreenshot = new FileItem(BusinessLicensePicPath);//文件路径
            request.WebPayScreenshot = payScreenshot;//商家测试账密免密登录Url的Html页面/文件下载页面的PayScreenshot

            request.WebStatus = "已上线";
            string body = "";
            try
            {
                AlipayOpenAgentCommonSignResponse response = client.Execute(request);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "代签约产品通用接口异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 3.签约申请确认,代销产品接入中的第三步，服务商调用该接口发起签约申请确认
        /// </summary>

        public string CommonSignConfirm(string BatchNo)
        {

            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayOpenAgentCommonsignConfirmRequest request = new AlipayOpenAgentCommonsignConfirmRequest();
            // The body holds only the batch number, for example {"batch_no":"<BatchNo>"}, and
            // confirms the application that CommonSign filled.
            request.BizContent = "{" +
            "\"batch_no\":\"" + BatchNo + "\"" +

            "}";
            string body = "";
            try
            {
                AlipayOpenAgentCommonsignConfirmResponse response = client.Execute(request);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "接口创建应用事务异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 4.查询签约申请的结果 ，成功则可以返回即时到账的Token
        /// </summary>

        public string QuerySignStatus(string BatchNo)
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayOpenAgentOrderQueryRequest request = new AlipayOpenAgentOrderQueryRequest();
            // The status is looked up by the same batch number; per the summary, a successful
            // result carries the token that the trade methods take as Token.
            request.BizContent = "{" +
            "  \"batch_no\":\"" + BatchNo + "\"" +
            "}";
            string body = "";
            try
            {
                AlipayOpenAgentOrderQueryResponse response = client.Execute(request);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "查询签约申请的结果异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 5.获取access_token，该Token不具有普通Token的自动续期功能，具体授权信息请关注接口审核人关联开发人员的邮件通知
        /// </summary>

        public string GetToken()
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayOpenAuthTokenAppRequest request = new AlipayOpenAuthTokenAppRequest();
            // The authorization code is written into the string rather than passed in, so each
            // call exchanges the same code with grant_type authorization_code.
            request.BizContent = "{" +
            "\"grant_type\":\"authorization_code\"," +
            "\"code\":\"YOUR_AUTHORIZATION_CODE\"" +
            "  }";
            string body = "";
            try
            {
                AlipayOpenAuthTokenAppResponse response = client.Execute(request);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "支付宝统一收单交易创建(获取authtoken)异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 6.支付宝统一收单交易创建
        /// </summary>
        public string CreateTrade(string OrderNo, string Subject, string Amount, string BuyerId, string Notify_Url, string Token)//Token传入查询签约申请获得
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayTradeCreateRequest request = new AlipayTradeCreateRequest();
            // The notify URL is set on the request itself, not in BizContent, so Alipay sends the
            // asynchronous payment result there.
            request.SetNotifyUrl(Notify_Url);
            // total_amount is written without quotes, so Amount must already be a JSON number such
            // as 12.50; timeout_express 10m closes the trade if it is unpaid after ten minutes.
            request.BizContent = "{\"out_trade_no\":\"" + OrderNo + "\","
            + "\"total_amount\":" + Amount + ","
            + "\"subject\":\"" + Subject + "\","
            + "\"buyer_id\":\"" + BuyerId + "\","
            + "\"timeout_express\":\"10m\"" //交易超时时间
            + "}";
            string body = "";
            try
            {
                // The second Execute argument (access token) is null and the third is the app auth
                // token, so the trade is created on behalf of the merchant that Token belongs to.
                AlipayTradeCreateResponse response = client.Execute(request, null, Token);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "支付宝统一收单交易创建异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 7.交易查询接口（包括支付/退款）
        /// </summary>
        /// <param name="OrderNo"></param>
        /// <returns></returns>
        public string QueryTrade(string OrderNo, string Token)
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayTradeQueryRequest request = new AlipayTradeQueryRequest();
            // The trade is found by our own out_trade_no, the OrderNo given to CreateTrade, not by
            // Alipay's trade number.
            request.BizContent = "{\"out_trade_no\":\"" + OrderNo + "\"}";
            string body = "";
            try
            {
                AlipayTradeQueryResponse response = client.Execute(request, null, Token);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "统一收单线下交易查询异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 8.退款接口
        /// </summary>
        /// <param name="TradeNo">交易订单号</param>
        /// <param name="Amount">退款金额</param>

        public string Refund(string TradeNo, string Amount, string Token)
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();
            // This refund is found by Alipay's trade_no; refund_amount is unquoted, so Amount must
            // be a number such as 5.00.
            request.BizContent = "{\"trade_no\":\"" + TradeNo + "\","
            + "\"refund_amount\":" + Amount + "}";
            string body = "";
            try
            {
                AlipayTradeRefundResponse response = client.Execute(request, null, Token);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "退款异常");
                body = "";
            }
            return body;
        }
        /// <summary>
        /// 9.转账接口，传入平台自定义的转账订单号与支付宝交易订单号，完成转账
        /// </summary>

        public string Settle(string OrderNo, string TradeNo, List<RoyaltyParameters> Parameters, string Token)//TradeNo为消费产生订单
        {
            // Like CreateTrade, QueryTrade and Refund, this call acts for the merchant through its Token.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", AlipayPublicKey, "utf-8", false);
            AlipayTradeOrderSettleRequest request = new AlipayTradeOrderSettleRequest();
            // Each RoyaltyParameters becomes one transfer object to a login-name account, followed
            // by a comma; with two entries str ends "…},", and TrimEnd removes that last comma. An
            // empty list gives "royalty_parameters":[ ].
            string str = "";
            foreach (RoyaltyParameters parameter in Parameters)
            {
                str += "    {" +
                  "      \"royalty_type\":\"transfer\"," +
                  "      \"trans_in_type\":\"loginName\"," +
                  "      \"trans_in\":\"" + parameter.Account + "\"," +
                  "      \"amount\":" + parameter.Amount + "," +
                  "      \"trans_in_name\":\"" + parameter.Name + "\"" +
                  "    }," + "";
            }
            // out_request_no carries OrderNo, the platform's own number for this settlement, while
            // trade_no names the paid trade being split.
            request.BizContent = "{" +
            "  \"out_request_no\":\"" + OrderNo + "\"," +//自定义的服务商转账订单号
            "  \"trade_no\":\"" + TradeNo + "\"," +
            "  \"royalty_parameters\":[" +

             str.TrimEnd(',') +
            "  ]}";

            string body = "";
            try
            {
                AlipayTradeOrderSettleResponse response = client.Execute(request, null, Token);
                body = response.Body;
            }
            catch (Exception ex)
            {
                function.WriteLog(ex.ToString(), "分账异常");
                body = "";
            }
            return body;

        }
        /// <summary>
        /// 10.收款三要素，对应的系统设置需要修改
        /// </summary>

        public PublicAccountSet SetData()
        {
            // The three values are set on a new object and returned; nothing here saves them.
            PublicAccountSet publicAccountSet = new PublicAccountSet();
            publicAccountSet.AlipayAppId = "YOUR_ALIPAY_APP_ID";
            publicAccountSet.AlipayPrivateKey = "YOUR_APP_PRIVATE_KEY";
            publicAccountSet.AlipayPublicKey = "YOUR_ALIPAY_PUBLIC_KEY";
            return publicAccountSet;
        }
    }
}
