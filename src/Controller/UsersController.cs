/*
 * Manages user accounts from the web UI: listing users, creating and editing accounts behind a
 * reCAPTCHA check, toggling account status, granting and removing group or role permissions per
 * company, showing a paged activity log, exporting users to Excel, holding a pending profile
 * image, and switching the active company. Form posts are copied into a CoreUsersData entity and
 * handed to the Users business object. Business objects signal failure through Result.HasError
 * instead of throwing, so every call is followed by a check of that flag, and messages reach the
 * views through TempData. A profile image arrives in a separate Upload request and waits in
 * Session until the next CreateAccount or EditAccount post takes it. The Load methods fill
 * dropdowns, each starting with a "- Seleccione -" entry whose id is empty.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROLIX.Core.Business;
using MIROLIX.Core.Entities;
using AspNetRoles = MIROLIX.Core.Business.AspNetRoles;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Flux;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// Actions that carry no attribute of their own, such as AddPermission (GET), UserLog,
    /// GetUserLogAjax and ChangeCompany, are guarded only by this class-level check.
    /// </summary>
    [CustomAuthorizeUser]
    public class UsersController : AreaBaseController
    {
        /// <summary>
        /// Business object shared by the actions of this controller instance. Its Result reflects
        /// only the last call made on it, so each check of bssUsers.Result must come directly after
        /// the call it refers to.
        /// </summary>
        private Users bssUsers = null;
        /// <summary>
        /// Working entity for CreateAccount and EditAccount. In CreateAccount it is replaced by the
        /// entity that InsertOne returns, and that entity's IdUser then keys the Identity password
        /// calls.
        /// </summary>
        private CoreUsersData entity = null;
        private UsersDataModel model = null;
        private string processName = "UsersController";
        /// <summary>
        /// Spanish noun phrase inserted into the error messages. It also prefixes the exported
        /// Excel file name.
        /// </summary>
        private string textMessage = "el usuario";

        public UsersController()
        {
            // These values are read by the views as the page heading and subtitle.
            ViewBag.Title = "Cuenta Usuarios";
            ViewBag.Description = "Creación de Cuentas Usuarios";
            bssUsers = new Users();
        }

        #region Index

        [CustomAuthorizeUser(Roles = "core_users_index")]
        public ActionResult Index()
        {
            Users bss = new Users();
            // Loads every user as a DataTable for the list view.
            var dt = bss.Todos();
            Result = bss.Result;
            // On error the view renders without ViewBag.Users, so the view has to cope with that
            // entry being absent.
            if (bss.Result.HasError)
            {
                TempData["ResultErrorMessage"] = bss.Result.Exception.Message;
                return View();
            }
            ViewBag.Users = dt;
            return View();
        }

        #endregion Index

        #region CreateAccount

        [CustomAuthorizeUser(Roles = "core_users_createaccount")]
        public ActionResult CreateAccount()
        {
            // Each list is built from the placeholder-first arrays of the Load methods. The empty
            // id passed to the region, province and district loaders means no parent choice
            // narrows them here; the business layer decides what an empty id returns.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdDistrict
            });
            ViewBag.PrefixList = LoadPrefix().Select(d => new SelectListItem()
            {
                Text = d.Name,
                Value = d.IdPrefix
            });
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_users_createaccount")]
        public ActionResult CreateAccount(UsersDataModel model)
        {
            // The posted ids are echoed into ViewBag so the redisplayed form can reselect the
            // user's choices when it comes back with errors.
            ViewBag.IdCountry = model.IdCountry;
            ViewBag.IdRegion = model.IdRegion;
            ViewBag.IdProvince = model.IdProvince;
            ViewBag.IdDistrict = model.IdDistrict;
            // The lists are rebuilt before the try, so every later return View(model), including
            // the one after the catch, has its dropdown data.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdDistrict
            });
            ViewBag.PrefixList = LoadPrefix().Select(d => new SelectListItem()
            {
                Text = d.Name,
                Value = d.IdPrefix
            });
            try
            {
                //Validacion de Recaptcha de Google
                string ReCaptcha = Request["g-recaptcha-response"];
                string secretKey = "YOUR_RECAPTCHA_SECRET_KEY";
                var client = new WebClient();
                // The configured verify URL is a format string: {0} receives the secret and {1}
                // the token posted by the widget. Google's siteverify service replies with JSON
                // that holds a boolean "success". A network error or a reply that is not JSON
                // throws and ends in the catch below.
                var json = client.DownloadString(string.Format(System.Configuration.ConfigurationManager.AppSettings["RecaptchaVerifyUrl"], secretKey, ReCaptcha));
                var obj = JObject.Parse(json);
                var status = (bool)obj.SelectToken("success");
                ViewBag.Message = status ? "Google reCaptcha validation success" : "Google reCaptcha validation failed";

                // Model validation and the captcha result must both pass. A failure in either one
                // leads to the same else branch.
                if (ModelState.IsValid && status)
                {
                    // Email uniqueness is checked before anything is written. Any existing row
                    // with this address stops the creation and redisplays the form.
                    DataTable dt = bssUsers.SelectByEmail(model.MailAddress);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        TempData["ResultErrorMessage"] = "Email ya Registrado";
                        return View(model);
                    }
                    entity = new CoreUsersData();
                    entity.IdPrefix = model.IdPrefix;
                    entity.Name = model.Name;
                    entity.MidleName = model.MidleName;
                    entity.LastName = model.LastName;
                    entity.Address = model.Address;
                    entity.IdDistrict = model.IdDistrict;
                    entity.MobileNumber = model.MobileNumber;
                    entity.MailAddress = model.MailAddress;
                    entity.PhoneNumber = model.PhoneNumber;
                    // The creator is recorded as the Identity id of the signed-in user, not as any
                    // value taken from the form.
                    entity.IdUserCreator = User.Identity.GetUserId();
                    entity.IsEnabled = model.IsEnabled;
                    entity.Rut = model.Rut;
                    entity.IdRegion = model.IdRegion;
                    entity.IdProvince = model.IdProvince;
                    entity.IdCountry = model.IdCountry;
                    //Guarda la imagen del Profile
                    entity.ImageProfile = UploadedImageForCurrentUser();

                    // InsertOne receives the plain password alongside the entity and returns the
                    // stored entity. Its IdUser is what the Identity calls below rely on.
                    entity = bssUsers.InsertOne(entity, model.Password);
                    if (!bssUsers.Result.HasError)
                    {
                        //IDENTITY
                        UserManager<IdentityUser> userManager = new UserManager<IdentityUser>(new UserStore<IdentityUser>());
                        // UserManager.AddPassword fails when the account already has a password,
                        // so the existing one is removed first. The pair leaves the login password
                        // hashed by ASP.NET Identity's own hasher.
                        userManager.RemovePassword(entity.IdUser);
                        userManager.AddPassword(entity.IdUser, model.Password);
                        //FIN IDENTITY
                        TempData["ResultSuccessMessage"] = string.Format("El usuario {0} {1} {2} fue creado con exito.", entity.Name, entity.MidleName, entity.LastName);
                        // Post-redirect-get: TempData survives the redirect, so the success
                        // message shows on Index.
                        return RedirectToAction("Index");
                    }
                    else
                    {
                        // The exception is logged, while the user sees only a generic message. The
                        // form then falls through to be redisplayed.
                        Log.WriteLog(EventType.Error, "Users.CreateAccount()", bssUsers.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                    }
                }
                else
                {
                    // Every model error is gathered into one string. When none exist, the only way
                    // to reach this branch is a failed captcha, which explains the fallback text.
                    var errors = string.Empty;
                    foreach (ModelState msValue in ViewData.ModelState.Values)
                    {
                        foreach (ModelError error in msValue.Errors)
                        {
                            errors += string.Format("{0} \r\n ", error.ErrorMessage);
                        }
                    }
                    if (errors == string.Empty)
                        TempData["ResultErrorMessage"] = "El captcha es invalido";
                    else
                        TempData["ResultErrorMessage"] = errors;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the captcha request, the JSON parsing or the
                // business layer, is shown as its own message, and the form is redisplayed with
                // the posted values.
                TempData["ResultErrorMessage"] = ex.Message;
            }
            return View(model);
        }

        #endregion CreateAccount

        #region EditAccount

        /// <summary>
        /// Loads three things for one user: the raw row, used for the header and the photo; the
        /// permission table; and the entity, which fills the form.
        /// </summary>
        [CustomAuthorizeUser(Roles = "core_users_editaccount")]
        public ActionResult EditAccount(string Id)
        {
            var dtDatos = bssUsers.Select(Id);
            Result = bssUsers.Result;
            ViewBag.Users = dtDatos;
            
            ViewBag.UserId = Id;
            // Each load stops the action on error before the next one runs, so permissions and the
            // image are only fetched for a user row that loaded.
            if (bssUsers.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.EditAccount()", bssUsers.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                return View();
            }
            var dtPermission = bssUsers.SelectPermissionUser(Id);
            Result = bssUsers.Result;
            if (bssUsers.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.SelectPermissionUser()", bssUsers.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "los permisos del usuario");
                return View();
            }

            ViewBag.UsersPermission = dtPermission;
            // A database NULL comes back as DBNull, whose ToString() is "", so a missing image
            // takes the else branch. Any other value is cast to byte[] and embedded as a base64
            // data URI; for example, 3 bytes become 4 base64 characters.
            if (dtDatos != null && dtDatos.Rows.Count > 0 && dtDatos.Rows[0]["ImageProfile"] != null && dtDatos.Rows[0]["ImageProfile"].ToString() != "")
            {
                var image = (byte[])dtDatos.Rows[0]["ImageProfile"];
                var base64String = Convert.ToBase64String(image, 0, image.Length);
                ViewBag.ImageUrl = "data:image/png;base64," + base64String;
            }
            else
            {
                // Static placeholder avatar used when the user has no stored image.
                ViewBag.ImageUrl = "/assets/img/avatars/usuario-vacio.png";
            }

            UsersDataModel model = new UsersDataModel();
            entity = bssUsers.SelectOne(Id);
            // The id is set before the lookup, so the form still posts the right IdUser even when
            // SelectOne finds no entity.
            model.IdUser = Id;
            if (entity != null)
            {
                model.IdUser = entity.IdUser;
                model.IdPrefix = entity.IdPrefix;
                model.Name = entity.Name;
                model.MidleName = entity.MidleName;
                model.LastName = entity.LastName;
                model.Address = entity.Address;
                model.IdDistrict = entity.IdDistrict;
                model.MobileNumber = entity.MobileNumber;
                model.MailAddress = entity.MailAddress;
                model.PhoneNumber = entity.PhoneNumber;
                model.IsEnabled = entity.IsEnabled;
                model.Rut = entity.Rut;
                model.IdCountry = entity.IdCountry;
                model.IdRegion = entity.IdRegion;
                model.IdProvince = entity.IdProvince;
            }

            // The same unfiltered dropdown lists as in CreateAccount. The model's ids select the
            // current values.
            ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdCountry
            });
            ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdRegion
            });
            ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdProvince
            });
            ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem()
            {
                Text = d.Description,
                Value = d.IdDistrict
            });
            ViewBag.PrefixList = LoadPrefix().Select(d => new SelectListItem()
            {
                Text = d.Name,
                Value = d.IdPrefix
            });
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_users_editaccount")]
        public ActionResult EditAccount(UsersDataModel model)
        {
            // Same captcha check as CreateAccount. In this action the dropdown lists are built
            // inside the try, after the captcha response has been parsed.
            try
            {
                //Validacion de Recaptcha de Google
                string ReCaptcha = Request["g-recaptcha-response"];
                string secretKey = "YOUR_RECAPTCHA_SECRET_KEY";
                var client = new WebClient();
                var json = client.DownloadString(string.Format(System.Configuration.ConfigurationManager.AppSettings["RecaptchaVerifyUrl"], secretKey, ReCaptcha));
                var obj = JObject.Parse(json);
                var status = (bool)obj.SelectToken("success");
                ViewBag.Message = status ? "Google reCaptcha validation success" : "Google reCaptcha validation failed";
                ViewBag.CountryList = LoadCountry().Select(d => new SelectListItem()
                {
                    Text = d.Description,
                    Value = d.IdCountry
                });
                ViewBag.RegionList = LoadRegion("").Select(d => new SelectListItem()
                {
                    Text = d.Description,
                    Value = d.IdRegion
                });
                ViewBag.ProvinceList = LoadProvince("").Select(d => new SelectListItem()
                {
                    Text = d.Description,
                    Value = d.IdProvince
                });
                ViewBag.DistrictList = LoadDistrict("").Select(d => new SelectListItem()
                {
                    Text = d.Description,
                    Value = d.IdDistrict
                });
                ViewBag.PrefixList = LoadPrefix().Select(d => new SelectListItem()
                {
                    Text = d.Name,
                    Value = d.IdPrefix
                });
                // The new password is optional here: the model's Required applies to the account's creation.
                if (string.IsNullOrEmpty(model.Password) && string.IsNullOrEmpty(model.RepeatPassword))
                {
                    // Removing both entries discards their validation errors, so IsValid then
                    // depends only on the other fields. If either box is filled, both stay
                    // validated.
                    ModelState.Remove("Password");
                    ModelState.Remove("RepeatPassword");
                }
                if (ModelState.IsValid && status)
                {
                    // The stored entity is loaded first and its fields are overwritten. When no
                    // entity is found, a blank one is filled instead and passed to UpdateOne.
                    entity = bssUsers.SelectOne(model.IdUser);
                    if (entity == null)
                    {
                        entity = new CoreUsersData();
                    }
                    entity.IdPrefix = model.IdPrefix;
                    entity.Name = model.Name;
                    entity.MidleName = model.MidleName;
                    entity.LastName = model.LastName;
                    entity.Address = model.Address;
                    entity.IdDistrict = model.IdDistrict;
                    entity.MobileNumber = model.MobileNumber;
                    entity.MailAddress = model.MailAddress;
                    entity.PhoneNumber = model.PhoneNumber;
                    entity.IdUserCreator = User.Identity.GetUserId();
                    entity.IsEnabled = model.IsEnabled;
                    entity.Rut = model.Rut;
                    // Takes the image pending in Session for this form's IdUser, or null when none
                    // was uploaded by the current user.
                    entity.ImageProfile = UploadedImageForCurrentUser();
                    entity.IdCountry = model.IdCountry;
                    entity.IdRegion = model.IdRegion;
                    entity.IdProvince = model.IdProvince;


                    // The return value is not used; success is read from bssUsers.Result on the
                    // next line.
                    bssUsers.UpdateOne(entity);
                    if (!bssUsers.Result.HasError)
                    {
                        //IDENTITY
                        if ((model.Password != null && model.Password != string.Empty) && (model.RepeatPassword != null && model.RepeatPassword != string.Empty)) {
                            UserManager<IdentityUser> userManager = new UserManager<IdentityUser>(new UserStore<IdentityUser>());
                            userManager.RemovePassword(entity.IdUser);
                            userManager.AddPassword(entity.IdUser, model.Password);
                        }
                        //FIN IDENTITY
                        TempData["ResultSuccessMessage"] = string.Format("El usuario {0} {1} {2} fue creado con exito.", entity.Name, entity.MidleName, entity.LastName);
                        // A relative URL: the browser resolves it against the current
                        // .../EditAccount path, so it reloads this edit page for the same user
                        // through the GET action.
                        return Redirect("EditAccount?Id=" + model.IdUser);
                    }
                    else
                    {
                        Log.WriteLog(EventType.Error, "Users.Update()", bssUsers.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                    }
                }
                else
                {
                    var errors = string.Empty;
                    foreach (ModelState msValue in ViewData.ModelState.Values)
                    {
                        foreach (ModelError error in msValue.Errors)
                        {
                            errors += string.Format("{0} \r\n ", error.ErrorMessage);
                        }
                    }
                    if (errors == string.Empty)
                        TempData["ResultErrorMessage"] = "El captcha es invalido";
                    else
                        TempData["ResultErrorMessage"] = errors;
                }
            }
            catch (Exception ex)
            {
                TempData["ResultErrorMessage"] = ex.Message;
            }

            // Reached after any failed save. It reloads the same user row, permissions and image
            // as the GET action, so the redisplayed view has everything it needs.
            var dtDatos = bssUsers.Select(model.IdUser);
            Result = bssUsers.Result;
            ViewBag.Users = dtDatos;
            ViewBag.UserId = model.IdUser;
            if (bssUsers.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.Select()", bssUsers.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                return View();
            }
            var dtPermission = bssUsers.SelectPermissionUser(model.IdUser);
            Result = bssUsers.Result;
            if (bssUsers.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.SelectPermissionUser()", bssUsers.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "los permisos del usuario");
                return View();
            }

            ViewBag.UsersPermission = dtPermission;
            // Same DBNull-to-"" test as in the GET action, deciding between the stored image and
            // the default avatar.
            if (dtDatos != null && dtDatos.Rows.Count > 0 && dtDatos.Rows[0]["ImageProfile"] != null && dtDatos.Rows[0]["ImageProfile"].ToString() != "") {
                var image = (byte[])dtDatos.Rows[0]["ImageProfile"];
                var base64String = Convert.ToBase64String(image, 0, image.Length);
                ViewBag.ImageUrl = "data:image/png;base64," + base64String;
            }
            else
            {
                ViewBag.ImageUrl = "/assets/img/avatars/usuario-vacio.png";
            }
            return View(model);
        }

        #endregion EditAccount
        #region ChangeStatusAjax

        /// <summary>
        /// AJAX endpoint that returns the serialized string built by SerialiceResult. On success
        /// the message and the Id are passed back; on failure both are empty and only the exception
        /// is included.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_users_changestatus")]
        public string ChangeStatusAjax(string Id, bool valor)
        {
            Users bss = new Users();
            bss.ChangeStatus(Id, valor);
            if (!bss.Result.HasError)
                return SerialiceResult(bss.Result.Exception, "cambio de estado con éxito", Id);
            else
                return SerialiceResult(bss.Result.Exception, "", "");
        }

        #endregion ChangeStatusAjax

        #region Permission

        /// <summary>
        /// Read-only permission page for one user. It loads the user row and the permission table
        /// the same way EditAccount does, but without the form entity.
        /// </summary>
        [CustomAuthorizeUser(Roles = "core_users_addpermision")]
        public ActionResult Permission(string Id)
        {
            var dtUser = bssUsers.Select(Id);
            Result = bssUsers.Result;
            ViewBag.Users = dtUser;
            ViewBag.UserId = Id;
            if (bssUsers.Result.HasError)
            {
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                return View();
            }
            var dtPermission = bssUsers.SelectPermissionUser(Id);
            Result = bssUsers.Result;
            if (bssUsers.Result.HasError)
            {
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "los permisos del usuario");
                return View();
            }

            ViewBag.UsersPermission = dtPermission;

            // Same image selection rule as EditAccount: binary data becomes a data URI, and NULL
            // becomes the default avatar.
            if (dtUser != null && dtUser.Rows.Count > 0 && dtUser.Rows[0]["ImageProfile"] != null && dtUser.Rows[0]["ImageProfile"].ToString() != "")
            {
                var image = (byte[])dtUser.Rows[0]["ImageProfile"];
                var base64String = Convert.ToBase64String(image, 0, image.Length);
                ViewBag.ImageUrl = "data:image/png;base64," + base64String;
            }
            else
            {
                ViewBag.ImageUrl = "/assets/img/avatars/usuario-vacio.png";
            }
            return View();
        }

        /// <summary>
        /// Fills the add-permission form: all groups, all roles, the target user's row, and the
        /// companies linked to the signed-in user rather than to the target user.
        /// </summary>
        public ActionResult AddPermission(string UserId)
        {
            //Parametros para mostrar los dropdown de Grupos y Permisos
            Group bssGroup = new Group();
            // This local variable hides the bssUsers field, so the field's Result is left
            // untouched by this action.
            Users bssUsers = new Users();
            AspNetRoles bssRole = new AspNetRoles();

            var dtGroup = bssGroup.SelectAll();
            var dtUsers = bssUsers.Select(UserId);
            var dtRole = bssRole.SelectAll();
            ViewBag.Groups = dtGroup;
            ViewBag.Users = dtUsers;
            ViewBag.UserId = UserId;
            ViewBag.Roles = dtRole;

            //Parametros para mostrar el Dropdown de empresas
            Company BssCompany = new Company();
            // Company options come from the signed-in user's own companies, so only those
            // companies can be chosen in the form.
            DataTable dt = BssCompany.SelectByUserDataTable(User.Identity.GetUserId());
            if (BssCompany.Result.HasError)
            {
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "las empresas");
                return View();
            }

            ViewBag.ListCompany = dt;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_users_addpermision")]
        public ActionResult AddPermission()
        {
            //Opciones y companias seleccionadas
            string userId = Request["UserId"];
            // Values are read directly from the posted form fields rather than through model
            // binding.
            string idGroup = Request["Group"];
            string RolesGroup = Request["rolesGroup"];
            string IdCompany = Request["IdCompany"];

            Users bss = new Users();
            //Valida si el campo de empresas no viene vacio
            if (IdCompany == string.Empty || IdCompany == null)
            {
                TempData["ResultWarningMessage"] = "Debe seleccionar una empresa";
                // RedirectToAction sets the explicit action name after copying the route values,
                // so "Permission" wins over the action entry and the browser returns to this
                // user's permission page carrying the warning.
                return RedirectToAction("Permission", new RouteValueDictionary(new
                {
                    controller = "Users",
                    action = "Index",
                    id = userId
                }));
            }

            //Valida que al menos tenga seleccionado un grupo o un permiso
            if (idGroup == string.Empty || idGroup == null)
            {
                // At least one of group or role is required; both may be sent together. For
                // example, Group="" with rolesGroup="" is rejected, while Group="" with a role
                // chosen passes.
                if (RolesGroup == string.Empty || RolesGroup == null)
                {
                    TempData["ResultWarningMessage"] = "Debe seleccionar un Permiso, Grupo o Ambos";
                    return RedirectToAction("Permission", new RouteValueDictionary(new
                    {
                        controller = "Users",
                        action = "Index",
                        id = userId
                    }));
                }
            }
            // Passes the group and role values as received, so either one may be empty when the
            // other was chosen.
            bss.Insert_Group_Permission(userId, idGroup, RolesGroup, IdCompany);
            Result = bss.Result;
            if (!bss.Result.HasError)
            {
                TempData["ResultSuccessMessage"] = "El Registro fue agregado con éxito";
                return Redirect("Permission?Id=" + userId);
            }
            // On a business-layer error no redirect happens; the view is rendered directly, and
            // Result holds the error.
            return View();
        }

        #endregion Permission

        #region DeletePermisionByUserAjax

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_users_deletepermision")]
        public string DeletePermisionByUserAjax(string Id, string Tipo, string UserId, string IdCompany)
        {
            // Deletes one permission entry identified by Id and Tipo for the given user and
            // company. The response mirrors ChangeStatusAjax: the Id on success, empty strings on
            // failure.
            Users bss = new Users();
            bss.DeletePermission(Id, Tipo, UserId, IdCompany);
            if (!bss.Result.HasError)
                return SerialiceResult(bss.Result.Exception, "Perimo eliminado con éxito", Id);
            else
                return SerialiceResult(bss.Result.Exception, "", "");
        }

        #endregion DeletePermisionByUserAjax

        #region UserLog

        /// <summary>
        /// Header data for the log page: the user row and the photo. The log entries themselves are
        /// fetched later by the AJAX endpoints.
        /// </summary>
        public ActionResult UserLog(string Id)
        {
            var dtDatos = bssUsers.Select(Id);
            ViewBag.Users = dtDatos;
            ViewBag.UserId = Id;
            if (bssUsers.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.Select()", bssUsers.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
                return View();
            }

            if (dtDatos != null && dtDatos.Rows.Count > 0 && dtDatos.Rows[0]["ImageProfile"] != null && dtDatos.Rows[0]["ImageProfile"].ToString() != "")
            {
                var image = (byte[])dtDatos.Rows[0]["ImageProfile"];
                var base64String = Convert.ToBase64String(image, 0, image.Length);
                ViewBag.ImageUrl = "data:image/png;base64," + base64String;
            }
            else
            {
                ViewBag.ImageUrl = "/assets/img/avatars/usuario-vacio.png";
            }
            return View();
        }

        public string GetUserLogAjax(string Id)
        {
            Users bss = new Users();
            // Returns the raw log rows of one user for AJAX callers.
            var dtData = bss.SelectUserLog(Id);
            Result = bss.Result;

            ResultJson result = new ResultJson();
            // Flag is true even when the query failed or returned nothing. In those cases data is
            // simply left unset.
            result.Flag = true;
            if (dtData != null && dtData.Rows.Count > 0)
            {
                // The DataTable is serialized by Json.NET into an array of row objects. It is then
                // serialized again as part of result, so the client receives data as a JSON string
                // nested inside the outer JSON.
                result.data = JsonConvert.SerializeObject(dtData);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Grilla Log por usuario
        /// </summary>
        /// <returns></returns>
        public ActionResult GetJson_UserLog_Ajax()
        {
            Users bss = new Users();
            UserLogDT dtDatosPrincal = new UserLogDT();

            // DataTables server-side request parameters. Each one must be present, because a
            // missing key makes ToString() throw, and draw, start and length must parse as
            // integers.
            int draw = int.Parse(Request["draw"].ToString());
            int start = int.Parse(Request["start"].ToString());
            int lenght = int.Parse(Request["length"].ToString());
            string ordenDireccion = Request["order[0][dir]"].ToString();
            string ordenCampo = Request["order[0][column]"].ToString();
            string buscar = Request["search[value]"].ToString();

            // Paging, ordering by column index and direction, and the search text are all applied
            // by the business layer. Only one page of rows comes back.
            var table = bss.TodosUserLog_Paginado(draw, start, lenght, ordenDireccion, ordenCampo, buscar);

            long TotalReg = 0;
            List<string[]> lista = new List<string[]>();
            foreach (DataRow dr in table.Rows)
            {
                // Every row carries the same RowTotal, the count of all matching rows, so keeping
                // the last value read is enough. An empty page leaves TotalReg at 0.
                TotalReg = int.Parse(dr["RowTotal"].ToString());
                List<string> l = new List<string>();
                // The values are added in the grid's column order: column index 0 is Id, up to 6
                // for AccessDate. The ordering index sent by the client refers to this order.
                l.Add(dr["Id"].ToString());
                l.Add(dr["UserlogTypeName"].ToString());
                l.Add(dr["AreaName"].ToString());
                l.Add(dr["ControllerName"].ToString());
                l.Add(dr["ActionName"].ToString());
                l.Add(dr["UserName"].ToString());
                l.Add(dr["AccessDate"].ToString());

                dtDatosPrincal.data.Add(l.ToArray());
            }
            // Both counts get the filtered total, so the grid pages over matching rows. For
            // example, RowTotal 57 with length 10 gives 6 pages.
            dtDatosPrincal.recordsFiltered = TotalReg;
            dtDatosPrincal.recordsTotal = TotalReg;
            // draw is echoed back unchanged so DataTables can drop responses to requests it has
            // already superseded.
            dtDatosPrincal.draw = draw;
            // AllowGet lets the grid fetch this JSON with a GET request.
            return Json(dtDatosPrincal, JsonRequestBehavior.AllowGet);
        }

        #endregion UserLog

        #region Load

        /// <summary>
        /// Charge Country
        /// </summary>
        /// <returns></returns>
        public CoreCountry[] LoadCountry()
        {
            // Fills the country dropdown. A load error is logged and reported through TempData,
            // but the method still returns the placeholder-only list rather than failing.
            Country bss = new Country();
            DataTable dt = bss.SelectAll();
            if (bss.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.LoadCountry()", bss.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "los paises");
            }
            List<CoreCountry> Lista = new List<CoreCountry>();
            // The placeholder always sits at index 0 with an empty id, so an untouched dropdown
            // posts "". For example, 3 countries produce an array of 4 items.
            Lista.Add(new CoreCountry() { IdCountry = "", Description = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CoreCountry()
                    {
                        IdCountry = dr["IdCountry"].ToString(),
                        Description = dr["Description"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        /// <summary>
        /// Charge Region
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        public CoreRegion[] LoadRegion(string country)
        {
            Region bss = new Region();
            // The country id narrows the regions. Callers in this controller pass "", leaving the
            // business layer to decide what that returns.
            DataTable dt = bss.SelectByCountry(country);
            if (bss.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.LoadRegion()", bss.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "las regiones");
            }

            List<CoreRegion> Lista = new List<CoreRegion>();
            // Same placeholder-first rule as LoadCountry.
            Lista.Add(new CoreRegion() { IdRegion = "", Description = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CoreRegion()
                    {
                        IdRegion = dr["IdRegion"].ToString(),
                        Description = dr["Description"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        /// <summary>
        /// Charge Province
        /// </summary>
        /// <param name="idRegion"></param>
        /// <returns></returns>
        public CoreProvince[] LoadProvince(string idRegion)
        {
            Province bss = new Province();
            // Narrowed by region id, with the same placeholder and error handling as LoadRegion.
            DataTable dt = bss.SelectByRegion(idRegion);
            if (bss.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.LoadProvince()", bss.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " las provincias");
            }

            List<CoreProvince> Lista = new List<CoreProvince>();
            Lista.Add(new CoreProvince() { IdProvince = "", Description = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CoreProvince()
                    {
                        IdProvince = dr["IdProvince"].ToString(),
                        Description = dr["Description"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        /// <summary>
        /// Charge District
        /// </summary>
        /// <param name="idProvince"></param>
        /// <returns></returns>
        public CoreDistrict[] LoadDistrict(string idProvince)
        {
            District bss = new District();
            // Narrowed by province id through SelectByProvincia, with the same placeholder and
            // error handling.
            DataTable dt = bss.SelectByProvincia(idProvince);
            if (bss.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.LoadDistrict()", bss.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " las comunas");
            }

            List<CoreDistrict> Lista = new List<CoreDistrict>();
            Lista.Add(new CoreDistrict() { IdDistrict = "", Description = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CoreDistrict()
                    {
                        IdDistrict = dr["IdDistrict"].ToString(),
                        Description = dr["Description"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        /// <summary>
        /// Charge Prefix
        /// </summary>
        /// <returns></returns>
        public CorePrefix[] LoadPrefix()
        {
            Prefix bss = new Prefix();
            // Prefix items use Name as their display text, unlike the location lists, which use
            // Description.
            DataTable dt = bss.SelectAll();
            if (bss.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.LoadPrefix()", bss.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "los prefijos");
            }
            List<CorePrefix> Lista = new List<CorePrefix>();
            Lista.Add(new CorePrefix() { IdPrefix = "", Name = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CorePrefix()
                    {
                        IdPrefix = dr["IdPrefix"].ToString(),
                        Name = dr["Name"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        /// <summary>
        /// Charge Compant
        /// </summary>
        /// <returns></returns>
        public CoreCompany[] LoadCompany()
        {
            Company bss = new Company();
            // Every company, with a placeholder first. Errors are logged and reported, and a
            // placeholder-only list is still returned.
            DataTable dt = bss.SelectAll();
            if (bss.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Users.LoadCompany", bss.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " las empresas");
            }
            List<CoreCompany> Lista = new List<CoreCompany>();
            Lista.Add(new CoreCompany() { IdCompany = "", Name = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CoreCompany()
                    {
                        IdCompany = dr["IdCompany"].ToString(),
                        Name = dr["Name"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        public CoreCompany[] LoadEmpresas(string idUser, string selected)
        {
            Company bss = new Company();
            // Companies are looked up by the given user value. Unlike LoadCompany, a failure here
            // is reported through TempData only and is not logged.
            DataTable dt = bss.SelectByUserNameDataTable(idUser);
            if (bss.Result.HasError)
            {
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", "las categorias de competencias");
            }
            List<CoreCompany> Lista = new List<CoreCompany>();
            Lista.Add(new CoreCompany() { IdCompany = "", Name = "- Seleccione -" });
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Lista.Add(new CoreCompany()
                    {
                        IdCompany = dr["IdCompany"].ToString(),
                        Name = dr["Name"].ToString()
                    });
                }
            }
            return Lista.ToArray();
        }

        #endregion Load

        #region Export

        /// <summary>
        /// Uses the same role as Index. It builds one sheet from SelectAllFormatExcel and streams
        /// it back as an .xlsx file.
        /// </summary>
        [CustomAuthorizeUser(Roles = "core_users_index")]
        public FileContentResult ExportToExcel()
        {
            var bss = new Users();
            DataSet ds = new DataSet();
            try
            {
                ds.Tables.Add(bss.SelectAllFormatExcel());
                if (ds != null && ds.Tables.Count > 0)
                {
                    // CreateExcelFromDs turns the DataSet into workbook bytes in memory. The
                    // stream's whole buffer is then returned as the file content.
                    MemoryStream ms = CreateExcelFromDs(ds);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // A GUID keeps each download's name distinct, for example "el usuario
                    // 3b1e….xlsx".
                    string fileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";
                    // "inline" asks the browser to open the file rather than force a download
                    // dialog. The name is quoted to allow the spaces in textMessage.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
                    return File(ms.ToArray(), contentType);
                }
                else
                {
                    if (bss.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Export Excel " + textMessage, bss.Result.Exception);
                        ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Export Excel " + textMessage, ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }
            // Reached on every failure path. MVC turns a null action result into an empty
            // response.
            return null;
        }

        #endregion Export

        #region

        /// <summary>
        /// File: the image uploaded in this session for the account of the form that sends IdUser
        /// (none for a new account), until that account is saved.
        /// </summary>
        public FileUpload fileUpload
        {
            // The Session key combines "fileUpload" with the IdUser field of the current request.
            // An edit form sending "abc" uses "fileUploadabc", while a create form with no IdUser
            // uses just "fileUpload". Upload and the later save must therefore send the same
            // IdUser.
            get { return Session["fileUpload" + Request["IdUser"]] as FileUpload; }
            set { Session["fileUpload" + Request["IdUser"]] = value; }
        }

        /// <summary>
        /// Upload
        /// </summary>
        public void Upload()
        {
            // Every file in the request is read in turn, but each one overwrites the same Session
            // slot, so only the last file remains pending.
            for (int i = 0; i < Request.Files.Count; i++)
            {
                HttpPostedFileBase file = Request.Files[i];
                string fileName = file.FileName;
                byte[] fileContent;

                using (var binaryReader = new BinaryReader(file.InputStream))
                {
                    // ReadBytes with the declared ContentLength reads the whole posted stream into
                    // memory.
                    fileContent = binaryReader.ReadBytes(file.ContentLength);
                }
                var upload = new FileUpload();
                upload.fileContent = fileContent;
                upload.fileName = fileName;
                // The uploader's Identity id is stored with the file, so
                // UploadedImageForCurrentUser only hands the image to saves made by that same
                // user.
                upload.user = User.Identity.GetUserId();
                fileUpload = upload;
            }
        }

        /// <summary>
        /// Returns the pending image bytes only when a file with a name is waiting under this
        /// request's key and was uploaded by the signed-in user. Otherwise it returns null.
        /// </summary>
        private byte[] UploadedImageForCurrentUser()
        {
            var upload = fileUpload;
            if (upload == null || upload.fileName == null || !string.Equals(upload.user, User.Identity.GetUserId()))
                return null;
            // Taken once: the next account saved gets no image unless one is uploaded again.
            fileUpload = new FileUpload();
            return upload.fileContent;
        }

        /// <summary>
        /// Delete
        /// </summary>
        public void Delete()
        {
            // Discards the pending image the same way UploadedImageForCurrentUser does after
            // taking one, so the next save gets no image.
            fileUpload = new FileUpload();
        }

        #endregion

        #region ChangeCompany

        public ActionResult ChangeCompany(string IdCompany)
        {
            // Cleared first, so an IdCompany that does not match any of the user's companies
            // leaves no company selected.
            Session["UserCompany"] = null;
            if (UserCompanies != null)
            {
                // Only companies already listed in UserCompanies can be chosen, compared by exact
                // id.
                var UserCompany = UserCompanies.FirstOrDefault(i => i.IdCompany == IdCompany);
                if (UserCompany != null)
                {
                    Session["empresa_seleccionada"] = UserCompany.IdCompany;
                    Session["UserCompany"] = UserCompany;
                    // The selection is stored in two Session keys and in a cookie holding the
                    // company serialized as JSON.
                    SetCookie("UserCompany", global::MIROLIX.Flux.Core.SerializeObjectToJSON(UserCompany));
                }
            }
            // Always ends on the Home index, whether or not the company was found.
            return RedirectToRoute(new { action = "index", controller = "Home", id = "" });
        }

        #endregion ChangeCompany
    }
}
