namespace MIROLIX.Core.Entities
{
    public class CoreUsersData
    {
        public string IdUser { get; set; }
        public string IdPrefix { get; set; }
        public string Name { get; set; }
        public string MidleName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string IdCountry { get; set; }
        public string IdRegion { get; set; }
        public string IdProvince { get; set; }
        public string IdDistrict { get; set; }
        public string MobileNumber { get; set; }
        public string MailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Rut { get; set; }
        /// <summary>
        /// Raw image bytes; may be null.
        /// </summary>
        public byte[] ImageProfile { get; set; }
        /// <summary>
        /// Three states: true, false, or null when not given.
        /// </summary>
        public bool? IsEnabled { get; set; }
        public string IdUserCreator { get; set; }
    }
}
