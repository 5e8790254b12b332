/*
 * Manages permissions through the AspNetRoles business object. Index loads every role into ViewBag
 * for the view. Three POST actions insert, update or delete one role and return the string built
 * by SerialiceResult. ExportToExcel sends the roles as an .xlsx download. Each action creates its
 * own AspNetRoles and checks its Result after the call; the only state shared across actions is
 * the two string fields.
 */
using System;
using System.Data;
using System.IO;
using System.Web.Mvc;
using MIROLIX.Core.Business;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Flux;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// The class-level attribute applies to every action, and each action also names its own role;
    /// ExportToExcel reuses the index role.
    /// </summary>
    [CustomAuthorizeUser]
    public class PermissionController : AreaBaseController
    {
        private string processName = "PermissionController";
        /// <summary>
        /// Used as the export file-name prefix and in the log labels of ExportToExcel.
        /// </summary>
        string textMessage = "el permiso";

        // GET: Permission
        [CustomAuthorizeUser(Roles = "core_permission_index")]
        public ActionResult Index()
        {
            AspNetRoles bssRoles = new AspNetRoles();
            DataTable dtbRoles = bssRoles.SelectAll();
            ViewBag.Roles = dtbRoles;

            return View();
        }

        /// <summary>
        /// The write actions accept only POST requests carrying an anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_permission_insertajax")]
        public string InsertAjax(string Permission)
        {
            AspNetRoles bssRoles = new AspNetRoles();
            string Id = bssRoles.InsertOne(Permission);

            // On success the message and new Id are serialized; on error both are empty strings
            // and only Result.Exception is passed.
            if (!bssRoles.Result.HasError)
                return SerialiceResult(bssRoles.Result.Exception, "Registro guardado con éxito", Id);
            else
                return SerialiceResult(bssRoles.Result.Exception, "", "");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_permission_updateajax")]
        public string UpdateAjax(string PermissionId, string PermissionValue)
        {
            AspNetRoles bssRoles = new AspNetRoles();
            bssRoles.UpdateOne(PermissionId, PermissionValue);

            // Echoes the caller's PermissionId on success, since UpdateOne returns nothing here.
            if (!bssRoles.Result.HasError)
                return SerialiceResult(bssRoles.Result.Exception, "Registro guardado con éxito", PermissionId);
            else
                return SerialiceResult(bssRoles.Result.Exception, "", "");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_permission_deleteajax")]
        public string DeleteAjax(string Permission)
        {
            AspNetRoles bssRoles = new AspNetRoles();
            bssRoles.DeleteOne(Permission);

            if (!bssRoles.Result.HasError)
                return SerialiceResult(bssRoles.Result.Exception, "Registro eliminado con éxito", Permission);
            else
                return SerialiceResult(bssRoles.Result.Exception, "", "");
        }

        [CustomAuthorizeUser(Roles = "core_permission_index")]
        public FileContentResult ExportToExcel()
        {
            AspNetRoles bssRoles = new AspNetRoles();
            DataSet dtsRoles = new DataSet();
            try
            {
                dtsRoles.Tables.Add(bssRoles.SelectAllFormatExcel());
                if (dtsRoles != null && dtsRoles.Tables.Count > 0)
                {
                    // The workbook is built from every table in the DataSet, here the single table
                    // from SelectAllFormatExcel.
                    MemoryStream stream = CreateExcelFromDs(dtsRoles);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // A new Guid keeps names distinct, giving something like "el permiso
                    // <guid>.xlsx".
                    string fileNameOut = this.textMessage + " " + Guid.NewGuid() + ".xlsx";

                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileNameOut + "\"");
                    return File(stream.ToArray(), contentType);
                }
                if (bssRoles.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Export Excel " + this.textMessage, bssRoles.Result.Exception);
                    ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception e)
            {
                // Any exception while building the file is logged under the same label as a data
                // error.
                this.Log.WriteLog(EventType.Error, "Export Excel " + this.textMessage, e);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            // Reached when no file was returned; the client receives a null result.
            return null;
        }

    }
}
