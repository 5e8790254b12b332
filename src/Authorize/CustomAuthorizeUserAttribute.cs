/*
 * Decides whether a signed-in user may run an MVC action. It loads the user's role-per-company
 * rows from the Users business layer and, after the base attribute's own checks pass, requires a
 * row whose role name equals the Roles string and whose company id equals the one stored in
 * session under "empresa_seleccionada". On refusal it leaves a Spanish warning in session saying
 * either that no company is selected or that the selected company lacks the permission.
 */
using MIROLIX.Core.Business;
using MIROLIX.Flux;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Authorize
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public  class CustomAuthorizeUserAttribute : AuthorizeAttribute
    {
        public static List<RolesPT> listPermission = new List<RolesPT>();
        private Users bssUsers;

        public CustomAuthorizeUserAttribute()
        { 
        }


       protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            List<RolesPT> userPermissions = new List<RolesPT>();
            // Rows are loaded only for an authenticated identity with a non-empty name; otherwise
            // userPermissions stays empty and the company loop below cannot grant access.
            if (httpContext.User != null && httpContext.User.Identity != null && httpContext.User.Identity.IsAuthenticated)
            {
                if (httpContext.User.Identity.Name != String.Empty)
                {
                    bssUsers = new Users();
                    DataTable dataTable = bssUsers.SelectUserPermissionByUserName(httpContext.User.Identity.Name);

                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Each row becomes one RolesPT with every column turned to text by
                        // ToString, so a DBNull column becomes an empty string.
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            RolesPT rolespt = new RolesPT();
                            rolespt.IdCompany = dr["IdCompany"].ToString();
                            rolespt.IdGroup = dr["GroupId"].ToString();
                            rolespt.IdRole = dr["RoleId"].ToString();
                            rolespt.IdUser = dr["UserId"].ToString();
                            rolespt.CompanyName = dr["Company"].ToString();
                            rolespt.GroupName = dr["Grupo"].ToString();
                            rolespt.RolName = dr["Rol"].ToString();
                            rolespt.UserName = dr["UserName"].ToString();
                            userPermissions.Add(rolespt);
                        }
                    }
                }
            }

            // Cleared before any decision so a warning left by an earlier refused request does not
            // linger.
            httpContext.Session["ResultWarningMessage"] = null;

            // The base check rejects unauthenticated users and, when Roles is set, users in none
            // of the listed roles, so the company check only runs after it passes.
            bool isAuthorizeUser = base.AuthorizeCore(httpContext);
            if (!isAuthorizeUser)
                return false;
            if (base.Roles == String.Empty)
                return true;

            // Matching is exact equality on the whole Roles value: with Roles
            // "core_usertype_index", a session company of "5" and a row with that RolName and
            // IdCompany "5", access is granted.
            foreach (RolesPT va in userPermissions)
            {
                if(base.Roles == va.RolName && httpContext.Session["empresa_seleccionada"] != null && va.IdCompany == httpContext.Session["empresa_seleccionada"].ToString())
                {
                    return true;
                }
            }

            // Mensaje de error en el login
            if(httpContext.Session["empresa_seleccionada"] == null)
            {
                httpContext.Session["ResultWarningMessage"] = "Usuario no tiene empresa seleccionada";
            }
            else
            {
                httpContext.Session["ResultWarningMessage"] = "Usuario no tiene permisos para la empresa seleccionada";
            }
            
            return false;
        }
    }

    /// <summary>
    /// One permission row: a user's role within a group and a company, with ids and display names
    /// all held as strings.
    /// </summary>
    public class RolesPT
    {
        public string IdUser { get; set; }
        public string IdGroup { get; set; }
        public string IdRole { get; set; }
        public string IdCompany { get; set; }
        public string RolName { get; set; }
        public string UserName { get; set; }
        public string GroupName { get; set; }
        public string CompanyName { get; set; }
    }




}
