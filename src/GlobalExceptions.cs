/*
 * Implements an MVC exception filter that writes each unhandled exception's message and stack
 * trace, prefixed with the current time, to the "Global全局异常处理日志" log.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Library;
using LitJson;
using Newtonsoft.Json;
using System;


namespace MySystem
{
    #region 异常处理
    /// <summary>
    /// 异常处理
    /// </summary>
    public class GlobalExceptions : IExceptionFilter
    {
        /// <summary>
        /// ExceptionHandled is never set, so after logging the exception keeps moving through the
        /// normal error pipeline.
        /// </summary>
        public void OnException(ExceptionContext context)
        {
            string log_0 = context.Exception.Message;
            string log_1 = context.Exception.StackTrace;

            //记录日志
            function.WriteLog(DateTime.Now.ToString() + "\r\n" + log_0 + "\r\n" + log_1, "Global全局异常处理日志");
        }
    }
    #endregion
}
