/*
 * Exercises the user administration pages: the list and its export, account creation and editing
 * with an uploaded profile image, status toggling, per-company permission grants, and the paged
 * access-log grid. Accounts are made through Create, which posts the fields built by Account and
 * reads the new id from the list in the answer. An image goes first to Users/Upload in a cookie
 * session, with the id of the account it is for or none for a new one. The tests then check that
 * only the matching save in that session takes it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Core.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// The avatar path shown when an account has no image.
        /// </summary>
        private const string Blank = "/assets/img/avatars/usuario-vacio.png";

        // An 8x8 PNG: the profile image that the tests upload.
        private static readonly byte[] Image = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4ISeHFTEMLQkAkL9BAbKfPiIAAAAASUVORK5CYII=");

        [Fact]
        public async Task ListShowsUsersAndExportsExcel()
        {
            var site = await Site.Administrator();
            string html = await site.Get("/Core/Users/Index");
            Assert.Contains("<td>" + Site.AdminUser + "</td>", html);
            Assert.Contains("/Core/Users/EditAccount?Id=1", html);
            Assert.Contains("/Core/Users/CreateAccount", html);

            var response = await site.GetResponse("/Core/Users/ExportToExcel");
            byte[] bytes = await response.Content.ReadAsByteArrayAsync();
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
        }

        [Fact]
        public async Task CreateAccountTakesUploadedImageAndSignsIn()
        {
            var site = await Site.Administrator();
            // With no account id, the image is held for the next new account created in this
            // session.
            await Upload(site, Image);
            string mail = Mail();
            string html = await site.PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(mail, "Clave.123", "Clave.123"));
            Assert.Contains("fue creado con exito", html);
            // The id is the first Id= after the new mail in the list that the create answers with.
            string edit = await site.Get("/Core/Users/EditAccount?Id=" + Site.IdAfter(html, mail));
            // The edit page embeds the stored image as a data URI, so matching its base64 proves
            // the bytes came through unchanged.
            Assert.Contains("data:image/png;base64," + Convert.ToBase64String(Image), edit);

            // The next account, with no image chosen, does not take the one already used.
            string other = Mail();
            html = await site.PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(other, "Clave.123", "Clave.123"));
            Assert.Contains(Blank, await site.Get("/Core/Users/EditAccount?Id=" + Site.IdAfter(html, other)));

            // A separate session with no cookies signs in as the new account, and the sign-out
            // text in its answer shows that the password works.
            var user = new Site();
            Assert.Contains("Cerrar sesión", await Site.Text(await user.SignIn(mail, "Clave.123")));
        }

        [Fact]
        public async Task CreateAccountRefusesRegisteredMailMissingCaptchaAndUnlikePasswords()
        {
            var site = await Site.Administrator();
            string html = await site.PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(Site.AdminUser, "Clave.123", "Clave.123"));
            Assert.Contains("Email ya Registrado", html);

            string mail = Mail();
            // An empty captcha response is refused, while the default value that Account sends
            // passes in the other tests.
            html = await site.PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(mail, "Clave.123", "Clave.123", ""));
            Assert.Contains("El captcha es invalido", html);

            html = await site.PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(mail, "Clave.123", "Otra.456"));
            // The mismatch message is in English and quotes the two fields' display names.
            Assert.Contains("'Confirmar Contraseña' and 'Contraseña' do not match.", html);
            // The form comes back with the mail still filled in, and no account was made.
            Assert.Contains("value=\"" + mail + "\"", html);
            Assert.DoesNotContain(mail, await site.Get("/Core/Users/Index"));
        }

        [Fact]
        public async Task EditAccountKeepsOrChangesPasswordAndShowsImage()
        {
            var site = await Site.Administrator();
            string mail = Mail();
            string id = await Create(site, mail, "Clave.123");
            string page = "/Core/Users/EditAccount?Id=" + id;

            // Image chosen then dropped (Users/Delete), password left blank: both kept.
            await Upload(site, Image, id);
            // A GET of Users/Delete drops the image chosen for this account before the save.
            await site.Get("/Core/Users/Delete?IdUser=" + id);
            // Blank passwords on edit leave the stored one in place; only the first name changes.
            var fields = Account(mail, "", "", name: "Renata");
            fields.Add(new("IdUser", id));
            string html = await site.PostFormText(page, "/Core/Users/EditAccount", fields);
            Assert.Contains(Blank, html);
            Assert.Contains("<td>Renata</td>", Row(await site.Get("/Core/Users/Index"), mail));
            // The original password still signs in, so the blank fields did not overwrite it.
            Assert.Contains("Cerrar sesión", await Site.Text(await new Site().SignIn(mail, "Clave.123")));

            // The image is uploaded again and this time saved with a new password: the edit answer
            // shows the image, and the new password signs in.
            await Upload(site, Image, id);
            fields = Account(mail, "Nueva.456", "Nueva.456");
            fields.Add(new("IdUser", id));
            html = await site.PostFormText(page, "/Core/Users/EditAccount", fields);
            Assert.Contains("data:image/png;base64," + Convert.ToBase64String(Image), html);
            Assert.Contains("Cerrar sesión", await Site.Text(await new Site().SignIn(mail, "Nueva.456")));
        }

        [Fact]
        public async Task UploadedImageGoesOnlyToTheAccountOfItsForm()
        {
            var site = await Site.Administrator();
            string first = await Create(site, Mail(), "Clave.123");
            string mail = Mail();
            string second = await Create(site, mail, "Clave.123");

            // Chosen on the first account's form and not saved: the second account saved keeps no image.
            await Upload(site, Image, first);
            var fields = Account(mail, "", "");
            fields.Add(new("IdUser", second));
            Assert.Contains(Blank, await site.PostFormText("/Core/Users/EditAccount?Id=" + second, "/Core/Users/EditAccount", fields));

            // Chosen for a new account in one session: an account created in another session does not take it.
            await Upload(site, Image);
            string other = Mail();
            // A second administrator session, with its own cookies, creates the account, and the
            // image held in the first session must not follow it.
            string html = await (await Site.Administrator()).PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(other, "Clave.123", "Clave.123"));
            Assert.Contains(Blank, await site.Get("/Core/Users/EditAccount?Id=" + Site.IdAfter(html, other)));
        }

        [Fact]
        public async Task DisableAndEnableUser()
        {
            var site = await Site.Administrator();
            string mail = Mail();
            string id = await Create(site, mail, "Clave.123");

            // Disabling succeeds, and the row's link then offers valor=true, the value that
            // re-enables the user.
            string json = await site.PostAjax("/Core/Users/Index", $"/Core/Users/ChangeStatusAjax?Id={id}&valor=false");
            Assert.Contains("\"HasError\":false", json);
            Assert.Contains($"ChangeStatusAjax?Id={id}&valor=true", Row(await site.Get("/Core/Users/Index"), mail));

            await site.PostAjax("/Core/Users/Index", $"/Core/Users/ChangeStatusAjax?Id={id}&valor=true");
            Assert.Contains($"ChangeStatusAjax?Id={id}&valor=false", Row(await site.Get("/Core/Users/Index"), mail));
        }

        [Fact]
        public async Task AddAndDeletePermissions()
        {
            var site = await Site.Administrator();
            string id = await Create(site, Mail(), "Clave.123");
            string group = Site.Unique("Grupo usuarios");
            // A group holding role 12 is needed only as an option on the permission form, so its
            // answer is not checked.
            await site.PostForm("/Core/Group/Create", "/Core/Group/Create", new Dictionary<string, string> { ["titleGroup"] = group, ["rolesGroup"] = "12" });

            string page = "/Core/Users/AddPermission?UserId=" + id;
            string form = await site.Get(page);
            // The group's id is the value of the option labelled with its title; Regex.Escape
            // keeps the title's characters literal.
            string groupId = Regex.Match(form, "value=\"([^\"]+)\">" + Regex.Escape(group) + "<").Groups[1].Value;
            // The role's id is the value of the checkbox labelled core_users_index.
            string roleId = Regex.Match(form, "value=\"([^\"]+)\" /> core_users_index<").Groups[1].Value;
            Assert.Contains("<option value=\"1\">Mirolix SpA</option>", form);

            // An empty company is refused even with a role ticked.
            string html = await site.PostFormText(page, "/Core/Users/AddPermission", new Dictionary<string, string> { ["UserId"] = id, ["IdCompany"] = "", ["rolesGroup"] = roleId });
            Assert.Contains("Debe seleccionar una empresa", html);
            // A company with neither a group nor a role is refused.
            html = await site.PostFormText(page, "/Core/Users/AddPermission", new Dictionary<string, string> { ["UserId"] = id, ["IdCompany"] = "1", ["Group"] = "" });
            Assert.Contains("Debe seleccionar un Permiso, Grupo o Ambos", html);

            html = await site.PostFormText(page, "/Core/Users/AddPermission", new Dictionary<string, string> { ["UserId"] = id, ["IdCompany"] = "1", ["Group"] = groupId, ["rolesGroup"] = roleId });
            Assert.Contains("El Registro fue agregado con éxito", html);
            Assert.Contains("<td>" + group + "</td>", html);
            Assert.Contains("<td>core_users_index</td>", html);

            // Takes the delete link of the role entry (Tipo=Rol) up to its closing quote, so the
            // group entry is left alone.
            string delete = Regex.Match(html, "/Core/Users/DeletePermisionByUserAjax\\?Id=[^']+Tipo=Rol[^']+").Value;
            // The token comes from the user's Permission page, which shows these links.
            Assert.Contains("\"HasError\":false", await site.PostAjax("/Core/Users/Permission?Id=" + id, delete));
            html = await site.Get("/Core/Users/Permission?Id=" + id);
            Assert.DoesNotContain("<td>core_users_index</td>", html);
            Assert.Contains("<td>" + group + "</td>", html);
        }

        [Fact]
        public async Task AccessLogListsActionsAndGridPagesOrdersAndSearches()
        {
            var site = await Site.Administrator();
            string mail = Mail();
            string id = await Create(site, mail, "Clave.123");
            // The new user signs in in its own session and visits a page, which the log must
            // record.
            var user = new Site();
            await user.SignIn(mail, "Clave.123");
            await user.Get("/Core/Module/Index");

            Assert.Contains(mail, await site.Get("/Core/Users/UserLog?Id=" + id));
            // The log comes as JSON held inside a JSON string, so its quotes arrive escaped.
            Assert.Contains("\"controllername\\\":\\\"Module\\\"", await site.Get("/Core/Users/GetUserLogAjax?Id=" + id));

            // Asks for a page of two rows, with no search, sorted by column 0 ascending.
            JsonElement page = await Grid(site, 7, 2, "", 0, "asc");
            Assert.Equal(7, page.GetProperty("draw").GetInt32());
            Assert.Equal(2, page.GetProperty("data").GetArrayLength());
            // Column 0 holds numbers, and the first row's must be smaller than the second's.
            Assert.True(long.Parse(page.GetProperty("data")[0][0].GetString()) < long.Parse(page.GetProperty("data")[1][0].GetString()));
            long all = page.GetProperty("recordsFiltered").GetInt64();

            JsonElement found = await Grid(site, 8, 10, mail, 6, "desc");
            long filtered = found.GetProperty("recordsFiltered").GetInt64();
            // The search finds the user's visit and leaves out at least one other entry, so 1 ≤
            // filtered ≤ all − 1.
            Assert.InRange(filtered, 1, all - 1);
            foreach (JsonElement row in found.GetProperty("data").EnumerateArray())
                Assert.Equal(mail, row[5].GetString());
            // In this order, the first match's column 4 reads Index, the action the user visited.
            Assert.Equal("Index", found.GetProperty("data")[0][4].GetString());
        }

        /// <summary>
        /// Requests one page in the DataTables server-side form: draw counter, start 0, length
        /// rows, one sort column and direction, and a global search escaped for the query string.
        /// Get fails the test on a non-success status.
        /// </summary>
        private static async Task<JsonElement> Grid(Site site, int draw, int length, string search, int column, string dir)
        {
            string json = await site.Get($"/Core/Users/GetJson_UserLog_Ajax?draw={draw}&start=0&length={length}" +
                $"&order[0][column]={column}&order[0][dir]={dir}&search[value]={Uri.EscapeDataString(search)}");
            return JsonDocument.Parse(json).RootElement;
        }

        private static string Mail()
        {
            return "usuario." + Guid.NewGuid().ToString("N").Substring(0, 10) + "@prueba.cl";
        }

        /// <summary>
        /// Every field the account form posts, with fixed personal and location values. A List is
        /// returned so that edits can append IdUser.
        /// </summary>
        private static List<KeyValuePair<string, string>> Account(string mail, string password, string repeat, string captcha = "token", string name = "Ana")
        {
            return new List<KeyValuePair<string, string>>
            {
                new("IdPrefix", "2"), new("Name", name), new("MidleName", "Prueba"), new("LastName", "Soto"), new("Rut", "12.345.678-5"),
                new("MailAddress", mail), new("IdCountry", "1"), new("IdRegion", "1"), new("IdProvince", "1"), new("IdDistrict", "1"),
                new("Password", password), new("RepeatPassword", repeat), new("g-recaptcha-response", captcha)
            };
        }

        /// <summary>
        /// Creates the account through the form; its id as the list links it.
        /// </summary>
        private static async Task<string> Create(Site site, string mail, string password)
        {
            string html = await site.PostFormText("/Core/Users/CreateAccount", "/Core/Users/CreateAccount", Account(mail, password, password));
            Assert.Contains("fue creado con exito", html);
            // Fails the test unless the create reported success, then reads the id from the list
            // in the answer.
            return Site.IdAfter(html, mail);
        }

        /// <summary>
        /// Posts the image to Users/Upload as the page's script does (multipart, in the session of site,
        /// with the id of the account edited; none for a new one).
        /// </summary>
        private static async Task Upload(Site site, byte[] image, string account = "")
        {
            var file = new ByteArrayContent(image);
            file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            // IdUser is an empty string for a new account; the file part carries image/png and a
            // file name, as a browser upload would.
            var form = new MultipartFormDataContent { { new StringContent(account), "IdUser" }, { file, "file", "perfil.png" } };
            Assert.True((await site.Post("/Core/Users/Upload", form)).IsSuccessStatusCode);
        }

        private static string Row(string html, string text)
        {
            // Unlike the Row in the security tests, text is matched anywhere rather than as a
            // whole cell, so the first occurrence of the mail decides the row.
            int at = html.IndexOf(text, StringComparison.Ordinal);
            Assert.True(at >= 0, $"'{text}' not in the list");
            return html.Substring(at, html.IndexOf("</tr>", at, StringComparison.Ordinal) - at);
        }
    }
}
