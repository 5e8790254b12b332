/*
 * Ties a user name and a company (identifier and name) to a list of CheckBoxesUser entries, each
 * holding a user's id, name and checked flag.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class CompanyUserModels
    {
        [Display(Name = "Nombre de Usuario")]
        [DataType(DataType.Text)]
        public string UserName { get; set; }
        [Display(Name = "Identificador de la empresa")]
        public string IdCompany { get; set; }
        [Display(Name = "Nombre de la Empresa")]
        public string Name { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null until it is assigned.
        /// </summary>
        public virtual List<CheckBoxesUser> ListaDeCheck { get; set; }
    } 

    public class CheckBoxesUser
    {
        public string Name { get; set; }
        public string IdUser { get; set; }
        /// <summary>
        /// Checked is a non-nullable Boolean, so it defaults to false when not set.
        /// </summary>
        public Boolean Checked { get; set; }
    }
}
