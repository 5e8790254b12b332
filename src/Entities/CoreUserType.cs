using System;

namespace MIROLIX.Core.Entities
{
    public class CoreUserType
    {
        public string IdUserType { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Null when the row was never updated; CreatedAt cannot be null.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
