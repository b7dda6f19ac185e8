using System.Xml.Serialization;

namespace Aop.Api.Response
{
    /// <summary>
    /// AlipayOpenAgentCommonsignConfirmResponse.
    /// </summary>
    public class AlipayOpenAgentCommonsignConfirmResponse : AopResponse
    {
        /// <summary>
        /// 本次请求生成的唯一单号
        /// </summary>
        [XmlElement("order_no")]
        public string OrderNo { get; set; }

    }
}
