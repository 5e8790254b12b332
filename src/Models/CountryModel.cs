/*
 * Describes a country with a required code (1 to 5 characters, any kind) and a required
 * description restricted to the shared character whitelist and 3 to 50 characters.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class CountryModel
    {
        [Display(Name = "Identificador")]
        public string IdCountry { get; set; }

        [Display(Name = "Código País")]
        [Required]
        [StringLength(5, MinimumLength = 1, ErrorMessage = "El campo Código País tiene un tamaño no válido (1 a 5 Caracteres).")]
        public string Code { get; set; }

        [Display(Name = "País")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Pais Invalido")]
        [Required]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "El campo País tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string Description { get; set; }

        /// <summary>
        /// The display name is a single space, which gives a blank label. Being a non-nullable
        /// Boolean, IsEnabled is false unless set.
        /// </summary>
        [Display(Name = " ")]
        public Boolean IsEnabled { get; set; }
    }
}
