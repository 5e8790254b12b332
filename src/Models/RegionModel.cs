/*
 * Describes a region owned by a country through IdCountry. The region has a required code (1 to 5
 * whitelisted characters) and a required description (3 to 50 whitelisted characters). The
 * country's name rides along unvalidated.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class RegionModel
    {
        [Display(Name = "Identificador")]
        public string IdRegion { get; set; }

        [Display(Name = "Id País")]
        public string IdCountry { get; set; }

        /// <summary>
        /// Because the pattern excludes commas, "RM" passes and "R,M" fails.
        /// </summary>
        [Display(Name = "Código Región")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Código Región Invalido")]
        [Required]
        [StringLength(5, MinimumLength = 1, ErrorMessage = "El campo Código Región tiene un tamaño no válido (1 a 5 Caracteres).")]
        public string Code { get; set; }

        [Display(Name = "Región")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Región Invalida")]
        [Required]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El campo Región tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string Description { get; set; }

        /// <summary>
        /// NombrePais is the only Spanish-named property here. It is not tied to IdCountry by any
        /// check in this class.
        /// </summary>
        [Display(Name = "Nombre País")]
        public virtual string NombrePais { get; set; }
    }
}
