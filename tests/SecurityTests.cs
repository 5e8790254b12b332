/*
 * Drives the permission, group, user type and site map screens over HTTP as a signed-in
 * administrator. Each record test makes a uniquely named record, then edits and deletes it,
 * reading ids out of the decoded list HTML with Site.IdAfter and the local Row helper.
 * Data-changing calls go through Site.PostAjax, which first loads the named list page to take its
 * anti-forgery token. The last test checks that every list offers a working Excel download.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Builds one form field. The tests pass arrays of these rather than a dictionary, so a
        /// name such as rolesGroup or IsEnabled can be sent more than once.
        /// </summary>
        private static KeyValuePair<string, string> F(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// The list row that shows text, up to its end.
        /// </summary>
        private static string Row(string html, string text)
        {
            // Looks for text followed by a closing cell tag, so a title that is only the prefix of
            // a longer one does not match: Row(html, "A") skips a cell reading "A bis".
            int at = html.IndexOf(text + "</td>", StringComparison.Ordinal);
            Assert.True(at >= 0, $"'{text}' not in the list");
            // Returns the text from the matched cell to just before the next </tr>, so only that
            // row's later cells are checked. If no </tr> follows, the negative length makes
            // Substring throw.
            return html.Substring(at, html.IndexOf("</tr>", at, StringComparison.Ordinal) - at);
        }

        [Fact]
        public async Task PermissionIsAddedRenamedAndDeletedFromTheList()
        {
            var site = await Site.Administrator();
            // Unique appends six random hex digits, so reruns are unlikely to meet an earlier
            // record of the same name.
            string name = Site.Unique("zz_permiso");
            // The new value travels in the query string of an empty-bodied POST whose token comes
            // from the Index page.
            string json = await site.PostAjax("/Core/Permission/Index", "/Core/Permission/InsertAjax?Permission=" + Uri.EscapeDataString(name));
            Assert.Contains("\"HasError\":false", json);
            // The list shows each permission as an input holding its value, and the id is the
            // first PermissionId= that follows that input.
            string id = Site.IdAfter(await site.Get("/Core/Permission/Index"), "value=\"" + name + "\"", "PermissionId");

            json = await site.PostAjax("/Core/Permission/Index", $"/Core/Permission/UpdateAjax?PermissionId={id}&PermissionValue=" + Uri.EscapeDataString(name + " bis"));
            Assert.Contains("Registro guardado con éxito", json);
            Assert.Contains("value=\"" + name + " bis\"", await site.Get("/Core/Permission/Index"));

            // The delete action takes the id under the parameter name Permission.
            json = await site.PostAjax("/Core/Permission/Index", "/Core/Permission/DeleteAjax?Permission=" + id);
            Assert.Contains("Registro eliminado con éxito", json);
            // Since name is a prefix of the renamed value, its absence also proves the renamed row
            // is gone.
            Assert.DoesNotContain(name, await site.Get("/Core/Permission/Index"));
        }

        [Fact]
        public async Task GroupIsCreatedWithItsRolesEditedAndDeleted()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Grupo prueba");
            // Two rolesGroup fields are sent, as two ticked boxes would post them. The answer,
            // after redirects, carries both the message and the list.
            string html = await site.PostFormText("/Core/Group/Create", "/Core/Group/Create",
                new[] { F("titleGroup", name), F("rolesGroup", "21"), F("rolesGroup", "18") });
            Assert.Contains("El Registro fue agregado con éxito", html);
            // The row names both ticked roles in a single comma-separated cell.
            Assert.Contains("<td>core_group_create, core_group_index</td>", Row(html, name));
            string id = Site.IdAfter(html, "<td>" + name + "</td>");

            html = await site.Get("/Core/Group/Edit?Id=" + id);
            Assert.Contains("value=\"" + name + "\"", html);
            // The edit form re-ticks the saved roles, and 19, which was not chosen, must stay
            // unticked.
            Assert.Contains("value=\"21\" checked", html);
            Assert.DoesNotContain("value=\"19\" checked", html);

            // Posting only role 19 must replace the saved set, so afterwards the row's roles cell
            // names that one role alone.
            html = await site.PostFormText("/Core/Group/Edit?Id=" + id, "/Core/Group/Edit",
                new[] { F("Id", id), F("titleGroup", name + " bis"), F("rolesGroup", "19") });
            Assert.Contains("El Registro fue actualizado con éxito", html);
            Assert.Contains("<td>core_group_deleteajax</td>", Row(html, name + " bis"));

            Assert.Contains("Registro eliminado con éxito", await site.PostAjax("/Core/Group/Index", "/Core/Group/DeleteAjax?Id=" + id));
            Assert.DoesNotContain(name, await site.Get("/Core/Group/Index"));
        }

        [Fact]
        public async Task GroupWithNoRoleTickedIsRefused()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Grupo vacio");
            // With no rolesGroup field at all, the create is refused with a message and the title
            // appears nowhere in the answer.
            string html = await site.PostFormText("/Core/Group/Create", "/Core/Group/Create", new[] { F("titleGroup", name) });
            Assert.Contains("No se puede crear un grupo vacio", html);
            Assert.DoesNotContain(name, html);
        }

        [Fact]
        public async Task UserTypeIsCreatedShownEditedDisabledAndDeleted()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Tipo prueba");
            // IsEnabled is sent as true then false, the pair that a ticked checkbox and its hidden
            // companion post. The first value is the one bound, so the type starts enabled.
            string html = await site.PostFormText("/Core/UserType/Create", "/Core/UserType/Create",
                new[] { F("Name", name), F("IsEnabled", "true"), F("IsEnabled", "false") });
            Assert.Contains("el tipo de usuario " + name + " se agregó con éxito", html);
            string id = Site.IdAfter(html, "<td>" + name + "</td>");
            Assert.Contains("Habilitado</th><td>Sí", await site.Get("/Core/UserType/Details?Id=" + id));

            html = await site.PostFormText("/Core/UserType/Edit?Id=" + id, "/Core/UserType/Edit",
                new[] { F("IdUserType", id), F("Name", name + " bis"), F("IsEnabled", "true"), F("IsEnabled", "false") });
            // An enabled type's row links to ChangeStatus with valor=false, the value that would
            // disable it.
            Assert.Contains($"ChangeStatus?Id={id}&valor=false", Row(html, name + " bis"));

            // A GET of the links changes nothing: they post with the page's token.
            await site.GetResponse($"/Core/UserType/ChangeStatus?Id={id}&valor=false");
            await site.GetResponse("/Core/UserType/DeleteAjax?Id=" + id);
            Assert.Contains("Habilitado</th><td>Sí", await site.Get("/Core/UserType/Details?Id=" + id));

            // The same URL, posted with the Index page's token, does disable it.
            await site.PostAjax("/Core/UserType/Index", $"/Core/UserType/ChangeStatus?Id={id}&valor=false");
            Assert.Contains("Habilitado</th><td>No", await site.Get("/Core/UserType/Details?Id=" + id));

            await site.PostAjax("/Core/UserType/Index", "/Core/UserType/DeleteAjax?Id=" + id);
            Assert.DoesNotContain(name + " bis", await site.Get("/Core/UserType/Index"));
        }

        [Fact]
        public async Task InvalidUserTypeNameIsRedisplayedWithItsMessage()
        {
            var site = await Site.Administrator();
            // A '#' in the name fails validation; the random suffix only keeps the value distinct
            // between runs.
            string html = await site.PostFormText("/Core/UserType/Create", "/Core/UserType/Create",
                new[] { F("Name", "Tipo#" + Guid.NewGuid().ToString("N").Substring(0, 6)), F("IsEnabled", "false") });
            Assert.Contains("<span class=\"field-validation-error\" data-valmsg-for=\"Name\" data-valmsg-replace=\"true\">Nombre Invalido</span>", html);
            // The form is shown again, still posting to Create, rather than a list page.
            Assert.Contains("action=\"/Core/UserType/Create\"", html);
        }

        [Fact]
        public async Task SiteMapNodeIsCreatedUnderAParentEditedAndNotDeletedWhileItHasChildren()
        {
            var site = await Site.Administrator();
            string parent = Site.Unique("Nodo padre");
            // One dictionary serves every post below. Later steps overwrite or add keys, so fields
            // from earlier posts are sent again unchanged.
            var node = new Dictionary<string, string>
            {
                ["title"] = parent, ["description"] = "Prueba", ["keyparent"] = "1", ["imageurl"] = "fa-cog",
                ["roles"] = "core_sitemap_index", ["area"] = "Core", ["controller"] = "SiteMap", ["action"] = "Index", ["order"] = "5"
            };
            string html = await site.PostFormText("/Core/SiteMap/Create", "/Core/SiteMap/Create", node);
            // Node keys appear in list links as ChildNodeId, not Id.
            string parentKey = Site.IdAfter(html, "<td>" + parent + "</td>", "ChildNodeId");
            node["title"] = parent + " hijo";
            node["keyparent"] = parentKey;
            html = await site.PostFormText("/Core/SiteMap/Create", "/Core/SiteMap/Create", node);
            // In the child's row, a later cell shows the parent's title.
            Assert.Contains("<td>" + parent + "</td>", Row(html, parent + " hijo"));
            string childKey = Site.IdAfter(html, "<td>" + parent + " hijo</td>", "ChildNodeId");

            html = await site.Get("/Core/SiteMap/Edit?ChildNodeId=" + childKey);
            Assert.Contains("<option selected=\"selected\" value=\"core_sitemap_index\">", html);
            node["key"] = childKey;
            node["title"] = parent + " editado";
            // key tells the edit which node to change, and Trueroles carries the new role. The
            // roles cell then reads core_sitemap_edit alone.
            node["Trueroles"] = "core_sitemap_edit";
            html = await site.PostFormText("/Core/SiteMap/Edit?ChildNodeId=" + childKey, "/Core/SiteMap/Edit", node);
            Assert.Contains("<td>core_sitemap_edit</td>", Row(html, parent + " editado"));

            // Deleting the parent is refused while one child points at it: HasError is true and
            // the parent stays listed.
            string json = await site.PostAjax("/Core/SiteMap/Index", "/Core/SiteMap/Delete_SiteMap_Node?ChildNodeId=" + parentKey);
            Assert.Contains("\"HasError\":true,\"Message\":\"El nodo seleccionado tiene asociado 1 registros\"", json);
            Assert.Contains(parent + "</td>", await site.Get("/Core/SiteMap/Index"));

            // A plain GET of the delete URL removes nothing, so the edited child is still listed.
            await site.GetResponse("/Core/SiteMap/Delete_SiteMap_Node?ChildNodeId=" + childKey);
            Assert.Contains(parent + " editado</td>", await site.Get("/Core/SiteMap/Index"));
            // Delete the child first, then the parent: with its child gone, the parent's delete
            // succeeds.
            Assert.Contains("Registro eliminado con éxito", await site.PostAjax("/Core/SiteMap/Index", "/Core/SiteMap/Delete_SiteMap_Node?ChildNodeId=" + childKey));
            Assert.Contains("Registro eliminado con éxito", await site.PostAjax("/Core/SiteMap/Index", "/Core/SiteMap/Delete_SiteMap_Node?ChildNodeId=" + parentKey));
            Assert.DoesNotContain(parent, await site.Get("/Core/SiteMap/Index"));
        }

        [Theory]
        [InlineData("Permission")]
        [InlineData("Group")]
        [InlineData("UserType")]
        [InlineData("SiteMap")]
        public async Task ListPageExportsToExcel(string controller)
        {
            var site = await Site.Administrator();
            Assert.Contains($"href=\"/Core/{controller}/ExportToExcel\"", await site.Get($"/Core/{controller}/Index"));
            var response = await site.GetResponse($"/Core/{controller}/ExportToExcel");
            byte[] bytes = await response.Content.ReadAsByteArrayAsync();
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType.MediaType);
            // An .xlsx file is a ZIP archive, whose bytes begin with PK. The 100-byte floor rules
            // out a near-empty body.
            Assert.True(bytes.Length > 100 && bytes[0] == 'P' && bytes[1] == 'K', "not an .xlsx");
        }
    }
}
