/*
 * Serves the company administration screens: listing, creating, viewing, editing and deleting
 * companies, linking users to a company and exporting the list to Excel. Each action copies fields
 * between the posted CompanyModel and a CoreCompany entity and calls the business Company object,
 * whose Result.HasError is checked after every call. On failure the action logs the exception and
 * sets a Spanish error message; on success it sets a success message and redirects to Index. The
 * form actions fill the country, region, province and district dropdowns through the LoadCountry,
 * LoadRegion, LoadProvince and LoadDistrict helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using System.Data;
using MIROLIX.Core.Business;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    [CustomAuthorizeUser]
    public class CompanyController : AreaBaseController
    {
        /// <summary>
        /// Passed as the source name to Log.WriteLog by most actions here, so those log entries
        /// share one label.
        /// </summary>
        string processName = "CompanyController";
        /// <summary>
        /// Spanish noun phrase that String.Format inserts into the user messages below. It also
        /// becomes the first part of the exported file name.
        /// </summary>
        string textMessage = "la empresa";

        /// <summary>
        /// Business object created in the constructor and shared by Index, Create, Details, Edit
        /// and DeleteAjax. Its Result property describes the last call made on it, so HasError must
        /// be read right after each call.
        /// </summary>
        MIROLIX.Core.Business.Company bssCompany = null;
        /// <summary>
        /// Scratch entity that several actions overwrite. It holds a value only within the action
        /// that last assigned it.
        /// </summary>
        CoreCompany entity = null;
        CompanyModel model = null;

        /// <summary>
        /// Sets the ViewBag values the views read for the page title, its lower-case form, the base
        /// URL and the controller name. The business object is also created here, before any action
        /// runs.
        /// </summary>
        public CompanyController()
        {
            model = new CompanyModel();
            bssCompany = new MIROLIX.Core.Business.Company();
            ViewBag.Title = "Compañía";
            ViewBag.titleMinuscula = "compañía";
            ViewBag.url = "/Administration/Company";
            ViewBag.Controller = "Company";
        }

        [CustomAuthorizeUser(Roles = "core_company_index")]
        public ActionResult Index()
        {
            // The raw DataTable goes to the view as it is. On error it is still put in
            // ViewBag.List, together with an error message.
            DataTable List = bssCompany.SelectAll();
            if (bssCompany.Result.HasError)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "District.Insert()", bssCompany.Result.Exception);

                this.SetResultErrorMessage(String.Format("Un error se produjo al guardar {0}", textMessage));
            }

            ViewBag.List = List;
            return View();
        }

        [CustomAuthorizeUser(Roles = "core_company_create")]
        public ActionResult Create()
        {
            // On a blank form only the country list is loaded by real key. The other three are
            // requested with an empty parent id, so each holds at least the "- Seleccione -"
            // entry.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdRegion });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdProvince });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdDistrict });
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_company_create")]
        public ActionResult Create(CompanyModel model)
        {
            try
            {

                // If validation fails, none of this block runs. Control falls through to the code
                // after the catch, which rebuilds the dropdowns with empty parents and shows the
                // posted model again.
                if (ModelState.IsValid)
                {
                    entity = new CoreCompany();
                    entity.Address = model.Address;
                    entity.CelContact = model.CelContact;
                    // Local and UTC creation times come from two separate DateTime.Now reads.
                    entity.CreatedAt = DateTime.Now;
                    entity.CreatedAtUtc = DateTime.Now.ToUniversalTime();
                    entity.IdCompany = model.IdCompany;
                    entity.IdCountry = model.IdCountry;
                    entity.IdDistrict = model.IdDistrict;
                    entity.IdProvince = model.IdProvince;
                    entity.IdRegion = model.IdRegion;
                    entity.Name = model.Name;
                    entity.NameContact = model.NameContact;
                    entity.Phone = model.Phone;
                    entity.PhoneContact = model.PhoneContact;
                    entity.Rut = model.Rut;
                    entity.Sucursal = model.Sucursal;
                    entity.Acteco = model.Acteco;
                    // Insert returns the stored entity, which replaces the one built above. The
                    // success message then reads its Name.
                    entity = bssCompany.Insert(entity);
                    if (bssCompany.Result.HasError)
                    {
                        this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, bssCompany.Result.Exception);

                        this.SetResultErrorMessage(String.Format("Un error se produjo al guardar {0}", textMessage));
                        // On a failed save the dependent lists are rebuilt from the posted parent
                        // ids, so the selections in the country, region, province and district
                        // chain can be shown again. For example, posted IdCountry "X" loads the
                        // regions of "X".
                        ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                        ViewBag.RegionList = LoadRegion(model.IdCountry).Select(d => new SelectListItem { Text = d.Description, Value = d.IdRegion });
                        ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem { Text = d.Description, Value = d.IdProvince });
                        ViewBag.DistrictList = LoadDistrict(model.IdProvince).Select(d => new SelectListItem { Text = d.Description, Value = d.IdDistrict });
                        return View(model);
                    }
                    else
                        this.SetResultSuccessMessage(String.Format("{0} {1} se agregó con éxito", textMessage, entity.Name));
                    // Redirect after a successful insert, so a browser refresh does not post the
                    // form again.
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, ex);

                this.SetResultErrorMessage(String.Format("Un error se produjo en la carga de {0}", textMessage));
            }
            // Reached when the model is invalid or an exception was caught. The lists are rebuilt
            // with empty parent ids, so any cascade selection below country offers only what an
            // empty key returns.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdRegion });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdProvince });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdDistrict });

            return View(model);
        }

        [CustomAuthorizeUser(Roles = "core_company_details")]
        public ActionResult Details(String Id)
        {
            try
            {
                // If SelectOne yields null, reading entity.Address below throws. The catch then
                // logs the error, and an empty partial view is returned.
                entity = bssCompany.SelectOne(Id);

                model = new CompanyModel();
                model.Address = entity.Address;
                model.CelContact = entity.CelContact;
                model.IdCompany = entity.IdCompany;
                model.IdCountry = entity.IdCountry;
                model.IdDistrict = entity.IdDistrict;
                model.IdProvince = entity.IdProvince;
                model.IdRegion = entity.IdRegion;
                model.Name = entity.Name;
                model.NameContact = entity.NameContact;
                model.Phone = entity.Phone;
                model.PhoneContact = entity.PhoneContact;
                model.Rut = entity.Rut;
                model.Sucursal = entity.Sucursal;
                model.Acteco = entity.Acteco;

                return PartialView(model);
            }
            catch (Exception ex)
            {
                Log.WriteLog(MIROLIX.Flux.EventType.Error, "Country.Details()", ex);
                // Sets the error text directly in TempData, not through SetResultErrorMessage as
                // the other actions do.
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", textMessage);
            }
            return PartialView();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_company_delete")]
        public string DeleteAjax(string Id)
        {
            // Delete returns nothing. Success or failure is read only from bssCompany.Result.
            bssCompany.Delete(Id);
            // SerialiceResult gets the Result's exception in both branches. Only the success
            // branch also passes the message and the deleted Id.
            if (!bssCompany.Result.HasError)
                return SerialiceResult(bssCompany.Result.Exception, "Registro eliminado con éxito", Id);
            else
                return SerialiceResult(bssCompany.Result.Exception, "", "");
        }

        [CustomAuthorizeUser(Roles = "core_company_edit")]
        public ActionResult Edit(String Id)
        {

            try
            {
                entity = bssCompany.SelectOne(Id);
                // The lists are filled before the fields are copied, so they are in place even if
                // the copy throws; region, province and district are those of the stored record.
                ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                // The null-conditional operator passes null, not a missing entity's field, to each
                // loader. An absent record therefore reaches the field copy below before anything
                // throws.
                ViewBag.RegionList = LoadRegion(entity?.IdCountry).Select(d => new SelectListItem { Text = d.Description, Value = d.IdRegion });
                ViewBag.ProvinceList = LoadProvince(entity?.IdRegion).Select(d => new SelectListItem { Text = d.Description, Value = d.IdProvince });
                ViewBag.DistrictList = LoadDistrict(entity?.IdProvince).Select(d => new SelectListItem { Text = d.Description, Value = d.IdDistrict });

                // Only when this is null does the action return the filled model. Otherwise it
                // falls through to the bare View() at the end, which has no model.
                if (ViewBag.ErrorMessage == null)
                {
                    model = new CompanyModel();
                    model.Address = entity.Address;
                    model.CelContact = entity.CelContact;
                    model.IdCompany = entity.IdCompany;
                    model.IdCountry = entity.IdCountry;
                    model.IdDistrict = entity.IdDistrict;
                    model.IdProvince = entity.IdProvince;
                    model.IdRegion = entity.IdRegion;
                    model.Name = entity.Name;
                    model.NameContact = entity.NameContact;
                    model.Phone = entity.Phone;
                    model.PhoneContact = entity.PhoneContact;
                    model.Rut = entity.Rut;
                    model.Sucursal = entity.Sucursal;
                    model.Acteco = entity.Acteco;
                    return View(model);
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, ex);

                this.SetResultErrorMessage(String.Format("Un error se produjo al cargar {0}", textMessage));
            }
            // Reached after an exception, or when ViewBag.ErrorMessage was set. The view then gets
            // no model, only the dropdown lists that were filled before the failure.
            return View();

        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_company_edit")]
        public ActionResult Edit(CompanyModel model)
        {
            try
            {

                // An invalid model skips the update and falls through to the shared redisplay code
                // after the catch.
                if (ModelState.IsValid)
                {
                    entity = bssCompany.SelectOne(model.IdCompany);
                    {
                        // The entity saved by Update is built only from the posted model. It gets
                        // a fresh CreatedAt and CreatedAtUtc taken from the current time.
                        entity = new CoreCompany();
                        entity.Address = model.Address;
                        entity.CelContact = model.CelContact;
                        entity.CreatedAt = DateTime.Now;
                        entity.CreatedAtUtc = DateTime.Now.ToUniversalTime();
                        entity.IdCompany = model.IdCompany;
                        entity.IdCountry = model.IdCountry;
                        entity.IdDistrict = model.IdDistrict;
                        entity.IdProvince = model.IdProvince;
                        entity.IdRegion = model.IdRegion;
                        entity.Name = model.Name;
                        entity.NameContact = model.NameContact;
                        entity.Phone = model.Phone;
                        entity.PhoneContact = model.PhoneContact;
                        entity.Rut = model.Rut;
                        entity.Sucursal = model.Sucursal;
                        entity.Acteco = model.Acteco;
                        // Update returns nothing. Success is read from bssCompany.Result right
                        // after the call.
                        bssCompany.Update(entity);
                        if (bssCompany.Result.HasError)
                        {
                            this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, bssCompany.Result.Exception);

                            this.SetResultErrorMessage(String.Format("Un error se produjo al guardar {0}", textMessage));
                            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
                            // As in Create, a failed save rebuilds the dependent lists from the
                            // posted parent ids, so the chosen cascade is shown again.
                            ViewBag.RegionList = LoadRegion(model.IdCountry).Select(d => new SelectListItem { Text = d.Description, Value = d.IdRegion });
                            ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem { Text = d.Description, Value = d.IdProvince });
                            ViewBag.DistrictList = LoadDistrict(model.IdProvince).Select(d => new SelectListItem { Text = d.Description, Value = d.IdDistrict });
                            return View(model);
                        }
                        else
                            this.SetResultSuccessMessage(String.Format("{0} {1} se agregó con éxito", textMessage, entity.Name));
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, ex);

                this.SetResultErrorMessage(String.Format("Un error se produjo al cargar {0}", textMessage));
            }
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem { Text = d.Description, Value = d.IdCountry });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdRegion });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdProvince });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem { Text = d.Description, Value = d.IdDistrict });

            return View(model);
        }

        [CustomAuthorizeUser(Roles = "core_company_associate")]
        public ActionResult Associate(String Id)
        {
            try
            {
                // GetCompany logs and sets TempData on a missing record but returns null. If it
                // does, company.IdCompany below throws, and the catch handles it.
                CoreCompany company = GetCompany(Id);
                if (ViewBag.ErrorMessage == null)
                {
                    Users bssUser = new Users();
                    if (ModelState.IsValid)
                    {
                        List<CheckBoxesUser> list = new List<CheckBoxesUser>();
                        CompanyUserModels cmodel = new CompanyUserModels();
                        cmodel.IdCompany = company.IdCompany;
                        cmodel.Name = company.Name;
                        // The query is keyed by this company's id. The IdCompany column of each
                        // row decides whether that user's box starts checked.
                        DataTable dt = bssUser.SelectByCompanyDataTable(Id);
                        if (!bssUser.Result.HasError)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                CheckBoxesUser CheckBoxes = new CheckBoxesUser();
                                CheckBoxes.IdUser = row["Id"].ToString();
                                CheckBoxes.Name = row["UserName"].ToString();
                                // A box is checked only when the row's IdCompany string equals the
                                // company id exactly. For company "C1", a row with "C1" is
                                // checked; a row whose IdCompany is DBNull becomes "" through
                                // ToString and stays unchecked.
                                if (company.IdCompany == row["IdCompany"].ToString()) CheckBoxes.Checked = true; else CheckBoxes.Checked = false;
                                list.Add(CheckBoxes);
                            }
                            cmodel.ListaDeCheck = list;
                            // The same list is given to the view both inside the model and through
                            // ViewBag.
                            ViewBag.UsersChecked = list;
                            return PartialView(cmodel);
                        }
                        else
                        {
                            this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Company", bssUser.Result.Exception);

                            this.SetResultErrorMessage("Un error se produjo en la carga de empresa");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Company", ex);

                this.SetResultErrorMessage("Un error se produjo en la carga de empresa");
            }

            // Reached on any error path. It returns the full view with no model, while success
            // returns a partial view.
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_company_associate")]
        public ActionResult GoAssociate(CompanyUserModels model)
        {
            try
            {
                // This local business object hides the shared field, so only this action's calls
                // affect its Result.
                Company bssCompany = new Company();
                if (ModelState.IsValid)
                {
                    List<string> lstIds = new List<string>();
                    // Only the ids of checked boxes are kept. If none are checked,
                    // UpdateAssociation gets an empty array. If ListaDeCheck is null, the loop
                    // throws and the catch logs it.
                    foreach (CheckBoxesUser item in model.ListaDeCheck)
                    {
                        if (item.Checked)
                        {
                            lstIds.Add(item.IdUser);
                        }
                    }
                    // The whole selection is sent in one call, keyed by the company id taken from
                    // the posted model.
                    bssCompany.UpdateAssociation(model.IdCompany, lstIds.ToArray());
                    if (!bssCompany.Result.HasError)
                    {
                        this.SetResultSuccessMessage("La asociación de permiso se realizó con éxito");
                        // Success and failure both redirect to Index; only the message set before
                        // the redirect differs.
                        return RedirectToAction("Index", "Company");
                    }
                    else
                    {
                        this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Company", bssCompany.Result.Exception);

                        this.SetResultErrorMessage("Un error se produjo en la carga de empresa");
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Company", ex);

                this.SetResultErrorMessage("Un error se produjo en la carga de empresa");
            }

            // Reached when the model is invalid or an exception was caught. It redirects like the
            // other branches, but sets a message only in the exception case.
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Builds the country dropdown source. A placeholder with an empty IdCountry always comes
        /// first, so three stored countries give an array of four.
        /// </summary>
        public CoreCountry[] LoadCountry()
        {
            MIROLIX.Core.Business.Country countryBss = new MIROLIX.Core.Business.Country();

            DataTable lstCon = countryBss.SelectAll();
            // A failed query is logged and noted in TempData, but the method still returns at
            // least the placeholder, so callers always get a non-empty array.
            if (countryBss.Result.HasError)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Users.LoadCountry()", countryBss.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "los paises");
            }

            List<CoreCountry> lst = new List<CoreCountry>();
            lst.Add(new CoreCountry() { IdCountry = "", Description = "- Seleccione -" });
            // Guards against a null table as well as an empty one, so a failed query adds no rows
            // instead of throwing.
            if (lstCon != null && lstCon.Rows.Count > 0)
            {
                foreach (DataRow row in lstCon.Rows)
                {
                    lst.Add(new CoreCountry()
                    {
                        IdCountry = row["IdCountry"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Same pattern as LoadCountry, filtered by the given country id. An empty or null id is
        /// passed straight to SelectByCountry.
        /// </summary>
        public CoreRegion[] LoadRegion(String country)
        {
            MIROLIX.Core.Business.Region regionBss = new MIROLIX.Core.Business.Region();

            DataTable lstCon = regionBss.SelectByCountry(country);
            if (regionBss.Result.HasError)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Users.LoadRegion()", regionBss.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "las regiones");
            }

            List<CoreRegion> lst = new List<CoreRegion>();
            lst.Add(new CoreRegion() { IdRegion = "", Description = "- Seleccione -" });
            if (lstCon != null && lstCon.Rows.Count > 0)
            {
                foreach (DataRow row in lstCon.Rows)
                {
                    lst.Add(new CoreRegion()
                    {
                        IdRegion = row["IdRegion"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Same pattern, filtered by region. The list always starts with the empty-id placeholder.
        /// </summary>
        public CoreProvince[] LoadProvince(String idRegion)
        {
            MIROLIX.Core.Business.Province provinceBss = new MIROLIX.Core.Business.Province();

            DataTable lstCon = provinceBss.SelectByRegion(idRegion);
            if (provinceBss.Result.HasError)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Users.LoadProvince()", provinceBss.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", " las provincias");
            }

            List<CoreProvince> lst = new List<CoreProvince>();
            lst.Add(new CoreProvince() { IdProvince = "", Description = "- Seleccione -" });
            if (lstCon != null && lstCon.Rows.Count > 0)
            {
                foreach (DataRow row in lstCon.Rows)
                {
                    lst.Add(new CoreProvince()
                    {
                        IdProvince = row["IdProvince"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Same pattern, filtered by province through SelectByProvincia. Its error text names the
        /// districts as "comunas".
        /// </summary>
        public CoreDistrict[] LoadDistrict(String idProvince)
        {
            MIROLIX.Core.Business.District districtBss = new MIROLIX.Core.Business.District();

            DataTable lstCon = districtBss.SelectByProvincia(idProvince);
            if (districtBss.Result.HasError)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Users.LoadDistrict()", districtBss.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", " las comunas");
            }

            List<CoreDistrict> lst = new List<CoreDistrict>();
            lst.Add(new CoreDistrict() { IdDistrict = "", Description = "- Seleccione -" });
            if (lstCon != null && lstCon.Rows.Count > 0)
            {
                foreach (DataRow row in lstCon.Rows)
                {
                    lst.Add(new CoreDistrict()
                    {
                        IdDistrict = row["IdDistrict"].ToString(),
                        Description = row["Description"].ToString()
                    });
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Reads one company with its own business object and logs when the call fails or finds
        /// nothing. It still returns whatever SelectOne gave, possibly null, so callers must handle
        /// a null result.
        /// </summary>
        private CoreCompany GetCompany(String Id)
        {

            CoreCompany entity = null;
            MIROLIX.Core.Business.Company company = new MIROLIX.Core.Business.Company();

            entity = company.SelectOne(Id);
            if (company.Result.HasError)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, company.Result.Exception);

                TempData["ResultErrorMessage"] = "Un error se produjo en la carga de empresa";
            }
            if (entity == null)
            {
                // For a missing record without a business error, this logs whatever
                // Result.Exception holds at that point.
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, processName, company.Result.Exception);

                TempData["ResultErrorMessage"] = "Un error se produjo en la carga de empresa";
            }
            return entity;
        }

        /// <summary>
        /// Guarded by the same role as Index, so any user who can see the list can export it.
        /// </summary>
        [CustomAuthorizeUser(Roles = "core_company_index")]
        public FileContentResult ExportToExcel()
        {
            Company listBss = new Company();
            DataSet result = new DataSet();
            try
            {
                // DataTableCollection.Add throws ArgumentNullException for a null table. A failed
                // query that returns null therefore ends in the catch, which returns null.
                result.Tables.Add(listBss.SelectAllFormatExcel());

                if (result != null)
                {
                    if (result.Tables.Count > 0)
                    {
                        // CreateExcelFromDs turns the DataSet into a stream. Its bytes are sent
                        // with the OOXML spreadsheet MIME type.
                        var stream = CreateExcelFromDs(result);

                        String fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                        // A fresh GUID keeps each export's name distinct, for example "la empresa
                        // " followed by the GUID and ".xlsx".
                        String fileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";

                        // An inline disposition lets the browser choose whether to show the file
                        // or save it under the suggested name.
                        Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                        return File(stream.ToArray(), fileType);
                    }
                    else
                    {
                        if (listBss.Result.HasError)
                        {
                            this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Export Excel " + textMessage, listBss.Result.Exception);
                            ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(MIROLIX.Flux.EventType.Error, "Export Excel " + textMessage, ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }

            // Every path that does not produce a file returns null, so the client gets no file
            // content. The ViewBag messages set on those paths are not returned with any view.
            return null;
        }
    }
}
