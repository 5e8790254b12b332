/*
 * Checks sign-in and the role gate in front of protected actions. A wrong password is refused, and
 * an administrator with a company picked can call a protected action. Without a company, with a
 * company lacking the role, or after sign-out, the protected pages answer with a warning and the
 * login form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            var site = new Site();
            // A fresh Site has no cookies; the missing sign-out text in the answer shows that no
            // session began.
            var response = await site.SignIn(Site.AdminUser, "not-the-password");
            string html = await Site.Text(response);
            Assert.Contains("Usuario o contraseña incorrectos", html);
            Assert.DoesNotContain("Cerrar sesión", html);
        }

        [Fact]
        public async Task SignedInWithCompanyReachesRoleProtectedAction()
        {
            var site = await Site.Administrator();
            // Country 1 is set to enabled. The call must succeed and then show up in the access
            // log read for user Id 1.
            string json = await site.PostAjax("/Core/Country/Index", "/Core/Country/ChangeStatus?Id=1&valor=true");
            Assert.Contains("\"HasError\":false", json);
            Assert.Contains("Registro actualizado con éxito", json);
            string log = await site.Get("/Core/Users/GetUserLogAjax?Id=1");
            Assert.Contains("ChangeStatus", log);
        }

        [Fact]
        public async Task RoleProtectedActionWithoutCompanyShowsWarningOnSignIn()
        {
            var site = new Site();
            // Signed in, but ChangeCompany is never called, so no company is current.
            await site.SignIn(Site.AdminUser, Site.AdminPassword);
            string html = await site.Get("/Core/Country/Index");
            Assert.Contains("Usuario no tiene empresa seleccionada", html);
            Assert.Contains("action=\"/Account/Login\"", html);
        }

        [Fact]
        public async Task CompanyWithoutTheRoleShowsWarningOnSignIn()
        {
            var site = await Site.Administrator();
            string id = await CompanyTests.CreateCompany(site, Site.Unique("Empresa Sin Permisos"), CompanyTests.NewRut());
            await CompanyTests.Associate(site, id, "1");
            // The administrator switches to the new company, under which the role behind
            // Country/Index is refused.
            await site.Get("/Core/Users/ChangeCompany?IdCompany=" + id);
            string html = await site.Get("/Core/Country/Index");
            Assert.Contains("Usuario no tiene permisos para la empresa seleccionada", html);
            Assert.Contains("action=\"/Account/Login\"", html);
            // The Excel exports ask for the role of their list as well.
            foreach (string controller in new[] { "Company", "Group", "Permission", "Country", "Region", "Province", "District", "SiteMap", "Users" })
                Assert.Contains("Usuario no tiene permisos para la empresa seleccionada", await site.Get($"/Core/{controller}/ExportToExcel"));
        }

        [Fact]
        public async Task SignOutEndsTheSession()
        {
            var site = await Site.Administrator();
            // Logout is reached by GET, and the same session then gets the login form back.
            await site.Get("/Account/Logout");
            string html = await site.Get("/Core/Country/Index");
            Assert.Contains("action=\"/Account/Login\"", html);
        }
    }
}
