/*
 * Holds a user's personal data for MVC forms, with data annotations doing all validation when the
 * model is bound: required fields, per-field character classes and lengths, and a password
 * confirmation that must match. Location is kept as three required ids, region, province and
 * district, and audit fields record creation and update times and the creating and editing user
 * ids.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class UsersDataModel
    {
        [Display(Name = "Identificador")]
        public string IdUsersData { get; set; }

        [Display(Name = "Id Usuario")]
        public string IdUser { get; set; }

        /// <summary>
        /// Required but with no format or length check, so any non-empty value passes.
        /// </summary>
        [Display(Name = "Prefijo")]
        [Required]
        public string IdPrefix { get; set; }

        [Display(Name = "Pais")]
        public string IdCountry { get; set; }

        /// <summary>
        /// Optional; the pattern is checked only when a value is given, since RegularExpression
        /// passes null and empty strings.
        /// </summary>
        [Display(Name = "Nombres Otro Sistemas")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Inválido")]
        public string UserNameOtherSystem { get; set; }


        /// <summary>
        /// Letters, whitespace, dot, ampersand, apostrophe and hyphen (last in the class, so no range).
        /// </summary>
        [Display(Name = "Nombres")]
        [RegularExpression(@"^([ña-zÑA-ZáéíóúÁÉÍÓÚ .&'\s-]+)$", ErrorMessage = "Nombre Inválido")]
        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "El campo Nombre tiene un tamaño no válido (1 a 50 Caracteres).")]
        public string Name { get; set; }


        /// <summary>
        /// Same character rule and 1 to 50 length as Name, and also required.
        /// </summary>
        [Display(Name = "Primer Apellido")]
        [RegularExpression(@"^([ña-zÑA-ZáéíóúÁÉÍÓÚ .&'\s-]+)$", ErrorMessage = "Primer Apellido Inválido")]
        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "El campo Primer Apellido tiene un tamaño no válido (1 a 50 Caracteres).")]
        public string MidleName { get; set; }


        /// <summary>
        /// Not required: null passes both attributes, so the 1 to 50 limit only applies to a value
        /// actually supplied.
        /// </summary>
        [Display(Name = "Segundo Apellido")]
        [RegularExpression(@"^([ña-zÑA-ZáéíóúÁÉÍÓÚ .&'\s-]+)$", ErrorMessage = "Segundo Apellido Inválido")]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "El campo Segundo Apellido tiene un tamaño no válido (1 a 50 Caracteres).")]
        public string LastName { get; set; }

        [Display(Name = "Nacionalidad")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nacionalidad Inválida")]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "El campo Nacionalidad tiene un tamaño no válido (1 a 50 Caracteres).")]
        public string Nationality { get; set; }

        /// <summary>
        /// Adds digits and ñ/Ñ but no comma or \s, so "Calle 5 Depto 2" passes while "Calle 5,
        /// Depto 2" fails.
        /// </summary>
        [Display(Name = "Dirección")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚñÑ .&'-]+)$", ErrorMessage = "Dirección Inválida")]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "El campo Dirección tiene un tamaño no válido (1 a 100 Caracteres).")]
        public string Address { get; set; }

        [Display(Name = "Comuna")]
        [Required]
        public string IdDistrict { get; set; }

        /// <summary>
        /// Length alone is checked, no pattern: "+12345678901" is 12 characters and passes, one
        /// more digit fails.
        /// </summary>
        [Display(Name = "Celular")]
        [StringLength(12, MinimumLength = 1, ErrorMessage = "El Celular tiene un tamaño no válido (1 a 12 Caracteres).")]
        public string MobileNumber { get; set; }

        /// <summary>
        /// DataType only hints the editor and display; format is not validated here, only presence
        /// and 1 to 100 length.
        /// </summary>
        [Display(Name = "Correo Personal")]
        [Required]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "El Correo Personal tiene un tamaño no válido (1 a 100 Caracteres).")]
        [DataType(DataType.EmailAddress)]
        public string MailAddress { get; set; }

        [Display(Name = "Correo Obmetra")]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "El Correo Obmetra tiene un tamaño no válido (1 a 100 Caracteres).")]
        [DataType(DataType.EmailAddress)]
        public string ObmetraMailAddress { get; set; }

        [Display(Name = "Teléfono")]
        [StringLength(12, MinimumLength = 1, ErrorMessage = "El Teléfono tiene un tamaño no válido (1 a 12 Caracteres).")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Dots and hyphen are in the class, so "12.345.678-9", exactly 12 characters, passes; any
        /// 13-character value fails.
        /// </summary>
        [Display(Name = "Rut")]
        [Required]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Rut Inválido")]
        [StringLength(12, MinimumLength = 1, ErrorMessage = "El campo Rut tiene un tamaño no válido (1 a 12 Caracteres).")]
        public string Rut { get; set; }

        /// <summary>
        /// Only presence is checked; no length or character rule applies.
        /// </summary>
        [Display(Name = "Contraseña")]
        [DataType(DataType.Password)]
        [Required]
        public string Password { get; set; }

        /// <summary>
        /// Compare fails unless this equals Password exactly, and the error is reported on this
        /// field.
        /// </summary>
        [Display(Name = "Confirmar Contraseña")]
        [DataType(DataType.Password)]
        [Compare("Password")]
        [Required]
        public string RepeatPassword { get; set; }

      

        /// <summary>
        /// Region, province and district ids are each required, but nothing in this model checks
        /// that they belong together.
        /// </summary>
        [Display(Name = "Región")]
        [Required]
        public string IdRegion { get; set; }

        [Display(Name = "Provincia")]
        [Required]
        public string IdProvince { get; set; }

        [Display(Name = "Registro en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime CreatedAt { get; set; }

        [Display(Name = "Registro UTC en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime CreatedAtUtc { get; set; }

        [Display(Name = "Última actualización en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime? UpdatedAt { get; set; }

        [Display(Name = "Última actualización UTC en DTX")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime? UpdatedAtUtc { get; set; }

        /// <summary>
        /// Though named as an id, it uses the name pattern with 3 to 128 characters; not required,
        /// so null passes.
        /// </summary>
        [Display(Name = "Usuario Creador")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [StringLength(128, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 128 Caracteres).")]
        public string IdUserCreator { get; set; }

        [Display(Name = "Usuario Editor")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [StringLength(128, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 128 Caracteres).")]
        public string IdUserEditor { get; set; }


        /// <summary>
        /// Nullable, so an unset state stays null, distinct from false.
        /// </summary>
        [Display(Name = "Estado")]
        public bool? IsEnabled { get; set; }
    }
}
