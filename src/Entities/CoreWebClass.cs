namespace MIROLIX.Core.Entities
{
    /// <summary>
    /// Keyed by an int Id, unlike the string ids of the place rows.
    /// </summary>
    public class CoreWebClass
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
