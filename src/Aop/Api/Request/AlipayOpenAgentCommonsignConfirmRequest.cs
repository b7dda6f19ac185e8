/*
 * Holds the parameters for one call to the alipay.open.agent.commonsign.confirm API, whose reply
 * is read into AlipayOpenAgentCommonsignConfirmResponse. BizContent and any extra text parameters
 * are merged into a single map by GetParameters. The other settings are stored by setters and
 * handed back by getters: the encryption flag, notify and return URLs, terminal data, product
 * code, version and business model. None of them changes what GetParameters returns.
 */
using System;
using System.Collections.Generic;
using Aop.Api.Response;

namespace Aop.Api.Request
{
    /// <summary>
    /// alipay.open.agent.commonsign.confirm
    /// </summary>
    public class AlipayOpenAgentCommonsignConfirmRequest : IAopRequest<AlipayOpenAgentCommonsignConfirmResponse>
    {
        /// <summary>
        /// 代扣签约确认接口
        /// </summary>
        public string BizContent { get; set; }

        #region IAopRequest Members
        
        /// <summary>
        /// Starts false, so a request is unencrypted unless SetNeedEncrypt(true) is called.
        /// </summary>
        private bool needEncrypt = false;
        
        
        public void SetNeedEncrypt(bool needEncrypt){
            this.needEncrypt = needEncrypt;
        }

        public bool GetNeedEncrypt(){
            return this.needEncrypt;
        }
        
        private String notifyUrl;

        public void SetNotifyUrl(String notifyUrl) {
            this.notifyUrl = notifyUrl;
        }

        public String GetNotifyUrl() {
            return this.notifyUrl;
        }

        private String returnUrl;

        public void SetReturnUrl(String returnUrl) {
            this.returnUrl = returnUrl;
        }

        public String GetReturnUrl() {
            return this.returnUrl;
        }

	    private string terminalType;

	    public void SetTerminalType(string terminalType) {
	    	this.terminalType = terminalType;
	    }

	    public string GetTerminalType() {
	        return this.terminalType;
	    }

	    private string terminalInfo;

	    public void SetTerminalInfo(string terminalInfo) {
	    	this.terminalInfo = terminalInfo;
	    }

	    public string GetTerminalInfo() {
	        return this.terminalInfo;
	    }

	    private string prodCode;

	    public void SetProdCode(string prodCode) {
	    	this.prodCode = prodCode;
	    }

	    public string GetProdCode() {
	        return this.prodCode;
	    }

        public string GetApiName()
        {
            return "alipay.open.agent.commonsign.confirm";
        }

        /// <summary>
        /// Defaults to "1.0"; SetApiVersion replaces it for this instance only.
        /// </summary>
        private string apiVersion = "1.0";
 
        public void SetApiVersion(string apiVersion){
            this.apiVersion = apiVersion;   
        }

        public string GetApiVersion(){
            return this.apiVersion;
        }

        
        /// <summary>
        /// Stays null until the first PutOtherTextParam call, so requests without extra parameters
        /// never allocate it.
        /// </summary>
        private Dictionary<string, string> udfParams; //add user-defined text parameters

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same key is put twice, so each extra key
        /// can be added only once per request.
        /// </summary>
        public void PutOtherTextParam(string key, string value) {
            if (this.udfParams == null) {
                this.udfParams = new Dictionary<string, string>();
            }
            this.udfParams.Add(key, value);
        }

        /// <summary>
        /// Builds a new AopDictionary on every call: biz_content first, then each extra parameter
        /// in the dictionary's enumeration order. A null udfParams adds nothing, leaving just
        /// biz_content.
        /// </summary>
        public IDictionary<string, string> GetParameters(){
            AopDictionary parameters = new AopDictionary();
            parameters.Add("biz_content", this.BizContent);
            if (udfParams != null) { 
            	foreach(string key in udfParams.Keys){
                	parameters.Add(key, this.udfParams[key]);
                }
			}

            return parameters;
        }

        #endregion



        #region IAopObject Members

        /// <summary>
        /// Only stored and returned here; GetParameters does not read it, so biz_content comes
        /// solely from BizContent.
        /// </summary>
        private AopObject bizModel;

        public AopObject GetBizModel() {
            return this.bizModel;
        }

        public void SetBizModel(AopObject bizModel) {
            this.bizModel = bizModel;
        }

        #endregion

    }
}
