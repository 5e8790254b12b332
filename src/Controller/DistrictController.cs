/*
 * Serves the list, create, detail, edit, delete and Excel export screens for district records,
 * each action guarded by a role checked through CustomAuthorizeUser. Every data call goes through
 * a business object and is followed by a check of its Result.HasError flag rather than a caught
 * exception; when set, the Result.Exception is logged and a Spanish message is put in TempData.
 * Form actions fill country, region and province dropdowns through LoadCountry, LoadRegion and
 * LoadProvince, each of which puts an empty-valued placeholder first. LoadDistrict returns a
 * ready-made select element listing the districts of one province, and ExportToExcel sends all
 * districts as an xlsx file.
 */
using System;
using System.Web.Mvc;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using System.Data;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// The class-level attribute carries no roles, and each action adds its own attribute naming
    /// the role it needs, such as core_district_edit.
    /// </summary>
    [CustomAuthorizeUser]
    public class DistrictController : AreaBaseController
    {
        #region Variables
        string processName = "DistrictController";
        /// <summary>
        /// Spanish noun phrase placed in every user message, log label and export file name; a
        /// successful create, for example, shows "la comuna Centro se agregó con éxito".
        /// </summary>
        string textMessage = "la comuna";
        #endregion

        #region Metodos

        /// <summary>
        /// Business object shared by the actions; its Result reflects only the latest call, so each
        /// check must come right after the call it belongs to.
        /// </summary>
        MIROLIX.Core.Business.District bssDistrict = null;
        /// <summary>
        /// Working entity shared by the actions; each action assigns it before reading it.
        /// </summary>
        MIROLIX.Core.Entities.CoreDistrict entity = null;

        public DistrictController()
            : base()
        {
            bssDistrict = new MIROLIX.Core.Business.District();
            // Title strings read by the views, set once here so every action's view gets them.
            ViewBag.title = "Comuna";
            ViewBag.titleMinuscula = "comuna";
        }

        [CustomAuthorizeUser(Roles = "core_district_index")]
        public ActionResult Index()
        {
            // The table is handed to the view even when HasError is set, so the view must cope
            // with an empty or null table.
            DataTable data = bssDistrict.SelectAll();
            if (bssDistrict.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Data, "District.Insert()", bssDistrict.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
            }
            ViewBag.Regions = data;
            return View();
        }

        [CustomAuthorizeUser(Roles = "core_district_create")]
        public ActionResult Create()
        {
            // The three dropdowns go to the view through ViewBag; none is selected yet, so each
            // starts on its placeholder item.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.RegionList = LoadRegion().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            // No region is chosen on a fresh form, so provinces are requested with an empty region
            // id.
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_district_create")]
        public ActionResult Create(DistrictModel model)
        {
            try
            {
                // An invalid model skips the save and falls through to the list rebuild at the end
                // of the method, showing the form again with the posted values.
                if (ModelState.IsValid)
                {
                    entity = new CoreDistrict();

                    entity.IdProvince = model.IdProvince;
                    entity.IdRegion = model.IdRegion;
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    entity.IdCountry = model.IdCountry;
                    // The entity returned by Insert replaces the local one and supplies the
                    // description for the success message.
                    entity = bssDistrict.Insert(entity);

                    if (bssDistrict.Result.HasError)
                    {
                        // ViewBag does not survive between requests, so the lists are rebuilt
                        // before the form is shown again; provinces are filtered by the posted
                        // region so that dropdown matches the user's choice.
                        ViewBag.RegionList = LoadRegion().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdRegion
                        });
                        ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdProvince
                        });
                        ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdCountry
                        });

                        Log.WriteLog(Flux.EventType.Data, "District.Insert()", bssDistrict.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }

                    // TempData survives the redirect, so the Index page shows this message on the
                    // next request.
                    TempData["ResultSuccessMessage"] = string.Format("{0} {1} se agregó con éxito", textMessage, entity.Description);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(Flux.EventType.Data, "District.Create()", e);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }

            // Reached both when the model is invalid and after an exception, so the form is always
            // shown again with fresh lists.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.RegionList = LoadRegion().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdProvince
            });

            return View(model);
        }

        [CustomAuthorizeUser(Roles = "core_district_details")]
        public ActionResult Details(string Id)
        {
            DistrictModel model = new DistrictModel();

            try
            {
                // A lookup error is logged but the mapping below still runs on whatever SelectOne
                // returned.
                entity = bssDistrict.SelectOne(Id);
                if (bssDistrict.Result.HasError)
                {
                    Log.WriteLog(Flux.EventType.Data, "District.Insert()", bssDistrict.Result.Exception);
                    TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                }

                model.IdDistrict = entity.IdDistrict;
                model.IdProvince = entity.IdProvince;
                // Region and province names are fetched through their own business objects from
                // the stored ids, so the detail view shows names instead of codes.
                model.RegionDescription = new MIROLIX.Core.Business.Region().SelectOne(entity.IdRegion).Description;
                model.ProvinceDescription = new MIROLIX.Core.Business.Province().SelectOne(entity.IdProvince).Description;
                model.Code = entity.Code;
                model.Description = entity.Description;


                return PartialView(model);
            }
            catch (Exception e)
            {
                Log.WriteLog(Flux.EventType.Data, "District.Details()", e);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            // Only reached after an exception; the partial view then gets no model.
            return PartialView();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_district_delete")]
        public string DeleteAjax(string Id)
        {
            // Called by AJAX; the string result is built by SerialiceResult from the business
            // Result instead of a view.
            bssDistrict.Delete(Id);

            // On success the Id is passed back along with the message, so the caller can find the
            // deleted row; on failure both are empty.
            if (!bssDistrict.Result.HasError) return SerialiceResult(bssDistrict.Result.Exception, "Registro eliminado con éxito", Id);

            return SerialiceResult(bssDistrict.Result.Exception, "", "");
        }

        #region Edit
        [CustomAuthorizeUser(Roles = "core_district_edit")]
        public ActionResult Edit(string Id)
        {
            DistrictModel model = new DistrictModel();

            try
            {
                entity = bssDistrict.SelectOne(Id);
                // A failed lookup is logged here, and the check below then sends the user back to
                // Index instead of an empty form.
                if (bssDistrict.Result.HasError)
                {
                    Log.WriteLog(Flux.EventType.Data, "District.Insert()", bssDistrict.Result.Exception);
                    TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                }

                if (!bssDistrict.Result.HasError)
                {
                    // Every id is copied into the model, so the country, region and province
                    // dropdowns open on the stored values.
                    model.IdCountry = entity.IdCountry;
                    model.IdDistrict = entity.IdDistrict;
                    model.IdRegion = entity.IdRegion;
                    model.IdProvince = entity.IdProvince;
                    model.Code = entity.Code;
                    model.Description = entity.Description;

                    ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
                    {
                        Text = d.Description,
                        Value = d.IdCountry
                    });
                    ViewBag.RegionList = LoadRegion().Select(d => new SelectListItem
                    {
                        Text = d.Description,
                        Value = d.IdRegion
                    });
                    // Provinces are limited to the district's stored region, matching how the
                    // create form filters them.
                    ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
                    {
                        Text = d.Description,
                        Value = d.IdProvince
                    });

                    return View(model);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(Flux.EventType.Data, "District.Edit()", e);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            // Reached on lookup error or exception; the TempData message set above is shown on
            // Index.
            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_district_edit")]
        public ActionResult Edit(DistrictModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The stored record is loaded first and the form values are written over it,
                    // so entity fields the form does not carry keep their saved values.
                    entity = bssDistrict.SelectOne(model.IdDistrict);

                    entity.IdDistrict = model.IdDistrict;
                    entity.IdProvince = model.IdProvince;
                    entity.IdRegion = model.IdRegion;
                    entity.IdCountry = model.IdCountry;
                    entity.Code = model.Code;
                    entity.Description = model.Description;
                    
                    // Update's return value is ignored; success is judged only by Result.HasError
                    // just below.
                    bssDistrict.Update(entity);

                    if (bssDistrict.Result.HasError)
                    {
                        // The order of the list rebuilds does not matter; each fills a separate
                        // ViewBag key.
                        ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdProvince
                        });
                        ViewBag.RegionList = LoadRegion().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdRegion
                        });
                        ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                        Log.WriteLog(Flux.EventType.Data, "District.Update()", bssDistrict.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                        return View(model);
                    }

                    // The description comes from the posted model, copied into the entity above.
                    TempData["ResultSuccessMessage"] = string.Format("{0} {1} se modificó con éxito", textMessage, entity.Description);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(Flux.EventType.Data, "District.Edit()", e);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            // Reached when the model is invalid or an exception was caught; the lists are rebuilt
            // so the redisplayed form has its dropdowns.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            ViewBag.RegionList = LoadRegion().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            
            return View(model);
        }

        #endregion
        #endregion

        #region Métodos Auxiliares

        /// <summary>
        /// Builds the country dropdown source from enabled countries only, with the placeholder
        /// first.
        /// </summary>
        public CoreCountry[] LoadCountry()
        {
            MIROLIX.Core.Business.Country bssCountry = new MIROLIX.Core.Business.Country();
            // A failed query is logged but the method still returns a list holding at least the
            // placeholder.
            DataTable catCountry = bssCountry.SelectAllEnabled();

            if (bssCountry.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Data, "Region.LoadCountry()", bssCountry.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " los Paises");
            }

            // The placeholder has an empty id, so a form left on "- Seleccione -" posts an empty
            // value; three country rows give an array of four entries.
            List<CoreCountry> lstCountry = new List<CoreCountry>();
            lstCountry.Add(new CoreCountry()
            {
                IdCountry = "",
                Description = "- Seleccione -"
            });
            // A null or empty table yields only the placeholder.
            if (catCountry != null && catCountry.Rows.Count > 0)
            {
                foreach (DataRow row in catCountry.Rows)
                {
                    // Both columns are converted with ToString, so a DBNull cell becomes an empty
                    // string instead of throwing.
                    lstCountry.Add(new CoreCountry()
                    {
                        IdCountry = row["IdCountry"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }

            return lstCountry.ToArray();
        }

        /// <summary>
        /// Same shape as LoadCountry, but over all regions with no enabled filter.
        /// </summary>
        public CoreRegion[] LoadRegion()
        {
            MIROLIX.Core.Business.Region bssRegion = new MIROLIX.Core.Business.Region();
            DataTable catRegion = bssRegion.SelectAll();

            if (bssRegion.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Data, "District.LoadRegion()", bssRegion.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "las categorias de competencias");
            }

            List<CoreRegion> lstRegions = new List<CoreRegion>();
            lstRegions.Add(new CoreRegion()
            {
                IdRegion = "",
                Description = "- Seleccione -"
            });
            if (catRegion != null && catRegion.Rows.Count > 0)
            {
                foreach (DataRow row in catRegion.Rows)
                {
                    lstRegions.Add(new CoreRegion()
                    {
                        IdRegion = row["IdRegion"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }

            return lstRegions.ToArray();
        }

        /// <summary>
        /// Same shape as LoadCountry, limited to the provinces of the given region; callers pass an
        /// empty string when no region is chosen.
        /// </summary>
        public CoreProvince[] LoadProvince(string idRegion)
        {
            MIROLIX.Core.Business.Province bssProvince = new MIROLIX.Core.Business.Province();
            DataTable catProvince = bssProvince.SelectByRegion(idRegion);

            if (bssProvince.Result.HasError)
            {
                Log.WriteLog(Flux.EventType.Data, "District.LoadProvince", bssProvince.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "las categorias de competencias");
            }

            List<CoreProvince> lstProvinces = new List<CoreProvince>();
            lstProvinces.Add(new CoreProvince()
            {
                IdProvince = "",
                Description = "- Seleccione -"
            });
            if (catProvince != null && catProvince.Rows.Count > 0)
            {
                foreach (DataRow row in catProvince.Rows)
                {
                    lstProvinces.Add(new CoreProvince()
                    {
                        IdProvince = row["IdProvince"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }

            return lstProvinces.ToArray();
        }

        

        /// <summary>
        /// Returns raw select markup for the districts of one province, for the page to insert when
        /// the province changes.
        /// </summary>
        public string LoadDistrict(string id)
        {
            string html = string.Empty;

            try
            {
                // The element always has an empty-valued placeholder option first, so the page
                // gets a usable select even with no province.
                html = "<select class=\"form-control\" id=\"IdDistrict\" name=\"IdDistrict\" data-bv-field=\"IdProvince\"><option value=\"\">- Seleccione -</option>";
                // A null or empty province id skips the query and leaves only the placeholder
                // option.
                if (id != null && id != string.Empty)
                {
                    DataTable data = bssDistrict.SelectByProvincia(id);
                    if (data != null && data.Rows.Count > 0)
                    {
                        foreach (DataRow row in data.Rows)
                        {
                            // Both value and text are HTML-encoded, so quotes or angle brackets in
                            // stored data cannot break the markup; two rows give three options in
                            // total.
                            html += string.Format("<option value=\"{0}\">{1}</option>", System.Web.HttpUtility.HtmlEncode(row["IdDistrict"].ToString()), System.Web.HttpUtility.HtmlEncode(row["Description"].ToString()));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(Flux.EventType.Data, "District.LoadDistrict()", e);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }

            // Appended outside the try, so the select is closed even after an exception partway
            // through the rows.
            html += "</select>";

            return html;
        }

        /// <summary>
        /// Guarded by the same role as Index, since it exports the same list.
        /// </summary>
        [CustomAuthorizeUser(Roles = "core_district_index")]
        public FileContentResult ExportToExcel()
        {
            // A separate business object is used here, so the shared bssDistrict Result is
            // untouched.
            MIROLIX.Core.Business.District district = new MIROLIX.Core.Business.District();
            DataSet ds = new DataSet();
            try
            {
                // The export table is added as the only table in the set, which CreateExcelFromDs
                // turns into the workbook stream.
                ds.Tables.Add(district.SelectAllFormatExcel());

                if (ds != null && ds.Tables.Count > 0)
                {
                    MemoryStream ms = CreateExcelFromDs(ds);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // A new Guid in the name makes each download name distinct, e.g. "la comuna "
                    // followed by the Guid and ".xlsx".
                    string fileName = textMessage + " " + Guid.NewGuid() + ".xlsx";
                    // An inline disposition asks the browser to open the file rather than save it,
                    // while still suggesting the file name.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                    return File(ms.ToArray(), contentType);
                }
                else if (district.Result.HasError)
                {
                    Log.WriteLog(Flux.EventType.Data, "Export Excel " + textMessage, district.Result.Exception);
                    ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(Flux.EventType.Data, "Export Excel " + textMessage, e);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }

            // Reached after an error or exception; the caller then gets a null result instead of a
            // file.
            return null;
        }
        #endregion
    }
}
