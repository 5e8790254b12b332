/*
 * Drives the management screens for site map nodes: listing, creating, editing, deleting and
 * exporting them to an Excel workbook. Each action builds a fresh SiteMap business object, makes
 * one call, then checks its Result.HasError. On a reported error it logs and leaves a Spanish
 * message in TempData instead of throwing. The Create and Edit forms share three helpers that
 * build drop-down lists, each headed by a "- Seleccione -" placeholder. The POST actions rebuild
 * these lists whenever they fall back to re-rendering the form. Delete answers with a serialized
 * string and refuses nodes that still have children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Web.Mvc;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;
using MIROLIX.Core.Web.WebSite.Areas.Core.Models;
using MIROLIX.Flux;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Business;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    /// <summary>
    /// Every action and public helper here passes this class-level check; most actions also carry
    /// their own attribute that names a specific role.
    /// </summary>
    [CustomAuthorizeUser]
    public class SiteMapController : AreaBaseController
    {

        private string processName = "SiteMapController";
        /// <summary>
        /// Shown to users inside the error messages and used as the leading text of the exported
        /// file name.
        /// </summary>
        private string textMessage = "Mapa Sitio";

        /// <summary>
        /// Puts every node into ViewBag.SiteMaps and renders the list even after a load error, so
        /// the view receives whatever SelectAll returned in that case.
        /// </summary>
        [CustomAuthorizeUser(Roles = "core_sitemap_index")]
        // GET: Core/SiteMap
        public ActionResult Index()
        {
            SiteMap oclsSiteMap = new SiteMap();
            var lstCoreSiteMapNodes = oclsSiteMap.SelectAll();

            // The business layer reports failures through Result rather than by throwing, so
            // success is only known after this check.
            if (oclsSiteMap.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Region.Update()", oclsSiteMap.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", textMessage);
            }

            ViewBag.SiteMaps = lstCoreSiteMapNodes;
            return View();
        }

        [CustomAuthorizeUser(Roles = "core_sitemap_create")]
        public ActionResult Create()
        {
            // Roles use the role Name as both text and value, so a node's roles field stores
            // names, not role ids. Parents use key as value and the node title, which LoadSiteMap
            // copies into description, as text.
            ViewBag.Roles = LoadPermission().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.WebIcon = LoadWebIcon().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.ParentSiteMaps = LoadSiteMap().Select(d => new SelectListItem { Text = d.description, Value = d.key });
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_sitemap_create")]
        public ActionResult Create( SiteMapModel model)
        {
            SiteMap oclsSiteMap = new SiteMap();

            try
            {
                // An invalid model skips the insert and falls through to rebuild the lists and
                // re-render the form with the posted values.
                if (ModelState.IsValid)
                {                  
                    CoreSiteMapNode oclsSiteMapNode = new CoreSiteMapNode();
                    oclsSiteMapNode.title = model.title;
                    oclsSiteMapNode.description = model.description;
                    oclsSiteMapNode.imageurl = model.imageurl;
                    oclsSiteMapNode.roles = model.roles;
                    oclsSiteMapNode.area = model.area;
                    oclsSiteMapNode.controller = model.controller;
                    oclsSiteMapNode.action = model.action;
                    // New nodes get the server's local time, and their change frequency and update
                    // priority are fixed at 0 rather than taken from the form.
                    oclsSiteMapNode.CreatedAt = DateTime.Now;
                    oclsSiteMapNode.changefrequencyid = 0;
                    oclsSiteMapNode.updatepriorityid = 0;
                    oclsSiteMapNode.order = model.order;

                    // The parent key is passed to InsertOne beside the node instead of being set
                    // on it; the placeholder parent posts an empty string.
                    string keyParent = model.keyparent;
                    oclsSiteMap.InsertOne(oclsSiteMapNode, keyParent);

                    if (oclsSiteMap.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "SiteMap.Insert()", oclsSiteMap.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                    }


                    // The redirect happens even after a failed insert. TempData survives one
                    // redirect, so the message set above is still available to Index.
                    return RedirectToRoute(new { action = "index", controller = "SiteMap", area = "Core" });

                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown during mapping or insertion reach this catch; errors
                // reported through Result were handled above and already redirected.
                Log.WriteLog(EventType.Error, "Region.Create()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }

            // ViewBag does not persist between requests, so the drop-downs must be rebuilt before
            // the form is shown again.
            ViewBag.Roles = LoadPermission().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.WebIcon = LoadWebIcon().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.ParentSiteMaps = LoadSiteMap().Select(d => new SelectListItem { Text = d.description, Value = d.key });

            return View(model);
        }

        [CustomAuthorizeUser(Roles = "core_sitemap_edit")]
        public ActionResult Edit(string ChildNodeId)
        {
            ViewBag.Roles = LoadPermission().Select(d => new SelectListItem { Text = d.Name, Value = d.Name});
            ViewBag.WebIcon = LoadWebIcon().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.ParentSiteMaps = LoadSiteMap().Select(d => new SelectListItem { Text = d.description, Value = d.key });

            SiteMap oclsSiteMap = new SiteMap();
            // Reads the node as a DataTable. When no row matches ChildNodeId, an empty model is
            // rendered.
            System.Data.DataTable tblSiteMap = oclsSiteMap.SelectOne(ChildNodeId);
            SiteMapModel oclsSiteMapModel = new SiteMapModel();

            if (tblSiteMap.Rows.Count > 0)
            {
                oclsSiteMapModel.key = tblSiteMap.Rows[0]["key"].ToString();
                oclsSiteMapModel.title = tblSiteMap.Rows[0]["title"].ToString();
                oclsSiteMapModel.description = tblSiteMap.Rows[0]["description"].ToString();
                oclsSiteMapModel.imageurl = tblSiteMap.Rows[0]["imageurl"].ToString();
                oclsSiteMapModel.roles = tblSiteMap.Rows[0]["roles"].ToString();
                // The stored roles value goes into both roles and Trueroles; the POST action
                // writes Trueroles back to the entity.
                oclsSiteMapModel.Trueroles = tblSiteMap.Rows[0]["roles"].ToString();
                oclsSiteMapModel.area = tblSiteMap.Rows[0]["area"].ToString();
                oclsSiteMapModel.controller = tblSiteMap.Rows[0]["Controller"].ToString();
                oclsSiteMapModel.action = tblSiteMap.Rows[0]["action"].ToString();
                oclsSiteMapModel.keyparent = tblSiteMap.Rows[0]["keyparent"].ToString();
                // An empty or DBNull order column turns into "" through ToString, which makes
                // int.Parse throw; nothing in this action catches it.
                oclsSiteMapModel.order = int.Parse(tblSiteMap.Rows[0]["order"].ToString());
            }


            return View(oclsSiteMapModel);
        }

        /// <summary>
        /// The POST requires a different role name from the GET that shows the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_sitemap_editsitemapnode")]
        public ActionResult Edit(SiteMapModel model)
        {
            CoreSiteMapNode oclsSiteMapNode = new CoreSiteMapNode();

            try
            {
                if (ModelState.IsValid)
                {
                    SiteMap oclsSiteMap = new SiteMap();
                    // Loads the existing entity first, so properties the form does not carry keep
                    // whatever SelectOneEntity returned; only the fields below are overwritten.
                    oclsSiteMapNode = oclsSiteMap.SelectOneEntity(model.key);

                    oclsSiteMapNode.key = model.key;
                    oclsSiteMapNode.title = model.title;
                    oclsSiteMapNode.description = model.description;
                    oclsSiteMapNode.imageurl = model.imageurl;
                    // Trueroles, not roles, is what gets saved.
                    oclsSiteMapNode.roles = model.Trueroles;
                    oclsSiteMapNode.area = model.area;
                    oclsSiteMapNode.controller = model.controller;
                    oclsSiteMapNode.action = model.action;
                    oclsSiteMapNode.order = model.order;

                    string keyParent = model.keyparent;
                    // A separate SiteMap instance performs the update, so the Result checked next
                    // belongs to UpdateOne rather than to the earlier lookup.
                    SiteMap oclsSiteMapUpdate = new SiteMap();
                    oclsSiteMapUpdate.UpdateOne(oclsSiteMapNode, keyParent);

                    if (oclsSiteMapUpdate.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "SiteMap.Insert()", oclsSiteMapUpdate.Result.Exception);
                        TempData["ResultErrorMessage"] = string.Format("Un error se produjo al guardar {0}", textMessage);
                    }


                    return RedirectToRoute(new { action = "index", controller = "SiteMap", area = "Core" });

                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Region.Create()", ex);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo en la carga de {0}", textMessage);
            }


            ViewBag.Roles = LoadPermission().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.WebIcon = LoadWebIcon().Select(d => new SelectListItem { Text = d.Name, Value = d.Name });
            ViewBag.ParentSiteMaps = LoadSiteMap().Select(d => new SelectListItem { Text = d.description, Value = d.key });

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorizeUser(Roles = "core_sitemap_deletesitemapnode")]
        public string Delete_SiteMap_Node(string ChildNodeId)
        {

            SiteMap oclsSiteMap = new SiteMap();
            // Is_Node_Parent yields a row with a ChildNumber column. When no row comes back,
            // deletion goes ahead.
            System.Data.DataTable tblNodeParent = oclsSiteMap.Is_Node_Parent(ChildNodeId);

            if (tblNodeParent.Rows.Count > 0)
            {
                // If ChildNumber is 3, the reply carries "El nodo seleccionado tiene asociado 3
                // registros" and DeleteOne is never called.
                if (int.Parse(tblNodeParent.Rows[0]["ChildNumber"].ToString()) > 0)
                {
                    return SerialiceResult(new Exception("El nodo seleccionado tiene asociado " + tblNodeParent.Rows[0]["ChildNumber"].ToString() + " registros"), "Tiene Registros", ChildNodeId);
                }
            }

            oclsSiteMap.DeleteOne(ChildNodeId);

            // On success the reply pairs the Result's exception with a success text and the node
            // id. On failure the text and id are empty, leaving the exception as the only detail.
            if (!oclsSiteMap.Result.HasError)
                
                return SerialiceResult(oclsSiteMap.Result.Exception, "Registro eliminado con éxito", ChildNodeId);
            else
                return SerialiceResult(oclsSiteMap.Result.Exception, "", "");

        }


        /// <summary>
        /// Builds a class list for drop-downs from the WebClass table, following the same pattern
        /// as the other Load helpers.
        /// </summary>
        public CoreWebClass[] LoadWebClass()
        {
            WebClass webClass = new WebClass();
            var tblWebClass = webClass.SelectAll();

            if (webClass.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "SiteMap.WebClass()", webClass.Result.Exception);
                // Helpers write to TempData too, so a load failure shows up after the calling
                // action's next redirect or in its rendered view.
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " las clases");
            }

            List<CoreWebClass> lstWebClass = new List<CoreWebClass>();
            // The placeholder always sits at index 0, so a table with two rows gives three
            // entries.
            lstWebClass.Add(new CoreWebClass { Id = 0, Name = "- Seleccione -" });
            // A null or empty table still returns an array holding only the placeholder.
            if (tblWebClass != null && tblWebClass.Rows.Count > 0)
            {
                foreach (System.Data.DataRow rowWebClass in tblWebClass.Rows)
                {
                    lstWebClass.Add(new CoreWebClass { Id = int.Parse(rowWebClass["Id"].ToString()), Name = rowWebClass["WebClass"].ToString() });
                }
            }

            return lstWebClass.ToArray();
          
        }

        /// <summary>
        /// The forms use Name as the option value, so a node's imageurl receives the icon name
        /// rather than an Id.
        /// </summary>
        public CoreWebIcon[] LoadWebIcon()
        {
            WebIcon webIcon = new WebIcon();
            var tblWebIcon = webIcon.SelectAll();

            if (webIcon.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "SiteMap.WebIcon()", webIcon.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " los iconos");
            }

            List<CoreWebIcon> lstWebIcon = new List<CoreWebIcon>();
            lstWebIcon.Add(new CoreWebIcon { Id = 0, Name = "- Seleccione -" });
            if (tblWebIcon != null && tblWebIcon.Rows.Count > 0)
            {
                foreach (System.Data.DataRow rowWebIcon in tblWebIcon.Rows)
                {
                    // Ids are parsed with int.Parse, so a non-numeric Id column throws out of the
                    // helper and into the calling action.
                    lstWebIcon.Add(new CoreWebIcon { Id = int.Parse(rowWebIcon["Id"].ToString()), Name = rowWebIcon["webIcon"].ToString() });
                }
            }

            return lstWebIcon.ToArray();

        }

        /// <summary>
        /// Turns the role table into the entity array that feeds the roles drop-down.
        /// </summary>
        public MIROLIX.Core.Entities.AspNetRoles[] LoadPermission()
        {
            MIROLIX.Core.Business.AspNetRoles bssAspNetRoles = new MIROLIX.Core.Business.AspNetRoles();
            var tblAspNetRoles = bssAspNetRoles.SelectAll();

            if (bssAspNetRoles.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "SiteMap.AspNetRoles()", bssAspNetRoles.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " los iconos");
            }

            List<MIROLIX.Core.Entities.AspNetRoles> lstAspNetRoles = new List<MIROLIX.Core.Entities.AspNetRoles>();
            // The views use Name as the option value, so picking this placeholder posts its own
            // text "- Seleccione -" rather than an empty value.
            lstAspNetRoles.Add(new MIROLIX.Core.Entities.AspNetRoles { Id = "", Name = "- Seleccione -" });
            if (tblAspNetRoles != null && tblAspNetRoles.Rows.Count>0)
            {
                foreach (System.Data.DataRow row in tblAspNetRoles.Rows)
                {
                    lstAspNetRoles.Add(new MIROLIX.Core.Entities.AspNetRoles { Id = row["Id"].ToString(), Name = row["Name"].ToString() });
                }
            }

            return lstAspNetRoles.ToArray();

        }

        /// <summary>
        /// Supplies the parent-node drop-down, holding one entry per existing node.
        /// </summary>
        public CoreSiteMapNode[] LoadSiteMap()
        {
            SiteMap siteMap = new SiteMap();
            var tblSiteMap = siteMap.SelectAll();

            if (siteMap.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "SiteMap.StieMap()", siteMap.Result.Exception);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cargar {0}", " los iconos");
            }

            List<CoreSiteMapNode> lstSiteMap = new List<CoreSiteMapNode>();
            // The placeholder's empty key is what a form posts when no parent is chosen.
            lstSiteMap.Add(new CoreSiteMapNode { key = "", description = "- Seleccione -" });
            if (tblSiteMap != null && tblSiteMap.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in tblSiteMap.Rows)
                {
                    // The title is stored in description because the drop-down reads its text from
                    // description.
                    lstSiteMap.Add(new CoreSiteMapNode { key = row["key"].ToString(), description=row["title"].ToString() });
                }
            }

            return lstSiteMap.ToArray();

        }

        [CustomAuthorizeUser(Roles = "core_sitemap_index")]
        public FileContentResult ExportToExcel()
        {
            SiteMap siteMap = new SiteMap();
            System.Data.DataSet dataExcel = new System.Data.DataSet();

            try
            {

                // A null table from the business layer makes Tables.Add throw, which sends control
                // to the catch below.
                dataExcel.Tables.Add(siteMap.SelectAllFormatExcel());

                if (dataExcel != null && dataExcel.Tables.Count > 0)
                {
                    // CreateExcelFromDs turns the DataSet into an in-memory workbook stream.
                    System.IO.MemoryStream resultMemory = CreateExcelFromDs(dataExcel);
                    string resultContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // For example "Mapa Sitio " followed by a new GUID and ".xlsx", so each
                    // download gets a distinct name.
                    string resultFileName = textMessage + " " + Guid.NewGuid().ToString() + ".xlsx";

                    // An inline disposition lets the browser open the file directly rather than
                    // forcing a save dialog. The file name contains a space, so it is quoted.
                    Response.AppendHeader("Content-Disposition", "inline; filename=\"" + resultFileName + "\"");
                    // ToArray copies the whole buffer whatever the stream position, so the stream
                    // does not need rewinding first.
                    return File(resultMemory.ToArray(), resultContentType);
                }
                else
                {
                    // The business object's Result is inspected only on this path; the successful
                    // path never checks it.
                    if (siteMap.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Export Excel SiteMap", siteMap.Result.Exception);
                        ViewBag.ErrorMessage = "Un error se produjo en al rescatar los datos"; 
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Export Excel SiteMap", ex);
                ViewBag.ErrorMessage = "Un error se produjo en la carga de esta página";
            }

            // Returning null from an MVC action produces an empty response. The ViewBag messages
            // set above are never rendered by this action.
            return null;
        }

    }
}
