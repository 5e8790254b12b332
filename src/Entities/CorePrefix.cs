namespace MIROLIX.Core.Entities
{
    /// <summary>
    /// Lookup keyed by a string id, as CoreUsersData.IdPrefix is.
    /// </summary>
    public class CorePrefix
    {
        public string IdPrefix { get; set; }
        public string Name { get; set; }
    }
}
