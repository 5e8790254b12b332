/*
 * Describes an entity record with branch-office identity, business naming, contact and location
 * fields, plus creator, editor and timestamp audit data. Validation is mostly length limits. Only
 * BranchOfficeName and the two user identifier fields are pattern-checked, and no field is marked
 * required. Unset optional strings therefore pass every check.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class EntityModel 
    {
        [Display(Name = "Identificador")]
        public string IdEntity { get; set; }

        [Display(Name = "Identificador Sucursal")]
        public string IdBranchOffice { get; set; }

        /// <summary>
        /// BranchOfficeName allows 3 to 250 whitelisted characters. A name with a comma or ñ is
        /// rejected.
        /// </summary>
        [Display(Name = "Sucursal")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Sucursal Invalida")]       
        [StringLength(250, MinimumLength = 3, ErrorMessage = "El campo Sucursal tiene un tamaño no válido (3 a 250 Caracteres).")]
        public string BranchOfficeName { get; set; }

        [Display(Name = "RUT")]
        [StringLength(12, MinimumLength = 5, ErrorMessage = "El campo RUT Sucursal tiene un tamaño no válido (5 a 12 Caracteres).")]
        public string RutBranchOffice { get; set; }

        /// <summary>
        /// FictionalRut has three states: null, true or false. It carries no label or validation.
        /// </summary>
        public bool? FictionalRut { get; set; }

        /// <summary>
        /// The effective dates are strings. They hold whatever text was bound, and no date parsing
        /// or range check happens here.
        /// </summary>
        [Display(Name = "Inicio")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public string EffectiveDateStart { get; set; }

        [Display(Name = "Término")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public string EffectiveDateEnd { get; set; }

        [Display(Name = "Tipo de entidad")]
        public string IdEntityType { get; set; }

        [Display(Name = "Razón social")]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "El campo Razón social tiene un tamaño no válido (3 a 100 Caracteres).")]
        public string BusinessName { get; set; }

        /// <summary>
        /// The minimum length is 1, so a single-character alias such as "A" passes.
        /// </summary>
        [Display(Name = "Alias")]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "El campo Alias tiene un tamaño no válido (3 a 50 Caracteres).")]
        public string Alias { get; set; }

        /// <summary>
        /// PhoneNumber has no length or character check, unlike Phone in CompanyModel.
        /// </summary>
        [Display(Name = "Teléfono(s)")]
        public string PhoneNumber { get; set; }

        [Display(Name = "Giro comercial")]
        [StringLength(150, MinimumLength = 1, ErrorMessage = "El campo Giro comercial tiene un tamaño no válido (1 a 150 Caracteres).")]
        public string CommercialBusiness { get; set; }

        [Display(Name = "Dirección")]
        [StringLength(255, MinimumLength = 3, ErrorMessage = "El campo Dirección tiene un tamaño no válido (3 a 255 Caracteres).")]
        public string Address { get; set; }

        [Display(Name = "2° Dirección")]
        public string SecondAddress { get; set; }

        /// <summary>
        /// PostalCode is an int?, so leading zeros are not kept (for example, "0123" becomes 123),
        /// and non-numeric input cannot bind to it.
        /// </summary>
        [Display(Name = "Código postal")]
        public int? PostalCode { get; set; }

        [Display(Name = "País")]
        public string IdCountry { get; set; }

        [Display(Name = "Región")]
        public string IdRegion { get; set; }

        [Display(Name = "Provincia")]
        public string IdProvince { get; set; }

        [Display(Name = "Comuna")]
        public string IdDistrict { get; set; }

        [Display(Name = "N° Fax")]
        public string FaxNumber { get; set; }

        /// <summary>
        /// Personality and Nacionality are nullable, so null stays distinct from false.
        /// </summary>
        [Display(Name = "Personalidad")]
        public bool? Personality { get; set; }

        [Display(Name = "Nacionalidad")]
        public bool? Nacionality { get; set; }

        [Display(Name = "Usuario Creador")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [StringLength(128, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 128 Caracteres).")]
        public string IdUserCreator { get; set; }

        [Display(Name = "Usuario Editor")]
        [RegularExpression(@"^([a-zA-Z0-9áéíóúÁÉÍÓÚ .&'-]+)$", ErrorMessage = "Nombre Invalido")]
        [StringLength(128, MinimumLength = 3, ErrorMessage = "El campo tiene un tamaño no válido (3 a 128 Caracteres).")]
        public string IdUserEditor { get; set; }

        /// <summary>
        /// CreatedAt is a non-nullable DateTime. Left unset, it holds DateTime.MinValue, which this
        /// format shows as "01-01-0001 00:00:00".
        /// </summary>
        [Display(Name = "Registro")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Nothing in this class keeps the local and UTC timestamps consistent with each other.
        /// </summary>
        [Display(Name = "Registro UTC")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime CreatedAtUtc { get; set; }

        /// <summary>
        /// UpdatedAt is nullable, unlike CreatedAt, so it stays null until it is set.
        /// </summary>
        [Display(Name = "Última actualización")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime? UpdatedAt { get; set; }

        [Display(Name = "Última actualización UTC")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy HH:mm:ss}")]
        public DateTime? UpdatedAtUtc { get; set; }
    }
}
