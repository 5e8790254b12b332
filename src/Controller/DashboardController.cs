/*
 * Serves the core dashboard landing page: the constructor seeds ViewBag with its title, URL and
 * controller name, and Index simply renders the default view. Unlike CountryController, it carries
 * no CustomAuthorizeUser attribute of its own.
 */
using MIROLIX.Flux;
using System;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    public class DashboardController : AreaBaseController
    {
        #region Atributos

        private string processName = "DashboardController";
        private string textMessage = "el dashboard";

        #endregion Atributos

        #region Constructor

        public DashboardController()
        {
            this.ViewBag.Title = "Dashboard";
            this.ViewBag.titleMinuscula = "dashboard";
            this.ViewBag.url = "/Core/Dashboard";
            this.ViewBag.Controller = "Dashboard";
        }

        #endregion Constructor

        #region Operaciones REST

        public ActionResult Index()
        {
            return View();
        }
      
        #endregion Operaciones REST
    }
}
