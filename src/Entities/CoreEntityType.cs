namespace MIROLIX.Core.Entities
{
    /// <summary>
    /// Lookup row whose id CoreEntity.IdEntityType holds.
    /// </summary>
    public class CoreEntityType
    {
        public string IdEntityType { get; set; }
        public string Description { get; set; }
    }
}
