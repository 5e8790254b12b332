/*
 * Serves the MVC pages and AJAX endpoints for maintaining regions: listing, creating, showing,
 * editing, deleting and exporting them, each gated by a role-specific authorization attribute.
 * Every action works through the business object in bssRegion and checks its Result after the
 * call. Failures are logged and a Spanish message is put in TempData, while successful saves
 * redirect to Index with a success message. Create and Edit fill ViewBag.CountryList from
 * LoadCountry on both GET and POST, so the form can be shown again. LoadRegion returns a ready
 * HTML select of one country's regions for client-side cascading dropdowns.
 */
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Flux;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// RegionController - Region on View.
    /// </summary>
    [CustomAuthorizeUser]
    public class RegionController : AreaBaseController
    {
        string processName = "RegionController";
        /// <summary>
        /// Inserted into the user messages and used as the prefix of the exported file name.
        /// </summary>
        string textMessage = "la región";
        private Region bssRegion = null;
        /// <summary>
        /// Holds the region loaded or saved by the current action; each action assigns it before
        /// reading it instead of passing it between methods.
        /// </summary>
        private CoreRegion entity = null;

        /// <summary>
        /// Controller Constructor
        /// </summary>
        public RegionController()
        {
            // The Region business object is created per controller instance, so its Result
            // reflects the calls made in this request.
            bssRegion = new Region();
            ViewBag.Title = "Región";
            ViewBag.titleMinuscula = "región";
        }

        /// <summary>
        /// Index
        /// </summary>
        /// <returns></returns>
        [CustomAuthorizeUser(Roles = "core_region_index")]
        public ActionResult Index()
        {
            // SelectAll returns a DataTable that the view reads from ViewBag.Regions; it is
            // assigned even when the call reported an error.
            var dt = bssRegion.SelectAll();
            if (bssRegion.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Region.Update()", bssRegion.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }
            ViewBag.Regions = dt;
            return View();
        }

        /// <summary>
        /// Create Page
        /// </summary>
        /// <returns></returns>
        [CustomAuthorizeUser(Roles = "core_region_create")]
        public ActionResult Create()
        {
            // Each country becomes a dropdown item keyed by IdCountry; the first item is the "-
            // Seleccione -" placeholder with an empty value added by LoadCountry.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
            return View();
        }

        /// <summary>
        /// Create Region
        /// </summary>
        /// <param name="model">RegionModel</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_region_create")]
        public ActionResult Create(RegionModel model)
        {
            try
            {
                // The list is built before validation so that every return View(model) path below
                // has the dropdown available.
                ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                if (ModelState.IsValid)
                {
                    entity = new CoreRegion();
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    entity.IdCountry = model.IdCountry;
                    // Insert returns the stored entity, whose Description is used in the success
                    // message.
                    entity = bssRegion.Insert(entity);
                    if (bssRegion.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Region.Insert()", bssRegion.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                        // On a failed insert the form is shown again with the posted values
                        // instead of redirecting.
                        return View(model);
                    }
                    else
                    {
                        TempData["ResultSuccessMessage"] = string.Format("{0} {1} se agregó con éxito", textMessage, entity.Description);
                        // Redirecting after a successful post lets the TempData message survive
                        // into the Index request.
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Region.Create()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }
            // Reached when model validation fails or an exception was caught, so the user sees the
            // form again with what they typed.
            return View(model);
        }

        /// <summary>
        /// Details Region
        /// </summary>
        /// <param name="Id">id Region</param>
        /// <returns>RegionModel</returns>
        [CustomAuthorizeUser(Roles = "core_region_details")]
        public ActionResult Details(string Id)
        {
            RegionModel model = new RegionModel();
            try
            {

                // There is no Result check here; an exception thrown while reading the region or
                // its country ends in the catch block, which returns the partial view without a
                // model.
                entity = bssRegion.SelectOne(Id);
                model.IdRegion = entity.IdRegion;
                model.Code = entity.Code;
                model.Description = entity.Description;
                // The country name is read through a separate Country business object using the
                // region's IdCountry.
                model.NombrePais = new Country().SelectOne(entity.IdCountry).Description;
                return PartialView(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Region.Details()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }
            return PartialView();
        }

        /// <summary>
        /// DeleteAjax Delete 
        /// </summary>
        /// <param name="id">Region Id</param>
        /// <returns>string result</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_region_delete")]
        public string DeleteAjax(string Id)
        {
            // Returns a serialized string for the AJAX caller; the base Result is also set from
            // the business object.
            bssRegion.Delete(Id);
            Result = bssRegion.Result;
            if (!bssRegion.Result.HasError)
                return SerialiceResult(bssRegion.Result.Exception, "Registro eliminado con éxito", Id);
            return SerialiceResult(bssRegion.Result.Exception, "", "");
        }

        /// <summary>
        /// Edit Page
        /// </summary>
        /// <param name="Id">Id Region</param>
        /// <returns>RegionModel</returns>
        [CustomAuthorizeUser(Roles = "core_region_edit")]
        public ActionResult Edit(string Id)
        {
            RegionModel model = new RegionModel();
            try
            {
                ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                // Loads the stored region so the form starts with its current Code, Description
                // and IdCountry.
                entity = bssRegion.SelectOne(Id);
                if (bssRegion.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Region.Update()", bssRegion.Result.Exception);
                    TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                }
                model.IdRegion = entity.IdRegion;
                model.Code = entity.Code;
                model.Description = entity.Description;
                model.IdCountry = entity.IdCountry;
                return View(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Region.Edit()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                return View();
            }
        }

        /// <summary>
        /// Edit Region
        /// </summary>
        /// <param name="model">RegionModel model</param>
        /// <returns>RegionModel</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_region_edit")]
        public ActionResult Edit(RegionModel model)
        {

            try
            {
                ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                if (ModelState.IsValid)
                {
                    // The stored record is reloaded and then overwritten with the posted fields,
                    // so any properties the form does not carry keep their stored values when
                    // Update runs.
                    entity = bssRegion.SelectOne(model.IdRegion);
                    if (bssRegion.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Region.Update()", bssRegion.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                    }

                    entity.IdRegion = model.IdRegion;
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    entity.IdCountry = model.IdCountry;
                    bssRegion.Update(entity);
                    if (bssRegion.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Region.Update()", bssRegion.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }
                    else
                    {
                        // As in Create, the redirect carries the success message to Index through
                        // TempData.
                        TempData["ResultSuccessMessage"] = string.Format("{0} {1} se modificó con éxito", textMessage, entity.Description);
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Region.Edit()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }
            return View(model);
        }

        /// <summary>
        /// LoadCountry
        /// </summary>
        /// <returns>CoreCountry Array</returns>
        public CoreCountry[] LoadCountry()
        {
            Country bssCountry = new Country();
            // Only enabled countries are offered in the dropdown.
            DataTable dt = bssCountry.SelectAllEnabled();
            if (bssCountry.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Region.LoadCountry()", bssCountry.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " los Paises");
            }

            List<CoreCountry> listaPaises = new List<CoreCountry>();
            // The placeholder always comes first; for example, two enabled countries give an array
            // of three items.
            listaPaises.Add(new CoreCountry { IdCountry = "", Description = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Expects the DataTable to have IdCountry and Description columns; both values
                    // are converted with ToString.
                    listaPaises.Add(new CoreCountry { IdCountry = dr["IdCountry"].ToString(), Description = dr["Description"].ToString() });
                }
            }
            return listaPaises.ToArray();
        }

        /// <summary>
        /// LoadRegion
        /// </summary>
        /// <param name="id">id Country</param>
        /// <param name="recarga">recarga for province</param>
        /// <returns>String HTML select</returns>
        public string LoadRegion(string id, string recarga)
        {
            // Returns raw markup as a string instead of an ActionResult, meant to be injected into
            // the page by a client-side request.
            string retorno = string.Empty;
            try
            {
                retorno = "<select class=\"form-control\" id=\"IdRegion\" name=\"IdRegion\" data-bv-field=\"IdRegion\" ";
                // A recarga of exactly "1" adds an onchange that calls the client function
                // LoadProvince. Any other value, including null, produces a select with no
                // handler.
                if(recarga != null && recarga == "1")
                {
                    retorno += " onchange=\"LoadProvince(this.value);\"";
                }
                retorno += "><option value=\"\">- Seleccione -</option>";
                // A null or empty country id yields a select containing only the placeholder
                // option.
                if (id != null && id != string.Empty)
                {
                    DataTable dt = this.bssRegion.SelectByCountry(id);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Both the value and the text are HTML-encoded because they are
                            // concatenated into raw markup.
                            retorno += string.Format("<option value=\"{0}\">{1}</option>", HttpUtility.HtmlEncode(dr["IdRegion"].ToString()), HttpUtility.HtmlEncode(dr["Description"].ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Region.Load()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }
            // The closing tag is appended after the try/catch, so the string ends with it even
            // when an exception interrupted the options.
            retorno += "</select>";
            return retorno;
        }


        /// <summary>
        /// ExportToExcel
        /// </summary>
        /// <returns>FileContentResult</returns>
        [CustomAuthorizeUser(Roles = "core_region_index")]
        public FileContentResult ExportToExcel()
        {
            // This local Region instance shadows the field for the rest of the method.
            Region bssRegion = new Region();
            DataSet ds = new DataSet();
            try
            {
                ds.Tables.Add(bssRegion.SelectAllFormatExcel());
                if (ds != null && ds.Tables.Count > 0)
                {
                    // The DataSet is turned into an Excel workbook stream, and its bytes are sent
                    // with the spreadsheet MIME type below.
                    MemoryStream ms = CreateExcelFromDs(ds);
                    string fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // A new GUID in the name gives each download a distinct file name after the
                    // "la región" prefix.
                    string fileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";
                    // An inline Content-Disposition asks the browser to open the file rather than
                    // force a download, using the name built above.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                    return File(ms.ToArray(), fileType);
                }
                if (bssRegion.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Export Excel " + textMessage, bssRegion.Result.Exception);
                    ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Export Excel " + textMessage, ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            return null;
        }
    }
}
