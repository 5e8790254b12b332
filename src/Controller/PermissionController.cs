using System;
using System.Data;
using System.IO;
using System.Web.Mvc;
using MIROLIX.Core.Business;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Flux;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    [CustomAuthorizeUser]
    public class PermissionController : AreaBaseController
    {
        private string processName = "PermissionController";
        string textMessage = "el permiso";

        // GET: Permission
        [CustomAuthorizeUser(Roles = "core_permission_index")]
        public ActionResult Index()
        {
            AspNetRoles myClass = new AspNetRoles();
            DataTable dtbClass = myClass.SelectAll();
            ViewBag.Roles = dtbClass;

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_permission_insertajax")]
        public string InsertAjax(string Permission)
        {
            AspNetRoles myClass = new AspNetRoles();
            string Id = myClass.InsertOne(Permission);

            if (!myClass.Result.HasError)
                return SerialiceResult(myClass.Result.Exception, "Registro guardado con éxito", Id);
            else
                return SerialiceResult(myClass.Result.Exception, "", "");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_permission_updateajax")]
        public string UpdateAjax(string PermissionId, string PermissionValue)
        {
            AspNetRoles myClass = new AspNetRoles();
            myClass.UpdateOne(PermissionId, PermissionValue);

            if (!myClass.Result.HasError)
                return SerialiceResult(myClass.Result.Exception, "Registro guardado con éxito", PermissionId);
            else
                return SerialiceResult(myClass.Result.Exception, "", "");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_permission_deleteajax")]
        public string DeleteAjax(string Permission)
        {
            AspNetRoles myClass = new AspNetRoles();
            myClass.DeleteOne(Permission);

            if (!myClass.Result.HasError)
                return SerialiceResult(myClass.Result.Exception, "Registro eliminado con éxito", Permission);
            else
                return SerialiceResult(myClass.Result.Exception, "", "");
        }

        [CustomAuthorizeUser(Roles = "core_permission_index")]
        public FileContentResult ExportToExcel()
        {
            AspNetRoles myClass = new AspNetRoles();
            DataSet dtsClass = new DataSet();
            try
            {
                dtsClass.Tables.Add(myClass.SelectAllFormatExcel());
                if (dtsClass != null && dtsClass.Tables.Count > 0)
                {
                    MemoryStream stream = CreateExcelFromDs(dtsClass);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    string fileNameOut = this.textMessage + " " + Guid.NewGuid() + ".xlsx";

                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileNameOut + "\"");
                    return File(stream.ToArray(), contentType);
                }
                if (myClass.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Export Excel " + this.textMessage, myClass.Result.Exception);
                    ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception e)
            {
                this.Log.WriteLog(EventType.Error, "Export Excel " + this.textMessage, e);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            return null;
        }

    }
}
