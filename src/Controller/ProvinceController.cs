/*
 * Serves the province screens: listing, creating, viewing, editing, deleting and exporting
 * provinces, plus an HTML fragment of provinces for one region. Each action calls the shared
 * Business.Province instance and then reads its Result to tell success from failure, because
 * failures come back through Result rather than as exceptions. Errors are logged and reported to
 * the user through TempData, and form actions rebuild the country and region dropdowns from
 * LoadCountry and LoadRegion before every redisplay. On success, create and edit redirect to Index
 * so the TempData message shows on the next request.
 */
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    [CustomAuthorizeUser]
    public class ProvinceController : AreaBaseController
    {
        private string processName = "ProvinceController";
        /// <summary>
        /// Feminine noun phrase used in user messages; success messages prepend it to the record's
        /// description, so "Norte" becomes "la provincia Norte se agregó con éxito".
        /// </summary>
        private string textMessage = "la provincia";
        /// <summary>
        /// Single business object reused by every action in this controller; each call replaces its
        /// Result, so Result must be read right after the call it belongs to.
        /// </summary>
        private Business.Province bssProvince = null;
        /// <summary>
        /// Working record for the current action, filled by SelectOne or Insert and then copied to
        /// or from a ProvinceModel.
        /// </summary>
        private CoreProvince entity = null;
        /// <summary>
        /// Titles go into ViewBag here, so every view rendered by this controller gets them without
        /// each action setting them.
        /// </summary>
        public ProvinceController()
        {
            bssProvince = new Business.Province();

            ViewBag.Title = "Provincia";
            ViewBag.titleMinuscula = "provincia";
        }
        [CustomAuthorizeUser(Roles = "core_province_index")]
        public ActionResult Index()
        {
            // The table is handed to the view even when Result reports an error, so the page still
            // renders alongside the error message.
            DataTable dtProvinces = bssProvince.SelectAll();
            if (bssProvince.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Error, "Province.Insert()", bssProvince.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
            }
            ViewBag.Regions = dtProvinces;
            return View();
        }
        [CustomAuthorizeUser(Roles = "core_province_create")]
        public ActionResult Create()
        {
            // LoadCountry runs as soon as this query is built, so its errors reach TempData now;
            // the projection to SelectListItem runs when the view enumerates the list.
            ViewBag.CountryList = from d in LoadCountry()
                                  select new SelectListItem()
                                  {
                                      Text = d.Description,
                                      Value = d.IdCountry
                                  };
            ViewBag.RegionList = from d in LoadRegion()
                                 select new SelectListItem()
                                 {
                                     Text = d.Description,
                                     Value = d.IdRegion
                                 };
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_province_create")]
        public ActionResult Create(ProvinceModel model)
        {
            try
            {
                // An invalid model skips the insert and falls through to the dropdown rebuild
                // below, so the form comes back with its validation messages.
                if (ModelState.IsValid)
                {
                    entity = new CoreProvince();
                    entity.IdRegion = model.IdRegion;
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    entity.IdCountry = model.IdCountry;
                    // Insert's return value replaces the entity, and its Description feeds the
                    // success message below.
                    entity = bssProvince.Insert(entity);
                    if (bssProvince.Result.HasError)
                    {
                        // ViewBag lasts only for this request, so the dropdowns from the GET
                        // action are gone and must be rebuilt before the form is redisplayed.
                        ViewBag.RegionList = from d in LoadRegion()
                                             select new SelectListItem()
                                             {
                                                 Text = d.Description,
                                                 Value = d.IdRegion
                                             };
                        ViewBag.CountryList = from d in LoadCountry() select new SelectListItem() { Text = d.Description, Value = d.IdCountry };
                        Log.WriteLog(Flux.EventType.Error, "Province.Insert()", bssProvince.Result.Exception);
                        TempData["ResultErrorMessage"] = String.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }
                    TempData["ResultSuccessMessage"] = String.Format("{0} {1} se agregó con éxito", textMessage, entity.Description);
                    // The redirect keeps the success message because TempData survives into the
                    // next request, where Index reads it.
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                // Any exception from model binding use, the insert or the dropdown loads ends up
                // here, is logged and falls through to redisplay the form.
                Log.WriteLog(Flux.EventType.Error, "Province.Create()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo en la carga de {0}", textMessage);
            }
            ViewBag.CountryList = from d in LoadCountry()
                                  select new SelectListItem()
                                  {
                                      Text = d.Description,
                                      Value = d.IdCountry
                                  };
            ViewBag.RegionList = from d in LoadRegion()
                                 select new SelectListItem()
                                 {
                                     Text = d.Description,
                                     Value = d.IdRegion
                                 };
            return View(model);
        }
        [CustomAuthorizeUser(Roles = "core_province_details")]
        public ActionResult Details(string Id)
        {
            ProvinceModel model = new ProvinceModel();
            try
            {
                // On a lookup error the partial view gets no model, so it must cope with a null
                // model.
                entity = bssProvince.SelectOne(Id);
                if (bssProvince.Result.HasError)
                {
                    Log.WriteLog(Flux.EventType.Error, "Province.Insert()", bssProvince.Result.Exception);
                    TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
                    return PartialView();
                }
                model.IdCountry = entity.IdCountry;
                model.IdProvince = entity.IdProvince;
                // The details view shows the region's description rather than its id, so a second
                // lookup through a new Business.Region is made; an exception here goes to the
                // catch below.
                model.RegionDescription = new Business.Region().SelectOne(entity.IdRegion).Description;
                model.Code = entity.Code;
                model.Description = entity.Description;
                return PartialView(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(Flux.EventType.Error, "Province.Details()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
            }
            // Reached only after an exception; the partial view again renders with no model.
            return PartialView();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_province_delete")]
        public string DeleteAjax(string Id)
        {
            bssProvince.Delete(Id);
            // Copies the outcome into the base controller's Result before the response is
            // serialized.
            Result = bssProvince.Result;
            // On success the payload carries a confirmation text and the deleted Id, letting the
            // client identify the row. On failure both are empty and only the exception is passed.
            if (!bssProvince.Result.HasError) return SerialiceResult(bssProvince.Result.Exception, "Registro eliminado con éxito", Id);
            return SerialiceResult(bssProvince.Result.Exception, "", "");
        }
        [CustomAuthorizeUser(Roles = "core_province_edit")]
        public ActionResult Edit(string Id)
        {
            ProvinceModel model = new ProvinceModel();
            try
            {
                entity = bssProvince.SelectOne(Id);
                if (bssProvince.Result.HasError)
                {
                    Log.WriteLog(Flux.EventType.Error, "Province.Insert()", bssProvince.Result.Exception);
                    TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
                }
                // Dropdowns and model are built only when the lookup succeeded; on error control
                // goes to the redirect at the end, and the message travels in TempData.
                if (!bssProvince.Result.HasError)
                {
                    ViewBag.RegionList = from d in LoadRegion()
                                         select new SelectListItem()
                                         {
                                             Text = d.Description,
                                             Value = d.IdRegion
                                         };
                    ViewBag.CountryList = from d in LoadCountry()
                                          select new SelectListItem()
                                          {
                                              Text = d.Description,
                                              Value = d.IdCountry
                                          };
                    model.IdCountry = entity.IdCountry;
                    model.IdRegion = entity.IdRegion;
                    model.IdProvince = entity.IdProvince;
                    model.Code = entity.Code;
                    model.Description = entity.Description;
                    return View(model);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(Flux.EventType.Error, "Province.Edit()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
            }
            // Reached on a lookup error or an exception; the user is sent back to the list instead
            // of seeing an empty form.
            return RedirectToAction("Index");
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_province_edit")]
        public ActionResult Edit(ProvinceModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The stored record is loaded first and the posted fields are copied over it,
                    // so entity fields the form does not post keep their stored values. An
                    // exception here, such as from a missing record, goes to the catch below.
                    entity = bssProvince.SelectOne(model.IdProvince);
                    entity.IdCountry = model.IdCountry;
                    entity.IdProvince = model.IdProvince;
                    entity.IdRegion = model.IdRegion;
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    // Update's return value is not used; Result alone decides success, and the
                    // message uses entity.Description, which now holds the posted value.
                    bssProvince.Update(entity);
                    if (bssProvince.Result.HasError)
                    {
                        ViewBag.RegionList = from d in LoadRegion()
                                             select new SelectListItem()
                                             {
                                                 Text = d.Description,
                                                 Value = d.IdRegion
                                             };
                        ViewBag.CountryList = from d in LoadCountry() select new SelectListItem() { Text = d.Description, Value = d.IdCountry };
                        Log.WriteLog(Flux.EventType.Error, "Province.Edit()", bssProvince.Result.Exception);
                        TempData["ResultErrorMessage"] = String.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }
                    TempData["ResultSuccessMessage"] = String.Format("{0} {1} se modificó con éxito", textMessage, entity.Description);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(Flux.EventType.Error, "Province.Edit()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
            }
            // Shared fallback for an invalid model or a caught exception: dropdowns are rebuilt
            // and the posted model is shown again.
            ViewBag.CountryList = from d in LoadCountry()
                                  select new SelectListItem()
                                  {
                                      Text = d.Description,
                                      Value = d.IdCountry
                                  };
            ViewBag.RegionList = from d in LoadRegion()
                                 select new SelectListItem()
                                 {
                                     Text = d.Description,
                                     Value = d.IdRegion
                                 };
            return View(model);
        }
        public CoreCountry[] LoadCountry()
        {
            Business.Country bssCountry = new Business.Country();
            // Only enabled countries are listed, unlike LoadRegion, which asks for all regions.
            DataTable dtCountries = bssCountry.SelectAllEnabled();
            if (bssCountry.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Error, "Region.LoadCountry()", bssCountry.Result.Exception);
                // An error here is recorded in TempData but does not stop the method, so the
                // caller still gets a list holding at least the placeholder.
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", " los Paises");
            }
            List<CoreCountry> list = new List<CoreCountry>();
            // The placeholder is always the first entry, with an empty id, so a form left on "-
            // Seleccione -" posts an empty IdCountry.
            list.Add(new CoreCountry
            {
                IdCountry = "",
                Description = "- Seleccione -"
            });
            // A null or empty table leaves only the placeholder; otherwise each row adds one
            // entry, converting both columns with ToString.
            if (dtCountries != null && dtCountries.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dtCountries.Rows)
                {
                    list.Add(new CoreCountry
                    {
                        IdCountry = dataRow["IdCountry"].ToString(),
                        Description = dataRow["Description"].ToString()
                    });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Same pattern as LoadCountry: the result always starts with the empty-id placeholder,
        /// then one entry per region row, and it still returns after an error.
        /// </summary>
        public CoreRegion[] LoadRegion()
        {
            Business.Region bssRegion = new Business.Region();
            DataTable dtRegions = bssRegion.SelectAll();
            if (bssRegion.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Error, "Province.LoadRegion()", bssRegion.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "las categorias de competencias");
            }
            List<CoreRegion> list = new List<CoreRegion>();
            list.Add(new CoreRegion
            {
                IdRegion = "",
                Description = "- Seleccione -"
            });
            if (dtRegions != null && dtRegions.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dtRegions.Rows)
                {
                    list.Add(new CoreRegion
                    {
                        IdRegion = dataRow["IdRegion"].ToString(),
                        Description = dataRow["Description"].ToString()
                    });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Builds the raw HTML of a province select for the region in id, returned as a string so a
        /// client can swap it into the page; id "R1" with two matching provinces gives the
        /// placeholder option plus two more.
        /// </summary>
        public string LoadProvince(string id, string recarga)
        {
            var html = string.Empty;

            try
            {
                html = "<select class=\"form-control\" id=\"IdProvince\" name=\"IdProvince\" data-bv-field=\"IdProvince\" ";
                // Only recarga "1" adds an onchange that calls LoadDistrict with the chosen
                // province, chaining this dropdown to a district dropdown; any other value,
                // including null, leaves it off.
                if (recarga != null && recarga == "1")
                {
                    html += " onchange=\"LoadDistrict(this.value);\"";
                }
                html += "><option value=\"\">- Seleccione -</option>";

                // A null or empty region id skips the query, so the select holds only the
                // placeholder.
                if (id != null && id != string.Empty)
                {
                    DataTable dt = bssProvince.SelectByRegion(id);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dt.Rows)
                        {
                            // The id is encoded for the attribute and the description for element
                            // text, so characters such as quotes or angle brackets in the data
                            // cannot break the markup.
                            html += string.Format("<option value=\"{0}\">{1}</option>", HttpUtility.HtmlAttributeEncode(dataRow["IdProvince"].ToString()), HttpUtility.HtmlEncode(dataRow["Description"].ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(Flux.EventType.Error, "Province.LoadProvince()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo en la carga de {0}", textMessage);
            }

            // Appended outside the try, so the select is closed even after an exception, whatever
            // options were written before it.
            html += "</select>";

            return html;
        }
        [CustomAuthorizeUser(Roles = "core_province_index")]
        public FileContentResult ExportToExcel()
        {
            // This local object hides the class field, so this export's Result is read from a
            // fresh instance.
            Business.Province bssProvince = new Business.Province();
            DataSet dsDatos = new DataSet();
            try
            {
                dsDatos.Tables.Add(bssProvince.SelectAllFormatExcel());
                if (dsDatos != null && dsDatos.Tables.Count > 0)
                {
                    // CreateExcelFromDs turns the data set into workbook bytes, which are copied
                    // out with ToArray for the file response.
                    MemoryStream mStream = CreateExcelFromDs(dsDatos);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // The GUID gives each download a distinct name, for example "la provincia
                    // 3f2a… .xlsx", and the space from textMessage is kept.
                    string fileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";
                    // "inline" asks the browser to open the file rather than save it as an
                    // attachment, with the quoted name above.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                    return File(mStream.ToArray(), contentType);
                }
                else if (bssProvince.Result.HasError)
                {
                    Log.WriteLog(Flux.EventType.Error, "Export Excel " + textMessage, bssProvince.Result.Exception);
                    ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(Flux.EventType.Error, "Export Excel " + textMessage, ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            // When no file was produced the action returns null, and the error text was placed
            // only in ViewBag.
            return null;
        }
    }
}
