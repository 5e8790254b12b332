/*
 * Holds a user type for MVC views; only Name is validated, while the identifier, timestamps and
 * enabled flag carry display labels and formats alone.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class UserTypeModel
    {
        [Display(Name = "Identificador")]
        public string IdUserType { get; set; }
                /// <summary>
                /// Accepts ASCII letters, digits, accented vowels, space, dot, ampersand,
                /// apostrophe and hyphen, 3 to 100 characters: "R&amp;D Team" passes, "Ab" fails on
                /// length.
                /// </summary>
                [Display(Name = "Nombre")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [Required]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 100 Caracteres).")]
        public string Name { get; set; }

        /// <summary>
        /// Shown as day-month-year with 24-hour time; the format governs display, not parsing of
        /// input.
        /// </summary>
        [Display(Name = "Registro en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime CreatedAt { get; set; }

        [Display(Name = "Registro UTC en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime CreatedAtUtc { get; set; }

        /// <summary>
        /// Nullable, unlike CreatedAt, so a missing update time stays null rather than
        /// DateTime.MinValue.
        /// </summary>
        [Display(Name = "Última actualización en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime? UpdatedAt { get; set; }

        [Display(Name = "Última actualización UTC en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime? UpdatedAtUtc { get; set; }

        [Display(Name = " ")]
        public bool IsEnabled { get; set; }
    }
}
