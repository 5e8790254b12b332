/*
 * Serves the user type screens: listing, create, details, edit, delete, status toggle and Excel
 * export, each calling a UserType business object. Calls that return normally are judged by the
 * object's Result.HasError flag, while thrown exceptions go to catch blocks; both paths log
 * through Log.WriteLog and put a Spanish message in TempData for the next view. Successful saves
 * redirect to Index, and failed ones redisplay the submitted model. The small classes beside the
 * controller carry an uploaded file, a paged table reply and a flag-plus-text result.
 */
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Flux;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// Holds an uploaded file: the uploading user, the file name and its raw bytes.
    /// </summary>
    public class FileUpload
    {
        public string user { get; set; }
        public string fileName { get; set; }
        public byte[] fileContent { get; set; }
    }
    
    /// <summary>
    /// Reply for a paged table: a request counter, total and filtered row counts, and one string
    /// array per row.
    /// </summary>
    public class UserLogDT
    {
        public UserLogDT()
        {
            // Starting data as an empty list lets callers add rows without a null check.
            data = new List<string[]>();
        }
        public long draw { get; set; }
        public long recordsTotal { get; set; }
        public long recordsFiltered { get; set; }
        public List<string[]> data { get; set; }
    }
    
    public class ResultJson
    {
        public Boolean Flag { get; set; }
        public string data { get; set; }
    }

    [Authorize]
    public class UserTypeController : AreaBaseController
    {
        /// <summary>
        /// Built in the constructor and reused by most actions, so its Result reflects the most
        /// recent business call made through it.
        /// </summary>
        private UserType bssUserType;
        /// <summary>
        /// Create fills this record, while Details and both Edit actions replace it with the row
        /// returned by SelectOne.
        /// </summary>
        private CoreUserType entity;
        private string processName = "UserTypeController";
        /// <summary>
        /// Spanish noun phrase inserted into the user-facing messages and into the export file
        /// name.
        /// </summary>
        private string textMessage = "el tipo de usuario";

        public UserTypeController()
        {
            ViewBag.Title = "Tipo de Usuario";
            ViewBag.Descripcion = "El Tipo de Usuario";
            bssUserType = new UserType();
            entity = new CoreUserType();
        }

        
        [Authorize(Roles = "core_usertype_index")]
        public ActionResult Index()
        {
            // The table is passed to the view even when an error was flagged, with the error text
            // carried in TempData.
            DataTable data = bssUserType.SelectAll();
            if (bssUserType.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "UserType.SelectAll()", bssUserType.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
            }

            ViewBag.Lista = data;

            return View();
        }

        [Authorize(Roles = "core_usertype_create")]
        public ActionResult Create()
        {
            return View();
        }

        [Authorize(Roles = "core_usertype_create")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(UserTypeModel model)
        {
            try
            {
                // An invalid model skips saving and falls through to redisplay the form with its
                // validation errors.
                if (ModelState.IsValid)
                {
                    entity.Name = model.Name;
                    entity.IsEnabled = model.IsEnabled;
                    bssUserType.Insert(entity);
                    
                    // Failure is read from Result.HasError after Insert; exceptions are handled by
                    // the catch below instead.
                    if (bssUserType.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "UserType.Insert()", bssUserType.Result.Exception);
                        TempData["ResultErrorMessage"] = String.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }
                    else
                    {
                        TempData["ResultSuccessMessage"] = String.Format("{0} {1} se agregó con éxito", textMessage, entity.Name);
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "UserType.Create()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo en la carga de {0}", textMessage);                
            }
            return View(model);
        }

        [Authorize(Roles = "core_usertype_details")]
        public ActionResult Details(string Id)
        {
            UserTypeModel model = new UserTypeModel();
            try
            {
                // If SelectOne throws or returns null, the property reads fail into the catch,
                // which logs and returns a partial view with no model.
                entity = bssUserType.SelectOne(Id);
                model.Name = entity.Name;
                model.IsEnabled = entity.IsEnabled;
                model.CreatedAt = entity.CreatedAt;
                model.UpdatedAt = entity.UpdatedAt;

                return PartialView(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "UserType.Detals()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);                
            }
            return PartialView();
        }

        [Authorize(Roles = "core_usertype_delete")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public string DeleteAjax(string Id)
        {
            // Meant for AJAX: the outcome is copied to the inherited Result property, and the body
            // returned is always an empty string, with any error text waiting in TempData for the
            // next page load.
            bssUserType.Delete(Id);
            Result = bssUserType.Result;
            if (bssUserType.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "UserType.DeleteAjax()", bssUserType.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al eliminar {0}", textMessage);
            }
            return "";
        }

        [Authorize(Roles = "core_usertype_edit")]
        public ActionResult Edit(string Id)
        {
            UserTypeModel model = new UserTypeModel();
            try
            {
                entity = bssUserType.SelectOne(Id);
                model.Name = entity.Name;
                model.IsEnabled = entity.IsEnabled;
                // The id is kept in the model so the POST can reload the same record.
                model.IdUserType = entity.IdUserType;               
                return View(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "UsertType.Edit()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);                
            }
            return View();
        }

        [Authorize(Roles = "core_usertype_edit")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(UserTypeModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The stored record is reloaded and only IsEnabled and Name are overwritten,
                    // so its other fields keep their stored values.
                    entity = bssUserType.SelectOne(model.IdUserType);
                    entity.IsEnabled = model.IsEnabled;
                    entity.Name = model.Name;
                    bssUserType.Update(entity);

                    if (bssUserType.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "UsertType.Edit()", bssUserType.Result.Exception);
                        TempData["ResultErrorMessage"] = String.Format("Un error se produjo al guardar {0}", textMessage);                        
                        return View(model);
                    }
                    else
                    {
                        TempData["ResultSuccessMessage"] = String.Format("{0} {1} se agregó con éxito", textMessage, entity.Name);
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "UsertType.Edit()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage); 
            }
            return View(model);
        }

        [Authorize(Roles = "core_usertype_changestatus")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public string ChangeStatus(string Id, bool valor)
        {
            // A fresh business object is built and the Update overload taking the id and the new
            // flag is called; the reply text is the string form of its Result.
            bssUserType = new UserType();
            bssUserType.Update(Id, valor);
            return bssUserType.Result.ToString();
        }

        [Authorize(Roles = "core_usertype_index")]
        public FileContentResult ExportToExcel()
        {
            UserType userTypeBusiness = new UserType();
            DataSet dataSetUser = new DataSet();

            try
            {
                // The Excel-formatted table from the business layer becomes the only table in the
                // DataSet passed to the inherited CreateExcelFromDs.
                dataSetUser.Tables.Add(userTypeBusiness.SelectAllFormatExcel());

                if (dataSetUser != null && dataSetUser.Tables.Count > 0)
                {
                    MemoryStream file = CreateExcelFromDs(dataSetUser);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // A new GUID between the noun phrase and the extension gives every download a
                    // distinct name.
                    string fileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";

                    // The inline disposition lets the browser display the spreadsheet instead of
                    // forcing a save, while still suggesting the generated name.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                    return File(file.ToArray(), contentType);
                }
                else
                {
                    if (userTypeBusiness.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Export Excel " + textMessage, userTypeBusiness.Result.Exception);
                        ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Export Excel " + textMessage, ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            // Reached when the export returns no file: an exception, or a DataSet with no tables.
            return null;
        }
    }
}
