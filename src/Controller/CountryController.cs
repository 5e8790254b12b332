/*
 * Serves the country administration pages: listing, creating, viewing, editing, deleting, toggling
 * status and exporting countries to an Excel workbook. Every action delegates to a
 * Business.Country instance and then reads its Result.HasError and Result.Exception to choose
 * between an error path and a success path. Form posts copy values between CountryModel and the
 * CoreCountry entity field by field. Outcomes reach the next request through TempData messages
 * before a redirect to Index. Access is gated at class level by CustomAuthorizeUser and per action
 * by a named role.
 */
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Flux;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    [CustomAuthorizeUser]
    public class CountryController : AreaBaseController
    {
        #region Atributos

        private string processName = "CountryController";
        /// <summary>
        /// Noun phrase inserted into every user-facing message and into the export file name.
        /// </summary>
        private string textMessage = "el país";
        /// <summary>
        /// Shared by all actions except ExportToExcel; its Result reflects only the most recent
        /// call, so each HasError check must directly follow the call it is about.
        /// </summary>
        Business.Country bssCountry = null;

        /// <summary>
        /// Scratch holders reused by the actions; the constructor pre-creates model, which Details
        /// and the Edit GET fill in place.
        /// </summary>
        CoreCountry entity = null;
        CountryModel model = null;

        #endregion Atributos

        #region Constructor

        public CountryController()
        {
            model = new CountryModel();
            bssCountry = new Business.Country();

            // ViewBag is filled here, before any action runs, so every view this controller
            // returns gets the same title, URL and controller name.
            this.ViewBag.Title = "País";
            this.ViewBag.titleMinuscula = "País";
            this.ViewBag.url = "/Administration/Country";
            this.ViewBag.Controller = "Country";

        }

        #endregion Constructor

        #region Operaciones REST

        [CustomAuthorizeUser(Roles = "core_country_index")]
        public ActionResult Index()
        {
            // A failed select still reaches the view: list is handed over as returned, and the
            // error is reported through TempData.
            var list = bssCountry.SelectAll();

            if (bssCountry.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "District.Insert()", bssCountry.Result.Exception);
                this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
            }

            this.ViewBag.List = list;
            return View();
        }

        [CustomAuthorizeUser(Roles = "core_country_create")]
        public ActionResult Create()
        {
            return View();
        }

        [CustomAuthorizeUser(Roles = "core_country_create")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(CountryModel model)
        {
            try
            {
                if (this.ModelState.IsValid)
                {
                    entity = new CoreCountry();
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    entity.IsEnabled = model.IsEnabled;
                    
                    // Insert's return value replaces entity, so the success message uses the
                    // Description of the object the business layer returned.
                    entity = bssCountry.Insert(entity);

                    if (bssCountry.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Country.Insert()", bssCountry.Result.Exception);
                        this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                        // Redisplays the posted values with the error instead of redirecting, so
                        // the user can retry without retyping.
                        return View(model);
                    }

                    this.TempData["ResultSuccessMessage"] = string.Format("{0} {1} se agregó con éxito", textMessage, entity.Description);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Country.Create()", ex);
                this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }

            // Reached when validation fails or an exception was caught; the form is shown again
            // with the posted data.
            return View(model);
        }

        [CustomAuthorizeUser(Roles = "core_country_details")]
        public ActionResult Details(string Id)
        {
            try
            {
                // If SelectOne yields null, the next line throws, the catch logs it, and an empty
                // partial view is returned.
                entity = bssCountry.SelectOne(Id);
                model.IdCountry = entity.IdCountry;
                model.Code = entity.Code;
                model.Description = entity.Description;
                model.IsEnabled = entity.IsEnabled;

                return PartialView(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Country.Details()", ex);
                this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            return PartialView();
        }

        [CustomAuthorizeUser(Roles = "core_country_delete")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public string DeleteAjax(string Id)
        {
            bssCountry.Delete(Id);

            // On success the deleted Id is passed along with the message; on failure the message
            // and Id are empty and only the stored exception is passed.
            if (!bssCountry.Result.HasError)
                return this.SerialiceResult(bssCountry.Result.Exception, "Registro eliminado con éxito", Id);

            return this.SerialiceResult(bssCountry.Result.Exception, "", "");
        }

        [CustomAuthorizeUser(Roles = "core_country_edit")]
        public ActionResult Edit(string Id)
        {
            try
            {
                entity = bssCountry.SelectOne(Id);

                // The model is filled and shown only while ViewBag.ErrorMessage is unset;
                // otherwise control drops to View() with no model.
                if (ViewBag.ErrorMessage == null)
                {
                    model.IdCountry = entity.IdCountry;
                    model.Code = entity.Code;
                    model.Description = entity.Description;
                    model.IsEnabled = entity.IsEnabled;

                    return View(model);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Country.Edit()", ex);
                this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            return View();
        }

        [CustomAuthorizeUser(Roles = "core_country_edit")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(CountryModel model)
        {
            try
            {
                if (this.ModelState.IsValid)
                {
                    // Loads the stored record and overwrites its fields from the form, so Update
                    // receives the loaded entity rather than a freshly built one.
                    entity = bssCountry.SelectOne(model.IdCountry);

                    entity.IdCountry = model.IdCountry;
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    entity.IsEnabled = model.IsEnabled;

                    bssCountry.Update(entity);

                    if (bssCountry.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Country.Update()", bssCountry.Result.Exception);
                        this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }

                    this.TempData["ResultSuccessMessage"] = string.Format("{0} {1} se agregó con éxito", textMessage, entity.Description);
                    return RedirectToAction("Index");
                }


            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Country.Edit()", ex);
                this.TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            return View(model);
        }

        [CustomAuthorizeUser(Roles = "core_country_changestatus")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public string ChangeStatus(string Id, bool valor)
        {
            // This Update overload takes only the Id and the new enabled flag valor, so switching
            // status needs no full record.
            bssCountry.Update(Id, valor);

            if (!bssCountry.Result.HasError)
                return this.SerialiceResult(bssCountry.Result.Exception, "Registro actualizado con éxito", Id);

            return this.SerialiceResult(bssCountry.Result.Exception, "", "");
        }

        #endregion Operaciones REST

        #region Exportacion Excel
        [CustomAuthorizeUser(Roles = "core_country_index")]
        public FileContentResult ExportToExcel()
        {
            // A local instance that shadows the field, so this export's Result is independent of
            // the controller's shared business object.
            Business.Country bssCountry = new Business.Country();

            DataSet ds = new DataSet();

            try
            {
                // SelectAllFormatExcel supplies a table shaped for the sheet; it becomes the only
                // table in the DataSet handed to CreateExcelFromDs.
                ds.Tables.Add(bssCountry.SelectAllFormatExcel());

                if (ds != null && ds.Tables.Count > 0)
                {
                    var stream = CreateExcelFromDs(ds);


                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // The name is textMessage, a space, a new GUID and .xlsx, so repeated exports
                    // get distinct names.
                    string excelName = $"{textMessage} {Guid.NewGuid() }.xlsx";

                    // inline asks the browser to display the file where it can rather than forcing
                    // a download; the name still applies when the file is saved.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + excelName + "\"");

                    return File(stream.ToArray(), contentType);
                }

                // Logs any business-layer error; the action then falls through and returns null
                // instead of a file.
                if (bssCountry.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, $"Export Excel {textMessage}", bssCountry.Result.Exception);
                    this.ViewBag.ErrorMessage = $"Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, $"Export Excel {textMessage}", ex);
                this.ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }

            // Every path that does not produce the workbook ends here with no content.
            return null;
        }       
       
        #endregion
    }
}
