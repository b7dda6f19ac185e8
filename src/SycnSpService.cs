/*
 * Handles a job whose order string has the form "Sp:<Kind>:SpServer". "Sp:Merchant:SpServer" gives
 * Kind "Merchant", which is passed to dosomething. Other strings are ignored, and any exception,
 * including one from a null order string, is logged.
 */
using System;
using Library;
using LitJson;

using Microsoft.AspNetCore.Mvc.Filters;
using MySystem.SpModels;
using MySystem.PxcModels;

namespace MySystem
{
    public class SycnSpService
    {
        public static readonly SycnSpService Instance = new SycnSpService();
        private SycnSpService() { }

        public void Start(JobMqMsg jobInfo)
        {
            try
            {
                string OrderString = jobInfo.OrderString;
                if (OrderString.StartsWith("Sp:") && OrderString.EndsWith(":SpServer"))
                {
                    string Kind = OrderString.Split(':')[1];

                    dosomething(Kind);
                }
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + "\r\n" + ex.ToString(), "同步SP数据到MAIN异常");
            }



        }

        public void dosomething(string Kind)
        {

        }
    }

}
