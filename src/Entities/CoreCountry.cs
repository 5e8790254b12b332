/*
 * Plain data holder for a country; IsEnabled is false until set.
 */
namespace MIROLIX.Core.Entities
{
    public class CoreCountry
    {
        public string IdCountry { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
    }
}
