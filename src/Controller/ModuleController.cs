/*
 * Serves the Core area's Module page. Its Index action only renders the default view and passes it
 * no data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using MIROLIX.Core.Business;
using MIROLIX.Core.Web.WebSite.Areas.Core.Authorize;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    public class ModuleController : AreaBaseController
    {
        // GET: Core/Module
        public ActionResult Index()
        {
            return View();
        }
    }
}
