/*
 * Dispatches a sync job received as a JobMqMsg to the helper named inside its OrderString, then
 * reports the outcome. An OrderString of the form Ap:<name>:Sycn selects a helper whose Start
 * returns a status string. A non-empty result is written onto the job and published to the
 * PublicBack queue through RabbitMQClient. An empty result instead sends the serialized job to the
 * Redis list BsPopWaitList. The class is a singleton reached through Instance.
 */
using Library;
using LitJson;
using Microsoft.Extensions.Hosting;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MySystem
{
    public class ReceiveTaskService
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static readonly ReceiveTaskService Instance = new ReceiveTaskService();

        private ReceiveTaskService()
        {

        }

        /// <summary>
        /// Runs on the caller's thread. Every exception is caught and logged rather than thrown
        /// back, including one from a null OrderString.
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            string err = "";
            try
            {
                var keyString = jobInfo.OrderString;

                var ResultStr = "";

                // Both the prefix and the suffix must match. Anything else skips the switch and
                // leaves ResultStr empty, so the job goes to BsPopWaitList.
                if (keyString.StartsWith("Ap:") && keyString.EndsWith(":Sycn"))
                {
                    // Example: "Ap:Users:Sycn" splits into ["Ap", "Users", "Sycn"], so ObjStr is
                    // "Users" and UsersHelper runs. With extra colons, only the second segment is
                    // used.
                    var OrderStringArr = keyString.Split(':');
                    var ObjStr = OrderStringArr[1];

                    // Matching is exact and case-sensitive. An unlisted name falls to default and
                    // leaves ResultStr empty.
                    switch (ObjStr)
                    {
                        case "MsgPersonal":
                            ResultStr = MsgPersonalHelper.Instance.Start();
                            break;
                        case "MsgPlacardRead":
                            ResultStr = MsgPlacardReadHelper.Instance.Start();
                            break;
                        case "ConsumerOpenIds":
                            ResultStr = ConsumerOpenIdsHelper.Instance.Start();
                            break;
                        case "Consumers":
                            ResultStr = ConsumersHelper.Instance.Start();
                            break;
                        case "ConsumerOrders":
                            ResultStr = ConsumerOrdersHelper.Instance.Start();
                            break;
                        case "MachineApply":
                            ResultStr = MachineApplyHelper.Instance.Start();
                            break;
                        case "MerchantParamSet":
                            ResultStr = MerchantParamSetHelper.Instance.Start();
                            break;
                        case "OrderProduct":
                            ResultStr = OrderProductHelper.Instance.Start();
                            break;
                        case "Orders":
                            ResultStr = OrdersHelper.Instance.Start();
                            break;
                        case "PosMachines":
                            ResultStr = PosMachinesHelper.Instance.Start();
                            break;
                        case "Products":
                            ResultStr = ProductsHelper.Instance.Start();
                            break;
                        case "TeamApply":
                            ResultStr = TeamApplyHelper.Instance.Start();
                            break;
                        case "TeamOfferApply":
                            ResultStr = TeamOfferApplyHelper.Instance.Start();
                            break;
                        case "UserAddress":
                            ResultStr = UserAddressHelper.Instance.Start();
                            break;
                        case "Users":
                            ResultStr = UsersHelper.Instance.Start();
                            break;
                        case "StoreChangeHistory":
                            ResultStr = StoreChangeHistoryHelper.Instance.Start();
                            break;
                        case "StoreStockChange":
                            ResultStr = StoreStockChangeHelper.Instance.Start();
                            break;
                        case "UserBack":
                            ResultStr = UserBackHelper.Instance.Start();
                            break;
                        case "UserCashRecord":
                            ResultStr = UserCashRecordHelper.Instance.Start();
                            break;
                        case "UserLoginRecord":
                            ResultStr = UserLoginRecordHelper.Instance.Start();
                            break;
                        case "UserStoreChange":
                            ResultStr = UserStoreChangeHelper.Instance.Start();
                            break;
                        case "UserMachineData":
                            ResultStr = UserMachineDataHelper.Instance.Start();
                            break;
                        default:

                            break;
                    }
                }

                // An empty result covers three cases: an unknown name, a mismatched OrderString,
                // or a helper that returned an empty string. For the helpers in
                // RunningBigDataLogService, that last case means the queue was empty on the first
                // pop.
                if (!string.IsNullOrEmpty(ResultStr))
                {
                    // Only the exact text "success" counts as done (Status 1). Any other text,
                    // such as a helper's error notice, gives Status 0 and becomes Msg.
                    jobInfo.Status = ResultStr == "success" ? 1 : 0;
                    jobInfo.Msg = ResultStr == "success" ? "执行完成" : ResultStr;
                    RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
                }
                else
                {
                    // The job is serialized with Status and Msg left as they arrived.
                    RedisDbconn.Instance.AddList("BsPopWaitList", JsonConvert.SerializeObject(jobInfo));
                }
               
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(err))
                {
                    var dict = new Dictionary<string, string>();

                    dict.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dict.Add("ErrMsg", ex.ToString());

                    function.WriteLog(JsonConvert.SerializeObject(dict), "public_err");
                }
                else
                {
                    // After an exception the job is neither published to PublicBack nor added to
                    // BsPopWaitList; only this public_service log entry remains.
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
                }
            }
        }
    }
}
