/*
 * Runs the MVC screens for entity records: listing, creating, editing, deleting and exporting
 * them. Each action builds or reads a CoreEntity through the Entity business object and checks its
 * Result.HasError flag after the call instead of relying on exceptions. The form actions fill the
 * ViewBag with dropdown lists from the Load helpers, which query country, region, province,
 * district and entity-type data and put an empty-valued placeholder first. Personality and
 * nationality flags arrive from the form as booleans, are stored as text labels on save and are
 * turned back into booleans on edit. Failures are written through the inherited Log and shown
 * through the inherited result-message helpers, while the Ajax-style endpoints return plain
 * strings or JSON rather than views.
 */
namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.Mvc;
    using System.IO;
    using MIROLIX.Core.Business;
    using MIROLIX.Core.Entities;
    using Newtonsoft.Json;
    using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
    using Microsoft.AspNet.Identity;
    using MIROLIX.Core.Web.WebSite.Core.Controller;
    using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
    using System.ComponentModel.DataAnnotations;
    using MIROLIX.Flux;

    /// <summary>
    /// The actions share the ViewBag values set in the constructor and the model field. The
    /// textMessage phrase is reused in the entity success and error messages and in the export file
    /// name.
    /// </summary>
    [CustomAuthorizeUser]
    public class EntityController : AreaBaseController
    {
        //Configuraciones de pagina
        private String processName = "EntityController";
        /// <summary>
        /// Spanish noun phrase inserted through String.Format. For example, "{0} se agregó con
        /// éxito" gives "la entidad se agregó con éxito". It also starts the exported file name.
        /// </summary>
        private String textMessage = "la entidad";
        #region Constructores

        /// <summary>
        /// Only the Edit GET action fills and returns this instance. The POST actions take a
        /// parameter with the same name, which hides the field inside them.
        /// </summary>
        MIROLIX.Core.Web.WebSite.Areas.Core.Models.EntityModel model = null;
        /// <summary>
        /// Sets the page title, lowercase title, base URL and controller name in the ViewBag before
        /// any action runs, so every view rendered from this controller can read them.
        /// </summary>
        public EntityController()
        {
            this.model = new MIROLIX.Core.Web.WebSite.Areas.Core.Models.EntityModel();
            ViewBag.Title = "Entidad";
            ViewBag.titleMinuscula = "entidad";
            ViewBag.url = "/Core/Entity";
            ViewBag.Controller = "Entity";
        }


        #endregion
        // GET: Entity
        public ActionResult Index()
        {
            // Loads every entity through the business layer and hands the raw result to the view
            // as ViewBag.List.
            Entity business = new Entity();
            var _dt = business.SelectAll();

            ViewBag.List = _dt;
            return View();
        }
        public ActionResult Create()
        {
            // Country and entity-type lists are loaded in full. Region, province and district are
            // requested with an empty parent id, so each starts with the placeholder followed by
            // whatever the business layer returns for an empty key.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdCountry
            });

            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdDistrict
            });

            ViewBag.EntityTypeList = LoadEntityType().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdEntityType
            });

            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(MIROLIX.Core.Web.WebSite.Areas.Core.Models.EntityModel model)
        {
            try
            {
                // When validation fails, control skips to the end of the method, which rebuilds
                // the dropdowns and returns the view without passing the model explicitly.
                if (ModelState.IsValid)
                {
                    //Inicializo las variables de Los IF de Personality y Nacionality
                    string Personality = String.Empty;
                    // Stored labels: true becomes "Natural" and false becomes "Jurídica"; Edit GET
                    // reverses this by testing only for "Jurídica". If the property is nullable
                    // and empty, the cast throws and the outer catch handles it.
                    if ((bool)model.Personality == true)
                    {
                        Personality = "Natural";
                    }
                    else
                    {
                        Personality = "Jurídica";
                    }
                    string Nacionality = String.Empty;
                    // True stores "Extranjera" and false stores "Nacional"; Edit GET maps only
                    // "Nacional" back to false.
                    if ((bool)model.Nacionality == true)
                    {
                        Nacionality = "Extranjera";
                    }
                    else
                    {
                        Nacionality = "Nacional";
                    }
                    MIROLIX.Core.Entities.CoreEntity entity = new CoreEntity();

                    entity.IdEntity = model.IdEntity;
                    entity.IdBranchOffice = model.IdBranchOffice;
                    entity.BranchOfficeName = model.BranchOfficeName;
                    // When the bound model has no RUT, it falls back to the rutPopUp request value
                    // (query string, form, cookies or server variables). If that value is also
                    // null or empty, the property keeps its default.
                    if (model.RutBranchOffice == null)
                    {
                        if (Request.Params["rutPopUp"] != null && Request.Params["rutPopUp"] != String.Empty)
                        {
                            entity.RutBranchOffice = Request.Params["rutPopUp"];
                        }

                    }
                    else
                    {
                        entity.RutBranchOffice = model.RutBranchOffice;
                    }
                    entity.FictionalRut = (bool)model.FictionalRut;
                    // Each date is converted on its own. A string that fails to convert defaults
                    // the start to now and the end to one year from now. A null string converts to
                    // DateTime.MinValue without throwing, so it never reaches these defaults.
                    try
                    {
                        entity.EffectiveDateStart = Convert.ToDateTime(model.EffectiveDateStart);
                    }
                    catch
                    {
                        entity.EffectiveDateStart = DateTime.Now;
                    }
                    try
                    {
                        entity.EffectiveDateEnd = Convert.ToDateTime(model.EffectiveDateEnd);
                    }
                    catch
                    {
                        entity.EffectiveDateEnd = DateTime.Now.AddYears(1);
                    }
                    entity.IdEntityType = model.IdEntityType;
                    entity.BusinessName = model.BusinessName;
                    entity.Alias = model.Alias;

                    entity.PhoneNumber = model.PhoneNumber;

                    entity.CommercialBusiness = model.CommercialBusiness;
                    entity.Address = model.Address;
                    entity.SecondAddress = model.SecondAddress;
                    entity.PostalCode = model.PostalCode;
                    entity.IdCoreCountry = model.IdCountry;
                    entity.IdCoreRegion = model.IdRegion;
                    entity.IdCoreProvince = model.IdProvince;
                    entity.IdCoreDistrict = model.IdDistrict;

                    entity.FaxNumber = model.FaxNumber;

                    entity.Personality = Personality;
                    entity.Nacionality = Nacionality;
                    // The creator is the id of the signed-in ASP.NET Identity user.
                    entity.IdUserCreator = User.Identity.GetUserId();

                    // Insert runs with the inherited TransactionScopeEnabled flag and returns the
                    // entity, which replaces the local copy. Failure is signalled through Result
                    // rather than by throwing.
                    Entity business = new Entity(TransactionScopeEnabled);
                    entity = business.Insert(entity);
                    // On a business failure, the dropdowns are rebuilt so the redisplayed form has
                    // its lists. The exception is then logged under processName, and the posted
                    // model is returned with an error message.
                    if (business.Result.HasError)
                    {
                        ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdCountry
                        });
                        ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdRegion
                        });
                        ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdProvince
                        });
                        ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdDistrict
                        });
                        ViewBag.EntityTypeList = LoadEntityType().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdEntityType
                        });
                        this.Log.WriteLog(EventType.Error, processName, business.Result.Exception);
                        this.SetResultErrorMessage(String.Format("Un error se produjo al guardar {0}", textMessage));
                        return View(model);
                    }
                    // On success, the confirmation message is set and the browser is redirected to
                    // the list.
                    this.SetResultSuccessMessage(String.Format("{0} se agregó con éxito", textMessage));
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                // Any exception raised in the try block is logged and reported here. This includes
                // a failed cast or an exception thrown by the business layer. Execution then
                // continues into the list rebuilding below.
                this.Log.WriteLog(EventType.Error, processName, ex);
                this.SetResultErrorMessage(String.Format("Un error se produjo en la carga de {0}", textMessage));
            }

            // Shared fallthrough for invalid models and caught exceptions. View() is returned with
            // no model argument.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdDistrict
            });

            ViewBag.EntityTypeList = LoadEntityType().Select(d => new SelectListItem
            {
                Text = d.Description,
                Value = d.IdEntityType
            });
            return View();
        }

        public ActionResult Edit(string IdEntity)
        {
            // A null or empty id, or a record that comes back null, redirects to Index with no
            // message. Business errors and caught exceptions set an error message first.
            if (IdEntity != null && IdEntity != String.Empty)
            {
                try
                {
                    Entity business = new Entity();
                    MIROLIX.Core.Entities.CoreEntity objeto = business.SelectOne(IdEntity);

                    if (business.Result.HasError)
                    {
                        this.Log.WriteLog(EventType.Error, processName, business.Result.Exception);
                        this.SetResultErrorMessage(String.Format("Un error se produjo al cargar {0}", textMessage));
                        return RedirectToAction("Index");
                    }
                    //Valores del combo Personality
                    if (objeto != null)
                    {
                        // Any value other than "Jurídica", including null, becomes true, and any
                        // value other than "Nacional" becomes true for nationality. For example,
                        // "Natural" gives true and "Jurídica" gives false.
                        bool ValuePersonality = true;
                        if ("Jurídica" == objeto.Personality)
                        {
                            ValuePersonality = false;
                        }
                        bool ValueNacionality = true;
                        if ("Nacional" == objeto.Nacionality)
                        {
                            ValueNacionality = false;
                        }
                        // Both flags go to the ViewBag as well as to the model.
                        ViewBag.Personality = ValuePersonality;
                        ViewBag.Nacionality = ValueNacionality;

                        // Copies the stored record into the controller's model field, which is
                        // what the view receives.
                        model.IdEntity = objeto.IdEntity;
                        model.RutBranchOffice = objeto.RutBranchOffice;
                        model.FictionalRut = objeto.FictionalRut;
                        model.BusinessName = objeto.BusinessName;
                        model.IdEntityType = objeto.IdEntityType;
                        model.Personality = ValuePersonality;
                        model.Nacionality = ValueNacionality;

                        // Dates become short date strings in the server's current culture. They
                        // can then be posted back and reparsed by Convert.ToDateTime in the POST
                        // action.
                        model.EffectiveDateStart = objeto.EffectiveDateStart.ToShortDateString();
                        model.EffectiveDateEnd = objeto.EffectiveDateEnd.ToShortDateString();

                        model.BranchOfficeName = objeto.BranchOfficeName;
                        model.Alias = objeto.Alias;

                        model.PhoneNumber = objeto.PhoneNumber;
                        model.CommercialBusiness = objeto.CommercialBusiness;
                        model.Address = objeto.Address;
                        model.SecondAddress = objeto.SecondAddress;
                        model.PostalCode = objeto.PostalCode;


                        model.FaxNumber = objeto.FaxNumber;
                        ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdCountry
                        });

                        // Unlike Create, the dependent lists are filtered by the saved country,
                        // region and province, so the stored selections appear among the options
                        // when the form opens.
                        ViewBag.RegionList = LoadRegion(objeto.IdCoreCountry).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdRegion
                        });
                        ViewBag.ProvinceList = LoadProvince(objeto.IdCoreRegion).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdProvince
                        });
                        ViewBag.DistrictList = LoadDistrict(objeto.IdCoreProvince).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdDistrict
                        });

                        ViewBag.EntityTypeList = LoadEntityType().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdEntityType
                        });
                        // Each selected id is set on the model for binding and also placed in the
                        // ViewBag.
                        model.IdCountry = objeto.IdCoreCountry;

                        ViewBag.IdCountry = objeto.IdCoreCountry;

                        model.IdRegion = objeto.IdCoreRegion;
                        ViewBag.IdRegion = objeto.IdCoreRegion;

                        model.IdProvince = objeto.IdCoreProvince;
                        ViewBag.IdProvince = objeto.IdCoreProvince;

                        model.IdDistrict = objeto.IdCoreDistrict;
                        ViewBag.IdDistrict = objeto.IdCoreDistrict;

                        return View(model);
                    }
                }
                catch (Exception ex)
                {
                    this.Log.WriteLog(EventType.Error, processName, ex);
                    this.SetResultErrorMessage(String.Format("Un error se produjo en la carga de {0}", textMessage));
                }
            }
            return RedirectToAction("Index");

        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(MIROLIX.Core.Web.WebSite.Areas.Core.Models.EntityModel model)
        {
            try
            {
                // Lists are built from the posted country, region and province before validation.
                // Every return path, including invalid input and caught exceptions, then renders
                // with populated dropdowns.
                ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
                {
                    Text = d.Description,
                    Value = d.IdCountry
                });

                ViewBag.RegionList = LoadRegion(model.IdCountry).Select(d => new SelectListItem
                {
                    Text = d.Description,
                    Value = d.IdRegion
                });
                ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
                {
                    Text = d.Description,
                    Value = d.IdProvince
                });
                ViewBag.DistrictList = LoadDistrict(model.IdProvince).Select(d => new SelectListItem
                {
                    Text = d.Description,
                    Value = d.IdDistrict
                });

                ViewBag.EntityTypeList = LoadEntityType().Select(d => new SelectListItem
                {
                    Text = d.Description,
                    Value = d.IdEntityType
                });

                if (ModelState.IsValid)
                {
                    //Inicializo las variables de Los IF de Personality y Nacionality
                    string Personality = String.Empty;
                    if ((bool)model.Personality == true)
                    {
                        Personality = "Natural";
                    }
                    else
                    {
                        Personality = "Jurídica";
                    }
                    string Nacionality = String.Empty;
                    if ((bool)model.Nacionality == true)
                    {
                        Nacionality = "Extranjera";
                    }
                    else
                    {
                        Nacionality = "Nacional";
                    }
                    MIROLIX.Core.Entities.CoreEntity entity = new CoreEntity();

                    entity.IdEntity = model.IdEntity;
                    entity.IdBranchOffice = model.IdBranchOffice;
                    entity.BranchOfficeName = model.BranchOfficeName;
                    // Unlike Create, the RUT has no rutPopUp fallback and the dates have no
                    // defaults. A date string that cannot be converted throws into the outer
                    // catch, and the form is returned with the posted model.
                    entity.RutBranchOffice = model.RutBranchOffice;
                    entity.FictionalRut = (bool)model.FictionalRut;
                    entity.EffectiveDateStart = Convert.ToDateTime(model.EffectiveDateStart);
                    entity.EffectiveDateEnd = Convert.ToDateTime(model.EffectiveDateEnd);
                    entity.IdEntityType = model.IdEntityType;
                    entity.BusinessName = model.BusinessName;
                    entity.Alias = model.Alias;

                    entity.PhoneNumber = model.PhoneNumber;

                    entity.CommercialBusiness = model.CommercialBusiness;
                    entity.Address = model.Address;
                    entity.SecondAddress = model.SecondAddress;
                    entity.PostalCode = model.PostalCode;
                    entity.IdCoreCountry = model.IdCountry;
                    entity.IdCoreRegion = model.IdRegion;
                    entity.IdCoreProvince = model.IdProvince;
                    entity.IdCoreDistrict = model.IdDistrict;

                    entity.FaxNumber = model.FaxNumber;

                    entity.Personality = Personality;
                    entity.Nacionality = Nacionality;
                    // Records the signed-in ASP.NET Identity user as the editor.
                    entity.IdUserEditor = User.Identity.GetUserId();

                    // The update uses the parameterless Entity constructor, whereas Insert passes
                    // TransactionScopeEnabled. Its outcome is read only from Result.
                    Entity business = new Entity();
                    business.Update(entity);

                    // On failure, the lists are rebuilt from the same posted ids and the posted
                    // model is redisplayed with an error message.
                    if (business.Result.HasError)
                    {
                        ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdCountry
                        });
                        ViewBag.RegionList = LoadRegion(model.IdCountry).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdRegion
                        });
                        ViewBag.ProvinceList = LoadProvince(model.IdRegion).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdProvince
                        });
                        ViewBag.DistrictList = LoadDistrict(model.IdProvince).Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdDistrict
                        });

                        ViewBag.EntityTypeList = LoadEntityType().Select(d => new SelectListItem
                        {
                            Text = d.Description,
                            Value = d.IdEntityType
                        });
                        this.Log.WriteLog(EventType.Error, processName, business.Result.Exception);
                        this.SetResultErrorMessage(String.Format("Un error se produjo al guardar {0}", textMessage));
                        return View(model);
                    }
                    this.SetResultSuccessMessage(String.Format("{0} se actualizó con éxito", textMessage));
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(EventType.Error, processName, ex);
                this.SetResultErrorMessage(String.Format("Un error se produjo en la carga de {0}", textMessage));
            }
            // Reached for invalid models and caught exceptions. It returns the posted model
            // together with the lists built at the top of the method.
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public string DeleteAjax(string Id)
        {
            // Returns a serialized result string for client-side use. On success it carries the
            // confirmation text and the deleted Id; on failure the text and id are empty. The
            // business exception is passed through in both cases.
            Entity business = new Entity();
            business.Delete(Id);
            if (!business.Result.HasError)
            {
                return this.SerialiceResult(business.Result.Exception, "Registro eliminado con éxito", Id);
            }

            return this.SerialiceResult(business.Result.Exception, String.Empty, String.Empty);
        }

        public FileContentResult ExportToExcel()
        {
            Entity businessEntity = new Entity();
            // Builds a one-table DataSet from SelectAllFormatExcel and turns it into an .xlsx file
            // with the inherited CreateExcelFromDs. The file is sent with an inline
            // Content-Disposition header. On a caught exception it logs, sets ViewBag.ErrorMessage
            // and returns null.
            var ds = new DataSet();
            try
            {
                ds.Tables.Add(businessEntity.SelectAllFormatExcel());
                if (ds != null && ds.Tables.Count > 0)
                {
                    MemoryStream ms = CreateExcelFromDs(ds);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // Produces a name such as "la entidad <guid>.xlsx"; the fresh GUID keeps each
                    // download name distinct.
                    String fileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                    return File(ms.ToArray(), contentType);
                }
                else
                {
                    if (businessEntity.Result.HasError)
                    {
                        this.Log.WriteLog(EventType.Error, "Export Excel " + textMessage, businessEntity.Result.Exception);
                        ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(EventType.Error, "Export Excel " + textMessage, ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            return null;
        }




        /// <summary>
        /// Looks up a company by name or RUT and returns the first matching row as "Name|Rut". For
        /// example, a row with Name "Norte" and Rut "X" gives "Norte|X". Null or empty input, a
        /// business error, no rows and any exception all return an empty string, so callers treat
        /// empty as not found.
        /// </summary>
        public string SelectBusiness(String NameRut)
        {
            String result = String.Empty;
            try
            {
                if (NameRut != null && NameRut != String.Empty)
                {
                    Company business = new Company();
                    DataTable dt = business.SelectByNameOrRut(NameRut);
                    if (business.Result.HasError)
                    {
                        return result;
                    }
                    else if (dt != null && dt.Rows.Count > 0)
                    {
                        result = dt.Rows[0]["Name"] + "|" + dt.Rows[0]["Rut"];
                    }
                    else
                    {
                        return result;
                    }

                }
            }
            catch (Exception)
            {
                return "";
            }

            return result;
        }

        #region Metodos para rescatar lista de combobox
        /// <summary>
        /// Returns an array whose first element is a placeholder with an empty id and the text "-
        /// Seleccione -". Rows follow in the order the business layer returns them, so three
        /// countries give four items. Errors are logged and a message is stored in TempData, but
        /// the array is still returned, so a null or empty table yields only the placeholder.
        /// </summary>
        public CoreCountry[] LoadCountry()
        {
            Country business = new Country();
            DataTable dtb = business.SelectAll();

            if (business.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Users.LoadCountry()", business.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "los paises");
            }
            List<CoreCountry> list = new List<CoreCountry>();
            list.Add(new CoreCountry { IdCountry = "", Description = "- Seleccione -" });

            if (dtb != null && dtb.Rows.Count > 0)
            {
                foreach (DataRow row in dtb.Rows)
                {
                    list.Add(new CoreCountry { IdCountry = row["IdCountry"].ToString(), Description = row["Description"].ToString() });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// The country id is passed straight through. Create passes an empty string, and the edit
        /// actions pass the saved or posted country.
        /// </summary>
        public CoreRegion[] LoadRegion(string country)
        {
            Region business = new Region();
            DataTable dtb = business.SelectByCountry(country);

            if (business.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Users.LoadRegion()", business.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "las regiones");
            }
            List<CoreRegion> list = new List<CoreRegion>();
            list.Add(new CoreRegion { IdRegion = "", Description = "- Seleccione -" });

            if (dtb != null && dtb.Rows.Count > 0)
            {
                foreach (DataRow row in dtb.Rows)
                {
                    list.Add(new CoreRegion { IdRegion = row["IdRegion"].ToString(), Description = row["Description"].ToString() });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Filters by region id and builds its list with the same placeholder-first pattern as the
        /// country list.
        /// </summary>
        public CoreProvince[] LoadProvince(string idRegion)
        {
            Province business = new Province();
            DataTable dtb = business.SelectByRegion(idRegion);

            if (business.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Users.LoadProvince()", business.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", " las provincias");
            }
            List<CoreProvince> list = new List<CoreProvince>();
            list.Add(new CoreProvince { IdProvince = "", Description = "- Seleccione -" });

            if (dtb != null && dtb.Rows.Count > 0)
            {
                foreach (DataRow row in dtb.Rows)
                {
                    list.Add(new CoreProvince { IdProvince = row["IdProvince"].ToString(), Description = row["Description"].ToString() });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Districts are filtered by province id through SelectByProvincia.
        /// </summary>
        public CoreDistrict[] LoadDistrict(string idProvince)
        {
            District business = new District();
            DataTable dtb = business.SelectByProvincia(idProvince);

            if (business.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Users.LoadDistrict()", business.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", " las comunas");
            }
            List<CoreDistrict> list = new List<CoreDistrict>();
            list.Add(new CoreDistrict { IdDistrict = "", Description = "- Seleccione -" });

            if (dtb != null && dtb.Rows.Count > 0)
            {
                foreach (DataRow row in dtb.Rows)
                {
                    list.Add(new CoreDistrict { IdDistrict = row["IdDistrict"].ToString(), Description = row["Description"].ToString() });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Entity types take their display text from the Name column instead of Description. The
        /// resulting objects still expose it through the Description property that the dropdown
        /// code reads.
        /// </summary>
        public CoreEntityType[] LoadEntityType()
        {
            EntityType business = new EntityType();
            DataTable dtb = business.SelectAll();

            if (business.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Users.LoadEntityType()", business.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "los tipos de personas");
            }
            List<CoreEntityType> list = new List<CoreEntityType>();
            list.Add(new CoreEntityType { IdEntityType = "", Description = "- Seleccione -" });

            if (dtb != null && dtb.Rows.Count > 0)
            {
                foreach (DataRow row in dtb.Rows)
                {
                    list.Add(new CoreEntityType { IdEntityType = row["IdEntityType"].ToString(), Description = row["Name"].ToString() });
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Builds the JSON for a Select2 search box. Each row becomes an item whose id is parsed as
        /// an integer from IdContributor and whose text is "code - name". For example, code "A1"
        /// and name "Norte" give "A1 - Norte". A non-numeric id makes int.Parse throw out of this
        /// method.
        /// </summary>
        public string LoadContributor(string term)
        {
            Contributor bussines = new Contributor();
            var dataTable = bussines.FindSelect2(term);
            if (bussines.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Entity.LoadContributor()", bussines.Result.Exception);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "los contribuyentes");
            }

            ResponseDataSelect2 responseDataSelect2 = new ResponseDataSelect2();
            foreach (DataRow row in dataTable.Rows)
            {
                Select2 item = new Select2
                {
                    id = int.Parse(row["IdContributor"].ToString()),
                    text = row["ContributorCode"].ToString() + " - " + row["Name"].ToString(),
                };

                responseDataSelect2.results.Add(item);
            }


            // Serialized with Newtonsoft.Json and returned as a plain string rather than as a
            // JsonResult.
            return JsonConvert.SerializeObject(responseDataSelect2);


        }
        #endregion

    }
}
