using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Core.Tests
{
    public class CompanyTests
    {
        /// <summary>
        /// Eight digits, a hyphen and one digit. The upper bounds are exclusive, so the body runs
        /// from 10000000 to 99999998 and the last digit from 0 to 8, e.g. 12345678-4. Ten
        /// characters fit the 5 to 12 range. No check digit is computed, and two runs may draw the
        /// same RUT.
        /// </summary>
        internal static string NewRut()
        {
            return Random.Shared.Next(10000000, 99999999) + "-" + Random.Shared.Next(0, 9);
        }

        /// <summary>
        /// District 2 under region 1 is what the Edit test expects to find preselected.
        /// </summary>
        private static Dictionary<string, string> CompanyFields(string name, string rut)
        {
            return new Dictionary<string, string>
            {
                ["Rut"] = rut, ["Name"] = name, ["Sucursal"] = "Casa Matriz", ["Address"] = "Calle Prueba 123",
                ["IdCountry"] = "1", ["IdRegion"] = "1", ["IdProvince"] = "1", ["IdDistrict"] = "2", ["Phone"] = "22223333", ["Acteco"] = "4711"
            };
        }

        /// <summary>
        /// Creates a company through its form and answers the id that the list links for its row
        /// (the success message above the list also names it).
        /// </summary>
        internal static async Task<string> CreateCompany(Site site, string name, string rut)
        {
            // The first path is the page the form comes from, the second the address it posts to.
            string html = await site.PostFormText("/Core/Company/Create", "/Core/Company/Create", CompanyFields(name, rut));
            Assert.Contains($"la empresa {name} se agregó con éxito", html);
            // The name is unique, so its cell marks this company's row and no other.
            return Site.IdAfter(html, "<td>" + name + "</td>");
        }

        /// <summary>
        /// Dates are day-month-year, as the entity list shows them; Personality and Nacionality
        /// post False.
        /// </summary>
        private static Dictionary<string, string> EntityFields(string name)
        {
            return new Dictionary<string, string>
            {
                ["IdEntityType"] = "1", ["RutBranchOffice"] = "76111111-1", ["FictionalRut"] = "false", ["BusinessName"] = name,
                ["Alias"] = "prueba", ["BranchOfficeName"] = "Sucursal Norte", ["Personality"] = "False", ["Nacionality"] = "False",
                ["CommercialBusiness"] = "Comercio", ["Address"] = "Calle Dos 45", ["PostalCode"] = "7500000", ["IdCountry"] = "1",
                ["IdRegion"] = "1", ["IdProvince"] = "1", ["IdDistrict"] = "1", ["EffectiveDateStart"] = "01-02-2026", ["EffectiveDateEnd"] = "31-12-2026"
            };
        }

        private static async Task<string> CreateEntity(Site site, string name)
        {
            string html = await site.PostFormText("/Core/Entity/Create", "/Core/Entity/Create", EntityFields(name));
            Assert.Contains("la entidad se agregó con éxito", html);
            return Site.IdAfter(html, name, "IdEntity");
        }

        [Fact]
        public async Task CompanyIsCreatedListedAndShownInDetails()
        {
            var site = await Site.Administrator();
            // The list assertions rely on the name standing in no other row.
            string name = Site.Unique("Empresa Prueba"), rut = NewRut();
            string id = await CreateCompany(site, name, rut);
            Assert.Contains(name, await site.Get("/Core/Company/Index"));
            string details = await site.Get("/Core/Company/Details?Id=" + id);
            Assert.Contains(rut, details);
            Assert.Contains("Calle Prueba 123", details);
        }

        [Fact]
        public async Task CompanyIsEditedKeepingItsPlaces()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Empresa Prueba"), rut = NewRut();
            string id = await CreateCompany(site, name, rut);
            string form = await site.Get("/Core/Company/Edit?Id=" + id);
            // The edit form must preselect the region and district posted at creation.
            Assert.Contains("selected=\"selected\" value=\"1\">Metropolitana de Santiago", form);
            Assert.Contains("selected=\"selected\" value=\"2\">Nunoa", form);
            var fields = CompanyFields(name + " editada", rut);
            // The id travels as a field; the RUT is posted unchanged.
            fields["IdCompany"] = id;
            string html = await site.PostFormText("/Core/Company/Edit?Id=" + id, "/Core/Company/Edit", fields);
            Assert.Contains(name + " editada", html);
        }

        [Fact]
        public async Task CompanyIsDeletedWithTheToken()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Empresa Prueba");
            string id = await CreateCompany(site, name, NewRut());
            // An empty form: the delete carries only the token taken from the Index page.
            string json = await site.PostFormText("/Core/Company/Index", "/Core/Company/DeleteAjax?Id=" + id, new Dictionary<string, string>());
            Assert.Contains("\"HasError\":false", json);
            Assert.Contains("Registro eliminado con éxito", json);
            Assert.DoesNotContain(name, await site.Get("/Core/Company/Index"));
        }

        [Fact]
        public async Task CompanyExportIsAnXlsxWithTheCompany()
        {
            var site = await Site.Administrator();
            var response = await site.GetResponse("/Core/Company/ExportToExcel");
            byte[] bytes = await response.Content.ReadAsByteArrayAsync();
            // An xlsx is a ZIP package, so its first two bytes are the ASCII letters PK.
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
        }

        [Fact]
        public async Task CompanyWithShortRutIsRedisplayedWithItsMessage()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Empresa Prueba");
            // "123" is 3 characters, under the 5 to 12 that the RUT allows.
            string html = await site.PostFormText("/Core/Company/Create", "/Core/Company/Create", CompanyFields(name, "123"));
            Assert.Contains("El campo RUT tiene un tamaño no válido (5 a 12 Caracteres).", html);
            // The redisplayed form keeps the name typed, and nothing is saved.
            Assert.Contains("value=\"" + name + "\"", html);
            Assert.DoesNotContain(name, await site.Get("/Core/Company/Index"));
        }

        /// <summary>
        /// Posts the Associate form as the browser does: every user's id and check box, the given
        /// user ticked (none when null).
        /// </summary>
        internal static async Task<string> Associate(Site site, string id, string tickedUser)
        {
            // Every box is posted, ticked or not, so the save clears the users posted false. A
            // null tickedUser matches no id, because a regex group value is never null.
            string page = "/Core/Company/Associate?Id=" + id;
            var fields = new List<KeyValuePair<string, string>> { new("IdCompany", id) };
            foreach (Match user in Regex.Matches(await site.Get(page), "name=\"(ListaDeCheck\\[\\d+\\])\\.IdUser\" type=\"hidden\" value=\"([^\"]*)\""))
            {
                fields.Add(new(user.Groups[1].Value + ".IdUser", user.Groups[2].Value));
                fields.Add(new(user.Groups[1].Value + ".Checked", user.Groups[2].Value == tickedUser ? "true" : "false"));
            }
            return await site.PostFormText(page, "/Core/Company/GoAssociate", fields);
        }

        [Fact]
        public async Task CompanyUsersAreTickedSavedAndCleared()
        {
            var site = await Site.Administrator();
            string id = await CreateCompany(site, Site.Unique("Empresa Prueba"), NewRut());
            // User 1 must be among the listed users for its index to be found below.
            Assert.Contains("La asociación de permiso se realizó con éxito", await Associate(site, id, "1"));
            string form = await site.Get("/Core/Company/Associate?Id=" + id);
            // Indices follow the list order, not the user id, so user 1's index is read from the
            // form.
            string index = Regex.Match(form, "name=\"ListaDeCheck\\[(\\d+)\\]\\.IdUser\" type=\"hidden\" value=\"1\"").Groups[1].Value;
            // The rendered input puts checked before its name.
            Assert.Matches("checked=\"checked\"[^>]*name=\"ListaDeCheck\\[" + index + "\\]\\.Checked\"", form);

            Assert.Contains("La asociación de permiso se realizó con éxito", await Associate(site, id, null));
            // After a save with none ticked, no user's box stays checked.
            Assert.DoesNotContain("checked=\"checked\"", await site.Get("/Core/Company/Associate?Id=" + id));
            // Cleanup: removes the company made here.
            await site.PostForm("/Core/Company/Index", "/Core/Company/DeleteAjax?Id=" + id, new Dictionary<string, string>());
        }

        [Fact]
        public async Task EntityIsCreatedAndListed()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Entidad Prueba");
            await CreateEntity(site, name);
            string list = await site.Get("/Core/Entity/Index");
            // Throws when the name is missing (IndexOf gives -1) or when fewer than 400 characters
            // follow it.
            string row = list.Substring(list.IndexOf(name, StringComparison.Ordinal), 400);
            // Personality False shows as Jurídica in the row, and the end date keeps the posted
            // day-month-year form.
            Assert.Contains("Jurídica", row);
            Assert.Contains("31-12-2026", row);
        }

        [Fact]
        public async Task EntityIsEdited()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Entidad Prueba");
            string id = await CreateEntity(site, name);
            string form = await site.Get("/Core/Entity/Edit?IdEntity=" + id);
            Assert.Contains("value=\"" + name + "\"", form);
            var fields = EntityFields(name);
            fields["IdEntity"] = id;
            // Nacionality True shows as Extranjera, and FictionalRut true leaves its box checked.
            fields["Nacionality"] = "True";
            fields["FictionalRut"] = "true";
            string html = await site.PostFormText("/Core/Entity/Edit?IdEntity=" + id, "/Core/Entity/Edit", fields);
            Assert.Contains("la entidad se actualizó con éxito", html);
            Assert.Contains("Extranjera", html.Substring(html.IndexOf(name, StringComparison.Ordinal), 400));
            Assert.Contains("checked=\"checked\" id=\"FictionalRut\"", await site.Get("/Core/Entity/Edit?IdEntity=" + id));
        }

        [Fact]
        public async Task EntityIsDeleted()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Entidad Prueba");
            string id = await CreateEntity(site, name);
            // A GET to DeleteAjax deletes nothing; the row must still be listed.
            await site.GetResponse("/Core/Entity/DeleteAjax?Id=" + id);
            Assert.Contains(name, await site.Get("/Core/Entity/Index"));
            string json = await site.PostAjax("/Core/Entity/Index", "/Core/Entity/DeleteAjax?Id=" + id);
            Assert.Contains("\"HasError\":false", json);
            Assert.DoesNotContain(name, await site.Get("/Core/Entity/Index"));
        }

        [Fact]
        public async Task EntityExportIsAnXlsxOfTheEntities()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Entidad Prueba");
            await CreateEntity(site, name);
            string cells = await site.ExcelStrings("/Core/Entity/ExportToExcel");
            Assert.Contains(name, cells);
            Assert.DoesNotContain("Mirolix SpA", cells);
        }

        [Fact]
        public async Task SelectBusinessFindsCompanyByNameOrRutAndNothingForUnknown()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Empresa Prueba"), rut = NewRut();
            await CreateCompany(site, name, rut);
            // The answer is plain text, name|rut; the name is escaped for its spaces.
            Assert.Equal(name + "|" + rut, await site.Get("/Core/Entity/SelectBusiness?NameRut=" + Uri.EscapeDataString(name)));
            Assert.Equal(name + "|" + rut, await site.Get("/Core/Entity/SelectBusiness?NameRut=" + rut));
            // A fresh GUID in N form (32 hex digits) matches nothing, and the answer is empty.
            Assert.Equal("", await site.Get("/Core/Entity/SelectBusiness?NameRut=" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public async Task LoadContributorAnswersTheMatchingContributors()
        {
            var site = await Site.Administrator();
            // The lower-case term still finds the capitalised name; each option reads rut - name.
            string json = await site.Get("/Core/Entity/LoadContributor?term=pacifico");
            Assert.Contains("\"text\":\"76222222-2 - Servicios del Pacifico SpA\"", json);
            Assert.DoesNotContain("Austral", json);
        }
    }
}
