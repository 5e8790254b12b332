using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Tests
{
    /// <summary>
    /// Countries, regions, provinces and districts: rows of their own, with the seeded places as parents
    /// (country 1 Chile, region 1 Metropolitana de Santiago, province 1 Santiago).
    /// </summary>
    public class PlacesTests
    {
        // The fields of a form, written as a query string.
        private static Dictionary<string, string> Fields(string query)
        {
            // No URL decoding is done. A value holding '=' keeps only its first part, a pair
            // without '=' throws, and a repeated key throws. "Code=" gives an empty value.
            return query.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
        }

        // The fields of a Create form: the parents, code T1 and the name.
        private static Dictionary<string, string> PlaceFields(string name, string parents)
        {
            // Code and Description are set afterwards, so the parents cannot set them.
            var fields = Fields(parents);
            fields["Code"] = "T1";
            fields["Description"] = name;
            return fields;
        }

        // Creates a row through the controller's Create form and answers the id that the list links for it.
        private static async Task<string> Create(Site site, string controller, string name, string parents)
        {
            string list = await site.PostFormText($"/Core/{controller}/Create", $"/Core/{controller}/Create", PlaceFields(name, parents));
            Assert.Contains(name + " se agregó con éxito", list);
            return Site.IdAfter(list, $"<td>{name}</td>");
        }

        private static async Task Delete(Site site, string controller, string id)
        {
            // Asserts success, so a cleanup that fails also fails the test.
            string json = await site.PostAjax($"/Core/{controller}/Index", $"/Core/{controller}/DeleteAjax?Id={id}");
            Assert.Contains("\"HasError\":false", json);
            Assert.Contains("Registro eliminado con éxito", json);
        }

        /// <summary>
        /// Each row gives the controller, its parent fields and what its Details must show;
        /// District shows both its region and its province.
        /// </summary>
        [Theory]
        [InlineData("Country", "IsEnabled=true", "<td>T1</td>")]
        [InlineData("Region", "IdCountry=1", "<td>Chile</td>")]
        [InlineData("Province", "IdCountry=1&IdRegion=1", "<td>Metropolitana de Santiago</td>")]
        [InlineData("District", "IdCountry=1&IdRegion=1&IdProvince=1", "<td>Metropolitana de Santiago</td>", "<td>Santiago</td>")]
        public async Task CreatedPlaceIsListedAndShownInDetails(string controller, string parents, params string[] details)
        {
            var site = await Site.Administrator();
            Assert.Contains($"href=\"/Core/{controller}/Create\"", await site.Get($"/Core/{controller}/Index"));
            string name = Site.Unique("Lugar Prueba");
            // A post without the form's anti-forgery token adds nothing.
            await site.Post($"/Core/{controller}/Create", new System.Net.Http.FormUrlEncodedContent(PlaceFields(name, parents)));
            Assert.DoesNotContain(name, await site.Get($"/Core/{controller}/Index"));
            // Only now, through the form with its token, is the row added.
            string id = await Create(site, controller, name, parents);

            string html = await site.Get($"/Core/{controller}/Details?Id={id}");
            Assert.DoesNotContain("<nav>", html);
            Assert.Contains($"<td>{name}</td>", html);
            foreach (string detail in details)
                Assert.Contains(detail, html);
            await Delete(site, controller, id);
        }

        /// <summary>
        /// The changes move each row: country 2 is Argentina, region 2 is Valparaiso, and province
        /// 3 lies in region 2. Country changes only its code.
        /// </summary>
        [Theory]
        [InlineData("Country", "IsEnabled=true", "Code=T2&IsEnabled=true", "<td>T2</td>")]
        [InlineData("Region", "IdCountry=1", "IdCountry=2", "<td>Argentina</td>")]
        [InlineData("Province", "IdCountry=1&IdRegion=1", "IdCountry=1&IdRegion=2", "<td>Valparaiso</td>")]
        [InlineData("District", "IdCountry=1&IdRegion=1&IdProvince=1", "IdCountry=1&IdRegion=2&IdProvince=3", "<td>Valparaiso</td>")]
        public async Task EditedPlaceIsSaved(string controller, string parents, string changes, string detail)
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Lugar Prueba");
            string id = await Create(site, controller, name, parents);
            string page = $"/Core/{controller}/Edit?Id={id}";
            string form = await site.Get(page);
            // The hidden id field is named after the controller, e.g. IdRegion for Region.
            Assert.Contains($"name=\"Id{controller}\" type=\"hidden\" value=\"{id}\"", form);
            Assert.Contains($"value=\"{name}\"", form);

            var fields = Fields(changes);
            fields["Id" + controller] = id;
            // TryAdd keeps the T2 from the Country changes; the other controllers get T1.
            fields.TryAdd("Code", "T1");
            fields["Description"] = name + " ed";
            string list = await site.PostFormText(page, $"/Core/{controller}/Edit", fields);
            Assert.Contains($"<td>{name} ed</td>", list);
            Assert.Contains(detail, await site.Get($"/Core/{controller}/Details?Id={id}"));
            await Delete(site, controller, id);
        }

        [Theory]
        [InlineData("Country", "IsEnabled=true")]
        [InlineData("Region", "IdCountry=1")]
        [InlineData("Province", "IdCountry=1&IdRegion=1")]
        [InlineData("District", "IdCountry=1&IdRegion=1&IdProvince=1")]
        public async Task DeletedPlaceLeavesTheList(string controller, string parents)
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Lugar Prueba");
            string id = await Create(site, controller, name, parents);
            // The list's delete link runs coreAction with a confirm prompt.
            Assert.Contains($"coreAction('/Core/{controller}/DeleteAjax?Id={id}', '¿Eliminar el registro?', true)", await site.Get($"/Core/{controller}/Index"));
            // Following the link itself (a GET) deletes nothing: the delete is a POST with the page's token.
            await site.GetResponse($"/Core/{controller}/DeleteAjax?Id={id}");
            Assert.Contains(name, await site.Get($"/Core/{controller}/Index"));
            // Only the POST with the token removes the row.
            await Delete(site, controller, id);
            Assert.DoesNotContain(name, await site.Get($"/Core/{controller}/Index"));
        }

        [Fact]
        public async Task DisabledCountryIsNoLongerOfferedAndCanBeEnabledAgain()
        {
            var site = await Site.Administrator();
            string name = Site.Unique("Pais Prueba");
            string id = await Create(site, "Country", name, "IsEnabled=true");

            // A GET changes nothing: the country is still offered by Region/Create.
            await site.GetResponse($"/Core/Country/ChangeStatus?Id={id}&valor=false");
            Assert.Contains(name, await site.Get("/Core/Region/Create"));
            string json = await site.PostAjax("/Core/Country/Index", $"/Core/Country/ChangeStatus?Id={id}&valor=false");
            Assert.Contains("\"HasError\":false", json);
            Assert.Contains("Registro actualizado con éxito", json);
            // A disabled country's link offers valor=true, and the country is no longer offered to
            // new regions.
            Assert.Contains($"ChangeStatus?Id={id}&valor=true", await site.Get("/Core/Country/Index"));
            Assert.DoesNotContain(name, await site.Get("/Core/Region/Create"));

            // Re-enabling brings back the valor=false link and the offer in Region/Create.
            await site.PostAjax("/Core/Country/Index", $"/Core/Country/ChangeStatus?Id={id}&valor=true");
            Assert.Contains($"ChangeStatus?Id={id}&valor=false", await site.Get("/Core/Country/Index"));
            Assert.Contains(name, await site.Get("/Core/Region/Create"));
            await Delete(site, "Country", id);
        }

        [Fact]
        public async Task CountryUsedByARegionIsNotDeleted()
        {
            var site = await Site.Administrator();
            string country = await Create(site, "Country", Site.Unique("Pais Prueba"), "IsEnabled=true");
            string region = await Create(site, "Region", Site.Unique("Region Prueba"), "IdCountry=" + country);

            // The region refers to the country, so the delete fails and the message names
            // coreregion.
            string json = await site.PostAjax("/Core/Country/Index", $"/Core/Country/DeleteAjax?Id={country}");
            Assert.Contains("\"HasError\":true", json);
            Assert.Contains("coreregion", json);

            // The region goes first: the country can be deleted only once nothing refers to it.
            await Delete(site, "Region", region);
            await Delete(site, "Country", country);
        }

        [Fact]
        public async Task DependentSelectsFollowTheChosenParent()
        {
            var site = await Site.Administrator();
            string form = await site.Get("/Core/District/Create");
            Assert.Contains("onchange=\"LoadRegion(this.value)\"", form);
            Assert.Contains("onchange=\"LoadProvince(this.value)\"", form);
            Assert.Contains("onchange=\"LoadRegion(this.value)\"", await site.Get("/Core/Province/Create"));

            // Regions of country 1: the answer is a select wired to LoadProvince, holding
            // Valparaiso and not Buenos Aires.
            string regions = await site.Get("/Core/Region/LoadRegion?id=1&recarga=1");
            Assert.Contains("id=\"IdRegion\"", regions);
            Assert.Contains("LoadProvince(this.value)", regions);
            Assert.Contains("Valparaiso", regions);
            Assert.DoesNotContain("Buenos Aires", regions);

            // Provinces of region 1: Cordillera, not Valparaiso.
            string provinces = await site.Get("/Core/Province/LoadProvince?id=1&recarga=");
            Assert.Contains("id=\"IdProvince\"", provinces);
            Assert.Contains("Cordillera", provinces);
            Assert.DoesNotContain("Valparaiso", provinces);

            // Districts of province 1: Providencia, not Puente Alto.
            string districts = await site.Get("/Core/District/LoadDistrict?id=1&recarga=");
            Assert.Contains("id=\"IdDistrict\"", districts);
            Assert.Contains("Providencia", districts);
            Assert.DoesNotContain("Puente Alto", districts);
        }

        [Theory]
        [InlineData("Country", "Chile")]
        [InlineData("Region", "Metropolitana de Santiago")]
        [InlineData("Province", "Cordillera")]
        [InlineData("District", "Providencia")]
        public async Task ExcelExportHoldsTheRows(string controller, string row)
        {
            var site = await Site.Administrator();
            Assert.Contains($"href=\"/Core/{controller}/ExportToExcel\"", await site.Get($"/Core/{controller}/Index"));
            Assert.Contains(row, await site.ExcelStrings($"/Core/{controller}/ExportToExcel"));
        }

        /// <summary>
        /// The rows give a description under 3 characters, an empty code, an empty region, and a
        /// name holding '$'.
        /// </summary>
        [Theory]
        [InlineData("Country", "Code=T1&Description=X&IsEnabled=false", "El campo País tiene un tamaño no válido (3 a 50 Caracteres).")]
        [InlineData("Region", "IdCountry=1&Code=&Description=Region Invalida", "The Código Región field is required.")]
        [InlineData("Province", "IdCountry=1&IdRegion=&Code=T1&Description=Provincia sin region", "Un error se produjo al guardar la provincia")]
        [InlineData("District", "IdCountry=1&IdRegion=1&IdProvince=1&Code=T1&Description=Comuna $", "Nombre Invalido")]
        public async Task InvalidFormIsRedisplayedWithItsMessage(string controller, string fields, string message)
        {
            var site = await Site.Administrator();
            string page = $"/Core/{controller}/Create";
            string html = await site.PostFormText(page, page, Fields(fields));
            Assert.Contains(message, html);
            // The form is redisplayed and still posts back to Create.
            Assert.Contains($"action=\"{page}\"", html);
            // The posted country stays selected; the Country form has no country select.
            if (controller != "Country")
                Assert.Contains("<option selected=\"selected\" value=\"1\">Chile</option>", html);
        }

        [Fact]
        public async Task DetailsOfAnUnknownIdSayTheyCouldNotBeLoaded()
        {
            var site = await Site.Administrator();
            // No row has this non-numeric id; each controller must answer with its load error.
            foreach (string controller in new[] { "Country", "Region", "Province", "District" })
                Assert.Contains("Un error se produjo al cargar", await site.Get($"/Core/{controller}/Details?Id=no-existe"));
        }
    }
}
