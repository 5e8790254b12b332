using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace MIROLIX.Core.Web.WebSite.Controllers
{
    /// <summary>
    /// Sign-in and sign-out with Forms authentication; the password is checked through the
    /// Identity user manager and the ticket keeps the user's id.
    /// </summary>
    public class AccountController : System.Web.Mvc.Controller
    {
        public ActionResult Login(string ReturnUrl)
        {
            ViewBag.ReturnUrl = ReturnUrl;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Login(string UserName, string Password, string ReturnUrl)
        {
            // A new manager and store for each sign-in attempt; neither is kept between requests.
            UserManager<IdentityUser> userManager = new UserManager<IdentityUser>(new UserStore<IdentityUser>());
            IdentityUser user = userManager.Find(UserName, Password);
            // An unknown user and a wrong password get the same message.
            if (user == null)
            {
                ViewBag.ReturnUrl = ReturnUrl;
                ViewBag.ErrorMessage = "Usuario o contraseña incorrectos";
                return View();
            }

            // Version 1, valid for 120 minutes from now, not persistent; the user data holds
            // user.Id, which GetUserId reads back.
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, user.UserName, DateTime.Now,
                DateTime.Now.AddMinutes(120), false, user.Id);
            // No Expires is set, so the cookie lasts for the browser session; HttpOnly keeps it
            // from page scripts.
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true });
            Session["ResultWarningMessage"] = null;
            // Only local paths are followed; an empty or outside ReturnUrl lands on the dashboard.
            if (Url.IsLocalUrl(ReturnUrl))
                return Redirect(ReturnUrl);
            return Redirect("~/Core/Dashboard/Index");
        }

        public ActionResult Logout()
        {
            FormsAuthentication.SignOut();
            // Drops the session values too, which SignOut alone leaves in place.
            Session.Abandon();
            return RedirectToAction("Login");
        }
    }
}
