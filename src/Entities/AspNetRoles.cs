/*
 * Plain data holder pairing a role's Id with its Name.
 */
namespace MIROLIX.Core.Entities
{
    public class AspNetRoles
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
