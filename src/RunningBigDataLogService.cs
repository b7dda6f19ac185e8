/*
 * Drains Redis queues of entity records into the database, one helper per entity type, each
 * returning the status string that ReceiveTaskService acts on. Start pops records until the queue
 * is empty. Each record updates the row with the same Id or is added as new, and changes are saved
 * once a pop returns nothing. The result is empty if nothing was popped and "success" once any
 * record was handled. After any exception it is an error notice, which a later success does not
 * overwrite.
 */
using Library;
using Microsoft.Extensions.Hosting;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace MySystem
{
    #region MsgPersonalHelper
    public class MsgPersonalHelper
    {
        public static readonly MsgPersonalHelper Instance = new MsgPersonalHelper();

        private MsgPersonalHelper()
        {

        }

        public string Start()
        {
            var itrue = true;
            var db = new WebCMSEntities();
            var successPopStr = "";
            var index = 0;
            while (itrue)
            {
                var PopData = new MsgPersonal();
                bool popFailed = true;
                try
                {


                    // popFailed becomes false only once the pop itself has returned, whether or
                    // not a record came back.
                    PopData = RedisDbconn.Instance.RPop<MsgPersonal>("MsgPersonalQueue");
                    popFailed = false;

                    if (PopData != null)
                    {
                        var Info = db.MsgPersonal.Where(m => m.Id == PopData.Id).FirstOrDefault();

                        if (Info != null)
                        {
                            // SetValues copies every property of the popped record onto the
                            // tracked row, so the queued data replaces the stored values.
                            db.Entry(Info).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.MsgPersonal.Add(PopData);
                        }

                        if (index >= 20)
                        {
                            index = 0;
                            db.SaveChanges();
                        }

                        if (string.IsNullOrEmpty(successPopStr)) successPopStr = "success";

                    }
                    else
                    {
                        // Pending adds and updates are written here, when the queue runs dry. If
                        // this save fails, the catch below ends the loop because PopData is null.
                        db.SaveChanges();

                        itrue = false;
                    }
                }
                catch (Exception ex)
                {
                    var errMsg = new ErrorMsg();
                    errMsg.Obj = PopData;
                    errMsg.Time = DateTime.Now;
                    errMsg.ErrorContent = ex.ToString();


                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:MsgPersonal:Error");

                    successPopStr = "有异常，请查看Pop:MsgPersonal:Error队列";
                    // A failed pop stops the loop. An error on a popped record is logged together
                    // with that record, and the loop moves on to the next one.
                    if (popFailed || PopData == null) itrue = false;
                }

            }

            db.Dispose();

            return successPopStr;

        }
    }
    #endregion





    #region MsgPlacardReadHelper
    public class MsgPlacardReadHelper
    {
        public static readonly MsgPlacardReadHelper Instance = new MsgPlacardReadHelper();

        private MsgPlacardReadHelper()
        {

        }

        public string Start()
        {
            var itrue = true;
            // Uses the BsModels context and entity types rather than the MySystem.Models ones, and
            // pops from Pop:MsgPlacardRead.
            var db = new BsModels.WebCMSEntities();
            var successPopStr = "";
            var index = 0;
            while (itrue)
            {
                var PopData = new BsModels.MsgPlacardRead();
                bool popFailed = true;
                try
                {


                    PopData = RedisDbconn.Instance.RPop<BsModels.MsgPlacardRead>("Pop:MsgPlacardRead");
                    popFailed = false;

                    if (PopData != null)
                    {
                        var Info = db.MsgPlacardRead.Where(m => m.Id == PopData.Id).FirstOrDefault();

                        if (Info != null)
                        {
                            db.Entry(Info).CurrentValues.SetValues(PopData);
                        }
                        else
                        {
                            db.MsgPlacardRead.Add(PopData);
                        }

                        if (index >= 20)
                        {
                            index = 0;
                            db.SaveChanges();
                        }

                        if (string.IsNullOrEmpty(successPopStr)) successPopStr = "success";

                    }
                    else
                    {
                        db.SaveChanges();

                        itrue = false;
                    }
                }
                catch (Exception ex)
                {
                    var errMsg = new ErrorMsg();
                    errMsg.Obj = PopData;
                    errMsg.Time = DateTime.Now;
                    errMsg.ErrorContent = ex.ToString();


                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "Pop:MsgPlacardRead:Error");

                    successPopStr = "有异常，请查看Pop:MsgPlacardRead:Error队列";
                    // Same stop rule as above: only a failed pop or a null record ends the loop.
                    if (popFailed || PopData == null) itrue = false;
                }

            }

            db.Dispose();

            return successPopStr;
        }
    }
    #endregion

}
