/*
 * Plain data holder for a company: its identity, its address with country, region, province and
 * district ids, and its contacts, with no behaviour of its own.
 */
using System;

namespace MIROLIX.Core.Entities
{
    public class CoreCompany
    {
        public string IdCompany { get; set; }
        public string Rut { get; set; }
        public string Name { get; set; }
        public string Sucursal { get; set; }
        public string Address { get; set; }
        public string IdCountry { get; set; }
        public string IdRegion { get; set; }
        public string IdProvince { get; set; }
        public string IdDistrict { get; set; }
        public string Phone { get; set; }
        public string NameContact { get; set; }
        public string PhoneContact { get; set; }
        public string CelContact { get; set; }
        public string Acteco { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime CreatedAtUtc { get; set; }
    }
}
