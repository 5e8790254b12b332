/*
 * Describes a province that points to its country and region by string identifiers. The province
 * has a required code of 1 to 5 whitelisted characters and a required name of 3 to 50 whitelisted
 * characters, and it carries the region's name as unvalidated text.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class ProvinceModel
    {
        [Display(Name = "Identificador")]
        public string IdProvince { get; set; }

        [Display(Name = "País")]
        public string IdCountry { get; set; }

        [Display(Name = "Región")]
        public string IdRegion { get; set; }

        /// <summary>
        /// The code must match the shared whitelist and have 1 to 5 characters. "131" passes, and
        /// "13.1-A" fails on length because it has six characters.
        /// </summary>
        [Display(Name = "Código Provincia")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [Required]
        [StringLength(5, MinimumLength = 1, ErrorMessage = "El campo tiene un tamaño no válido (1 a 5 Caracteres).")]
        public string Code { get; set; }

        [Display(Name = "Provincia")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [Required]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string Description { get; set; }

        /// <summary>
        /// RegionDescription is text only. Nothing here checks it against IdRegion.
        /// </summary>
        [Display(Name = "Región")]
        public virtual string RegionDescription { get; set; }
    }
}
