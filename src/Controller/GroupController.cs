/*
 * Handles group administration in the Core area. It lists, creates, edits and deletes groups,
 * where each group has a name and a set of role IDs, and it exports the group list as an Excel
 * file. Each action creates a fresh Group or AspNetRoles business object, calls one data method,
 * then checks Result.HasError and Result.Exception to choose between a success message and an
 * error message. Every POST ends with a redirect to Index, and TempData carries the message across
 * that redirect. The GET Edit action reuses Index, so the list and the edit form share one view.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using AspNetRoles = MIROLIX.Core.Business.AspNetRoles;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// This class-level check covers every action, and each action also names the role it requires.
    /// </summary>
    [CustomAuthorizeUser]
    public class GroupController : AreaBaseController
    {
        private string processName = "GroupController";
        /// <summary>
        /// Used as the prefix of the exported file name and in log entries for the export.
        /// </summary>
        private string textMessage = "el grupo";
        [CustomAuthorizeUser(Roles = "core_group_index")]
        public ActionResult Index()
        {
            var business = new Group();

            var Data = business.SelectAll();

            // The business layer reports its outcome through its Result property, which is copied
            // to the controller's Result.
            Result = business.Result;

            // The Index view reads the group list from ViewBag.Groups. Edit depends on this when
            // it calls Index.
            ViewBag.Groups = Data;

            return View("Index");
        }

        [CustomAuthorizeUser(Roles = "core_group_create")]
        public ActionResult Create()
        {
            // The create form needs every role so the user can choose which roles make up the
            // group.
            var business = new AspNetRoles();

            var Data = business.SelectAll();

            Result = business.Result;

            // On failure the view is still rendered, with ViewBag.Roles set to whatever SelectAll
            // returned and the error text in TempData.
            if (business.Result.HasError)
            {
                TempData["ResultErrorMessage"] = business.Result.Exception.Message;
            }

            ViewBag.Roles = Data;

            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_group_create")]
        public ActionResult Create(string titleGroup, string[] rolesGroup)
        {
            // If no role is posted, rolesGroup binds as null, so a group with no roles is refused
            // before the business layer is called.
            if (rolesGroup == null)
            {
                TempData["ResultErrorMessage"] = "No se puede crear un grupo vacio";
                // TempData keeps the message through this redirect so that Index can show it.
                return RedirectToRoute(new { action = "Index", controller = "Group", area = "Core" });
            }
            var business = new Group();

            // The outcome comes back through business.Result, not through a return value.
            business.InsertOne(titleGroup, rolesGroup);

            Result = business.Result;

            if (business.Result.HasError)
            {                
                ViewBag.GroupName = titleGroup;
                ViewBag.RolesId = rolesGroup;             
                TempData["ResultErrorMessage"] = business.Result.Exception.Message;
                return RedirectToRoute(new { action = "Index", controller = "Group", area = "Core" });
            }

            //Hubo una inserción con existo
            TempData["ResultSuccessMessage"] = "El Registro fue agregado con éxito";
            return RedirectToRoute(new { action = "Index", controller = "Group", area = "Core" });
        }

        [CustomAuthorizeUser(Roles = "core_group_edit")]
        public ActionResult Edit(string Id)
        {
            //Carga la lista de Roles
            var businessR = new AspNetRoles();

            var dataR = businessR.SelectAll();
            
            Result = businessR.Result;

            ViewBag.Roles = dataR;

            //carga la información del Id
            var business = new Group();

            var Data = business.SelectOne(Id);
            
            if (!business.Result.HasError)
            {
                // Only the first row is used. If no row matches, the edit fields in ViewBag stay
                // unset.
                if (Data != null && Data.Rows.Count > 0)
                {                    
                    ViewBag.IdGroup = Data.Rows[0]["Id"];
                    ViewBag.GroupName = Data.Rows[0]["Name"];
                    // The RolesId column is placed in ViewBag.RolesName.
                    ViewBag.RolesName = Data.Rows[0]["RolesId"];                    
                }
            }
            else
            {
                TempData["ResultErrorMessage"] = business.Result.Exception.Message;
            }
            
            // Index is rendered with the edit fields already in ViewBag, so the group list and the
            // prefilled form appear on one page.
            return Index();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_group_edit")]
        public ActionResult Edit(string Id, string titleGroup, string[] rolesGroup)
        {
            // This is the same guard as in Create: an edit that removes every role is refused, and
            // nothing is updated.
            if (rolesGroup == null)
            {
                TempData["ResultErrorMessage"] = "No se puede dejar un grupo vacio";
                return RedirectToRoute(new { action = "Index", controller = "Group", area = "Core" });
            }
            
            var business = new Group();

            business.UpdateOne(Id, titleGroup, rolesGroup);

            Result = business.Result;

            if (business.Result.HasError)
            {                        
                ViewBag.IdGroup = Id;
                ViewBag.GroupName = titleGroup;
                ViewBag.RolesId = rolesGroup;                
                TempData["ResultErrorMessage"] = business.Result.Exception.Message;
                return RedirectToRoute(new { action = "Index", controller = "Group", area = "Core" });
            }

            //Hubo una modificación con existo
            TempData["ResultSuccessMessage"] = "El Registro fue actualizado con éxito";
            return RedirectToRoute(new { action = "Index", controller = "Group", area = "Core" });
        }

        /// <summary>
        /// Returns a serialized string to the caller instead of a view.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_group_deleteajax")]
        public string DeleteAjax(string Id)
        {
            var business = new Group();

            business.DeleteOne(Id);

            // On success the reply carries the message and the deleted Id. On failure both are
            // empty strings and the exception from Result is passed along.
            if (!business.Result.HasError)
                //Si la eliminación se realizó con exito
                return SerialiceResult(business.Result.Exception, "Registro eliminado con éxito", Id);
            //Hubo un error al eliminar el registro
            return SerialiceResult(business.Result.Exception, "", "");
        }

        [CustomAuthorizeUser(Roles = "core_group_index")]
        public FileContentResult ExportToExcel()
        {
            var business = new Group();
            //Descarga un archivo excel
            var ds = new DataSet();
            try
            {
                // The single table from SelectAllFormatExcel is the only content that
                // CreateExcelFromDs turns into the workbook.
                ds.Tables.Add(business.SelectAllFormatExcel());
                if (ds != null && ds.Tables.Count > 0)
                {
                    var ms = CreateExcelFromDs(ds);
                    
                    const string contenType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    
                    // A new GUID keeps each download name distinct, in the form "el grupo
                    // <guid>.xlsx".
                    var nameFile = textMessage + " " + Guid.NewGuid() + ".xlsx";
                    
                    // An inline disposition with a filename lets the browser show or save the file
                    // under that name.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + nameFile + "\"");
                    
                    return File(ms.ToArray(), contenType);
                }
                if (business.Result.HasError)
                {                                        
                    Log.WriteLog(MIROLIX.Flux.EventType.Error, "Export Excel " + textMessage, business.Result.Exception);                    
                    ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception ex)
            {                                
                // An exception from the query, the table add or the workbook build is logged with
                // the export label.
                Log.WriteLog(MIROLIX.Flux.EventType.Error, "Export Excel " + textMessage, ex);                
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            // When no file is produced, the action returns null.
            return null;
        }
    }
}
