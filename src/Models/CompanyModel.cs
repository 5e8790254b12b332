/*
 * Describes a company record for data-annotation validation. Rut and Name are required and
 * length-bounded. Most other text fields must match a whitelist of ASCII letters, digits, accented
 * vowels, space and a few punctuation marks. The location fields are plain string identifiers with
 * no checks. Optional fields that are left null skip both the pattern and the length checks,
 * because the regular-expression and string-length attributes accept null.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class CompanyModel
    {
        [Display(Name = "Identificador")]
        public string IdCompany { get; set; }
        /// <summary>
        /// Rut must have 5 to 12 characters but has no pattern. Any characters pass, so
        /// "12.345.678-9" (12 characters) is accepted and a 13-character value is rejected.
        /// </summary>
        [Display(Name = "Rut")]
        [Required]
        [StringLength(12, MinimumLength = 5, ErrorMessage = "El campo RUT tiene un tamaño no válido (5 a 12 Caracteres).")]
        public string Rut { get; set; }
        /// <summary>
        /// The whitelist has no ñ, ü or comma. A name containing "Muñoz" or "Uno, Dos" fails the
        /// pattern even when its length is within 3 to 100.
        /// </summary>
        [Display(Name = "Razon Social")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Razon Social con caracteres invalidos")]
        [Required]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "El campo Razon Social tiene un tamaño no válido (3 a 100 Caracteres).")]
        public string Name { get; set; }
        /// <summary>
        /// This pattern is the only one in this class that also allows a comma. Because Sucursal is
        /// not required, it may be omitted entirely.
        /// </summary>
        [Display(Name = "Sucursal")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ ,.&'-]+)$", ErrorMessage = "Sucursal con caracteres invalidos")]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "El campo sucursal tiene un tamaño no válido (3 a 100 Caracteres).")]
        public string Sucursal { get; set; }
        /// <summary>
        /// Address has no comma in its whitelist, so "Av. Uno, 123" fails while "Av. Uno 123"
        /// passes.
        /// </summary>
        [Display(Name = "Dirección")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Dirección con caracteres invalidos ")]
        [StringLength(255, MinimumLength = 3, ErrorMessage = "El campo dirección tiene un tamaño no válido (3 a 255 Caracteres).")]
        public string Address { get; set; }
        /// <summary>
        /// These four location identifiers carry no validation here. Nothing in this class checks
        /// that a district belongs to the given province, region or country.
        /// </summary>
        [Display(Name = "Comuna")]
        public string IdDistrict { get; set; }
        [Display(Name = "Provincia")]
        public string IdProvince { get; set; }
        [Display(Name = "Región")]
        public string IdRegion { get; set; }
        [Display(Name = "País")]
        public string IdCountry { get; set; }
        /// <summary>
        /// The whitelist has no plus sign or parentheses, so "+56 2 1234" fails while "56 2 1234"
        /// passes.
        /// </summary>
        [Display(Name = "Telefono")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Pais con caracteres invalidos")]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El campo telefono tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string Phone { get; set; }
        [Display(Name = "Nombre Contacto")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "nombre contacto con caracteres invalidos")]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "El nombre contacto tiene un tamaño no válido (3 a 100 Caracteres).")]
        public string NameContact { get; set; }
        [Display(Name = "Telefono Contacto")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "telefono contacto con caracteres invalidos")]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El telefono contacto tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string PhoneContact { get; set; }
        [Display(Name = "Celular Contacto")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "celular contacto con caracteres invalidos")]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El celular contacto tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string CelContact { get; set; }
        /// <summary>
        /// Acteco accepts 3 to 5 characters of any kind, for example "4711".
        /// </summary>
        [Display(Name = "Código Actividad Economica")]
        [StringLength(5, MinimumLength = 3, ErrorMessage = "El campo telefono tiene un tamaño no válido (3 a 5 Caracteres).")]
        public string Acteco { get; set; }
    }
}
