/*
 * Returns each coreprefix row's IdPrefix and Name as a table sorted by Name.
 */
using System.Data;

namespace MIROLIX.Core.Business
{
    public class Prefix : BusinessBase
    {
        public DataTable SelectAll()
        {
            return Query("SELECT IdPrefix, Name FROM coreprefix ORDER BY Name");
        }
    }
}
