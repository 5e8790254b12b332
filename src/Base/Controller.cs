using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;
using ClosedXML.Excel;
using Microsoft.AspNet.Identity;
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Entities.Helpers;
using MIROLIX.Flux.Windows;

namespace MIROLIX.Core.Web.Base
{
    /// <summary>
    /// Base of the site's controllers: process identity, database access, event log, the
    /// signed-in user's companies, the JSON and Excel answers, and the access log of every action
    /// that a signed-in user opens.
    /// </summary>
    public class Controller : System.Web.Mvc.Controller
    {
        protected Log _bssLog = new Log();
        private List<CoreCompany> userCompanies;

        public int ProcessId { get; set; }
        public string ProcessName { get; set; }
        public WindowsDatabaseAccess dba { get; set; }
        public Result Result { get; set; }
        public Log Log { get { return _bssLog; } }

        /// <summary>
        /// The event log goes to the database when the Web.config setting EventLogArea is true.
        /// </summary>
        public bool EventLogArea
        {
            get { return string.Equals(ConfigurationManager.AppSettings["EventLogArea"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        public bool TransactionScopeEnabled
        {
            get { return string.Equals(ConfigurationManager.AppSettings["TransactionScopeEnabled"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The companies of the signed-in user.
        /// </summary>
        public List<CoreCompany> UserCompanies
        {
            get
            {
                if (userCompanies == null && User != null && User.Identity.IsAuthenticated)
                {
                    userCompanies = new List<CoreCompany>();
                    Company bssCompany = new Company();
                    DataTable dt = bssCompany.SelectByUserNameDataTable(User.Identity.Name);
                    if (dt != null)
                    {
                        foreach (DataRow dr in dt.Rows)
                            userCompanies.Add(new CoreCompany { IdCompany = dr["IdCompany"].ToString(), Name = dr["Name"].ToString(), Rut = dr["Rut"].ToString() });
                    }
                }
                return userCompanies;
            }
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The view is found by the action's own name, whatever the case of the URL ("index"),
            // since the views' file system is case-sensitive here.
            string actionName = ((ReflectedActionDescriptor)filterContext.ActionDescriptor).MethodInfo.Name;
            RouteData.Values["action"] = actionName;
            if (User != null && User.Identity.IsAuthenticated)
            {
                Users bssUsers = new Users();
                bssUsers.InsertUserLog(User.Identity.GetUserId(), Convert.ToString(RouteData.DataTokens["area"]),
                    filterContext.ActionDescriptor.ControllerDescriptor.ControllerName, actionName);
                if (bssUsers.Result.HasError)
                    Log.WriteLog(Flux.EventType.Error, "Controller.OnActionExecuting()", bssUsers.Result.Exception);
            }
            base.OnActionExecuting(filterContext);
        }

        /// <summary>
        /// The JSON answer of the Ajax actions: HasError, the message (the exception's when there
        /// is one) and the record's id.
        /// </summary>
        public string SerialiceResult(Exception exception, string message, string id)
        {
            return Flux.Core.SerializeObjectToJSON(new
            {
                HasError = exception != null,
                Message = exception != null ? exception.Message : message,
                Id = id
            });
        }

        /// <summary>
        /// An Excel workbook with a sheet for each table of the set.
        /// </summary>
        public MemoryStream CreateExcelFromDs(DataSet ds)
        {
            MemoryStream stream = new MemoryStream();
            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (DataTable table in ds.Tables)
                    workbook.Worksheets.Add(table, string.IsNullOrEmpty(table.TableName) ? "Hoja" + (workbook.Worksheets.Count + 1) : table.TableName);
                workbook.SaveAs(stream);
            }
            return stream;
        }

        public void SetResultErrorMessage(string message)
        {
            TempData["ResultErrorMessage"] = message;
        }

        public void SetResultSuccessMessage(string message)
        {
            TempData["ResultSuccessMessage"] = message;
        }

        public void SetCookie(string name, string value)
        {
            Response.Cookies.Add(new HttpCookie(name, HttpUtility.UrlEncode(value)) { HttpOnly = true });
        }
    }
}
