// Stand-in for the Alipay open-platform SDK (Aop.Api, AlipaySDKNet), which no registry here serves: only
// the members that src/AlipayFunction.cs and src/Aop/Api call. Nothing goes to Alipay. Each request is
// answered at once in the service's response shape, {"<api_name>_response":{"code":...,...}}, unsigned,
// as a service that has taken no money would answer: trades unpaid, refunds and settlements refused,
// merchant signings still under review. Only a test's own call to DefaultAopClient.NextAnswers sets
// another answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Aop.Api
{
    /// <summary>
    /// A client of the open platform.
    /// </summary>
    public interface IAopClient
    {
        T Execute<T>(IAopRequest<T> request) where T : AopResponse, new();

        T Execute<T>(IAopRequest<T> request, string accessToken, string appAuthToken) where T : AopResponse, new();
    }

    /// <summary>
    /// One call of the open platform, answered by the response class T.
    /// </summary>
    public interface IAopRequest<T> where T : AopResponse
    {
        string GetApiName();

        IDictionary<string, string> GetParameters();
    }

    /// <summary>
    /// The text parameters of a request, by name. The request classes in src/Aop/Api reach it from
    /// namespace Aop.Api.Request without a using, so it lives here in Aop.Api.
    /// </summary>
    public class AopDictionary : Dictionary<string, string>
    {
    }

    /// <summary>
    /// A business model that a request can carry instead of its biz_content text.
    /// </summary>
    public abstract class AopObject
    {
    }

    /// <summary>
    /// The answer to a call: Body is the whole JSON text; Code is "10000" when the call was carried out.
    /// </summary>
    public abstract class AopResponse
    {
        public string Code { get; set; }

        public string Msg { get; set; }

        public string SubCode { get; set; }

        public string SubMsg { get; set; }

        public string Body { get; set; }
    }

    /// <summary>
    /// Answers each request locally; the gateway address, app id and keys are not needed for that.
    /// </summary>
    public class DefaultAopClient : IAopClient
    {
        /// <summary>
        /// Answers a test sets, by API name (e.g. "alipay.trade.refund"): the inner JSON object that the
        /// next request of that name gets instead of the stand-in's own answer. Each is used once.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> NextAnswers = new ConcurrentDictionary<string, string>();

        public DefaultAopClient(string serverUrl, string appId, string privateKeyPem, string format, string version, string signType, string alipayPublicKey, string charset, bool keyFromFile)
        {
        }

        public T Execute<T>(IAopRequest<T> request) where T : AopResponse, new()
        {
            return Execute(request, null, null);
        }

        public T Execute<T>(IAopRequest<T> request, string accessToken, string appAuthToken) where T : AopResponse, new()
        {
            string api = request.GetApiName();
            JObject answer = NextAnswers.TryRemove(api, out string set) ? JObject.Parse(set) : Answer(api, BizContent(request));
            return new T
            {
                Code = (string)answer["code"],
                Msg = (string)answer["msg"],
                SubCode = (string)answer["sub_code"],
                SubMsg = (string)answer["sub_msg"],
                Body = new JObject { [api.Replace('.', '_') + "_response"] = answer }.ToString(Newtonsoft.Json.Formatting.None)
            };
        }

        /// <summary>
        /// The request's biz_content as JSON; empty when it has none or it is not valid JSON.
        /// </summary>
        private static JObject BizContent<T>(IAopRequest<T> request) where T : AopResponse
        {
            try
            {
                return request.GetParameters().TryGetValue("biz_content", out string text) && text != null ? JObject.Parse(text) : new JObject();
            }
            catch (Exception)
            {
                return new JObject();
            }
        }

        /// <summary>
        /// The stand-in's own answer to each API that AlipayFunction calls.
        /// </summary>
        private static JObject Answer(string api, JObject biz)
        {
            JObject done = new JObject { ["code"] = "10000", ["msg"] = "Success" };
            switch (api)
            {
                case "alipay.open.agent.create":
                    done["batch_no"] = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    done["batch_status"] = "init";
                    return done;
                case "alipay.open.agent.common.sign":
                    return done;
                case "alipay.open.agent.commonsign.confirm":
                    done["order_no"] = biz["batch_no"];
                    return done;
                case "alipay.open.agent.order.query":
                    done["order_status"] = "MERCHANT_AUDITING";
                    return done;
                case "alipay.trade.create":
                    done["out_trade_no"] = biz["out_trade_no"];
                    done["trade_no"] = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    return done;
                case "alipay.trade.query":
                    done["out_trade_no"] = biz["out_trade_no"];
                    done["trade_status"] = "WAIT_BUYER_PAY";
                    return done;
            }
            // Authorising, refunding and settling need a trade or a grant that never happened here.
            return new JObject { ["code"] = "40004", ["msg"] = "Business Failed", ["sub_code"] = "ACQ.TRADE_NOT_PAID", ["sub_msg"] = "stand-in: nothing was paid or granted, so " + api + " is refused" };
        }
    }
}
