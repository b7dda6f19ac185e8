// Stand-in for the Alipay open-platform SDK (Aop.Api.Request and Aop.Api.Response): the request and
// response classes AlipayFunction builds, with only the members it sets. The response classes hold
// nothing beyond AopResponse, since AlipayFunction reads only Body.
using System.Collections.Generic;
using Aop.Api.Response;
using Aop.Api.Util;

namespace Aop.Api.Request
{
    /// <summary>
    /// A request whose content is the biz_content JSON text.
    /// </summary>
    public abstract class AopBizRequest<T> : IAopRequest<T> where T : AopResponse
    {
        /// <summary>
        /// BizContent is sent exactly as set; the stub client parses it as JSON and treats text
        /// that does not parse as an empty object.
        /// </summary>
        public string BizContent { get; set; }

        private string notifyUrl;

        /// <summary>
        /// The URL is stored but never read, so it is never sent; the real SDK sends it as
        /// notify_url.
        /// </summary>
        public void SetNotifyUrl(string notifyUrl)
        {
            this.notifyUrl = notifyUrl;
        }

        public abstract string GetApiName();

        public IDictionary<string, string> GetParameters()
        {
            AopDictionary parameters = new AopDictionary();
            // A null BizContent is still added here, because AopDictionary is a plain Dictionary
            // in this stub; the real AopDictionary skips null or empty values.
            parameters.Add("biz_content", BizContent);
            return parameters;
        }
    }

    public class AlipayOpenAgentCreateRequest : AopBizRequest<AlipayOpenAgentCreateResponse>
    {
        public override string GetApiName() { return "alipay.open.agent.create"; }
    }

    public class AlipayOpenAgentOrderQueryRequest : AopBizRequest<AlipayOpenAgentOrderQueryResponse>
    {
        public override string GetApiName() { return "alipay.open.agent.order.query"; }
    }

    public class AlipayOpenAuthTokenAppRequest : AopBizRequest<AlipayOpenAuthTokenAppResponse>
    {
        public override string GetApiName() { return "alipay.open.auth.token.app"; }
    }

    public class AlipayTradeCreateRequest : AopBizRequest<AlipayTradeCreateResponse>
    {
        public override string GetApiName() { return "alipay.trade.create"; }
    }

    public class AlipayTradeQueryRequest : AopBizRequest<AlipayTradeQueryResponse>
    {
        public override string GetApiName() { return "alipay.trade.query"; }
    }

    public class AlipayTradeRefundRequest : AopBizRequest<AlipayTradeRefundResponse>
    {
        public override string GetApiName() { return "alipay.trade.refund"; }
    }

    public class AlipayTradeOrderSettleRequest : AopBizRequest<AlipayTradeOrderSettleResponse>
    {
        public override string GetApiName() { return "alipay.trade.order.settle"; }
    }

    /// <summary>
    /// The signing upload: its fields and files go as separate parameters, not as biz_content.
    /// </summary>
    public class AlipayOpenAgentCommonSignRequest : IAopRequest<AlipayOpenAgentCommonSignResponse>
    {
        public string BatchNo { get; set; }
        public string MccCode { get; set; }
        public FileItem SpecialLicensePic { get; set; }
        public string BusinessLicenseNo { get; set; }
        public FileItem BusinessLicensePic { get; set; }
        public FileItem BusinessLicenseAuthPic { get; set; }
        public bool LongTerm { get; set; }
        public string DateLimitation { get; set; }
        public FileItem ShopScenePic { get; set; }
        public FileItem ShopSignBoardPic { get; set; }
        public string ProductCode { get; set; }
        public string AppName { get; set; }
        public List<string> WebSites { get; set; }
        public string AlipayLifeName { get; set; }
        public string WechatOfficialAccountName { get; set; }
        public string WebTestAccount { get; set; }
        public string WebTestAccountPassword { get; set; }
        public FileItem WebHomeScreenshot { get; set; }
        public FileItem WebItemScreenshot { get; set; }
        public FileItem WebPayScreenshot { get; set; }
        public string WebStatus { get; set; }

        public string GetApiName() { return "alipay.open.agent.common.sign"; }

        /// <summary>
        /// Only batch_no and mcc_code are returned. The other fields and files are never passed on,
        /// whereas the real request sends them as parameters and file parameters.
        /// </summary>
        public IDictionary<string, string> GetParameters()
        {
            AopDictionary parameters = new AopDictionary();
            parameters.Add("batch_no", BatchNo);
            parameters.Add("mcc_code", MccCode);
            return parameters;
        }
    }
}

namespace Aop.Api.Response
{
    public class AlipayOpenAgentCreateResponse : AopResponse { }

    public class AlipayOpenAgentOrderQueryResponse : AopResponse { }

    public class AlipayOpenAuthTokenAppResponse : AopResponse { }

    public class AlipayTradeCreateResponse : AopResponse { }

    public class AlipayTradeQueryResponse : AopResponse { }

    public class AlipayTradeRefundResponse : AopResponse { }

    public class AlipayTradeOrderSettleResponse : AopResponse { }
}
