/*
 * Describes a district (comuna) that refers to its province, region and country by string
 * identifiers. Its own code and description are required and whitelisted. The province and region
 * names travel alongside as unvalidated text.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class DistrictModel
    {
        [Display(Name = "Identificador")]
        public string IdDistrict { get; set; }

        [Display(Name = "Provincia")]
        public string IdProvince { get; set; }

        [Display(Name = "Región")]
        public string IdRegion { get; set; }

        [Display(Name = "País")]
        public string IdCountry { get; set; }

        /// <summary>
        /// The + in the pattern demands at least one character, and the length rule caps the code
        /// at 5. So "13101" passes and "131010" fails.
        /// </summary>
        [Display(Name = "Código Comuna")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [Required]
        [StringLength(5, MinimumLength = 1, ErrorMessage = "El campo tiene un tamaño no válido (1 a 5 Caracteres).")]
        public string Code { get; set; }

        [Display(Name = "Comuna")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [Required]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string Description { get; set; }

        /// <summary>
        /// The two description properties carry names alongside IdProvince and IdRegion. Nothing
        /// here keeps each name consistent with its identifier.
        /// </summary>
        [Display(Name = "Provincia")]
        public virtual string ProvinceDescription { get; set; }

        [Display(Name = "Región")]
        public virtual string RegionDescription { get; set; }
    }
}
