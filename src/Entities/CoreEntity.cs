using System;

namespace MIROLIX.Core.Entities
{
    public class CoreEntity
    {
        public string IdEntity { get; set; }
        public string IdBranchOffice { get; set; }
        public string BranchOfficeName { get; set; }
        public string RutBranchOffice { get; set; }
        public bool FictionalRut { get; set; }
        /// <summary>
        /// Not nullable: a date that was never set reads as DateTime.MinValue.
        /// </summary>
        public DateTime EffectiveDateStart { get; set; }
        public DateTime EffectiveDateEnd { get; set; }
        public string IdEntityType { get; set; }
        public string BusinessName { get; set; }
        public string Alias { get; set; }
        public string PhoneNumber { get; set; }
        public string CommercialBusiness { get; set; }
        public string Address { get; set; }
        public string SecondAddress { get; set; }
        /// <summary>
        /// Null means no postal code; zero would be a value.
        /// </summary>
        public int? PostalCode { get; set; }
        /// <summary>
        /// Place ids here carry a Core prefix, unlike IdCountry and the rest on CoreUsersData.
        /// </summary>
        public string IdCoreCountry { get; set; }
        public string IdCoreRegion { get; set; }
        public string IdCoreProvince { get; set; }
        public string IdCoreDistrict { get; set; }
        public string FaxNumber { get; set; }
        public string Personality { get; set; }
        public string Nacionality { get; set; }
        public string IdUserCreator { get; set; }
        public string IdUserEditor { get; set; }
    }
}
