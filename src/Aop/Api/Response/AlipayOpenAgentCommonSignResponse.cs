using System.Xml.Serialization;

namespace Aop.Api.Response
{
    /// <summary>
    /// AlipayOpenAgentCommonSignResponse.
    /// </summary>
    public class AlipayOpenAgentCommonSignResponse : AopResponse
    {

    }
}
