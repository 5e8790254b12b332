/*
 * Lists entity types by name; a failed query gives null, with its error in Result.
 */
using System.Data;

namespace MIROLIX.Core.Business
{
    public class EntityType : BusinessBase
    {
        public DataTable SelectAll()
        {
            return Query("SELECT IdEntityType, Name FROM coreentitytype ORDER BY Name");
        }
    }
}
