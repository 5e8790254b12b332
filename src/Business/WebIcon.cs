/*
 * Returns each corewebicon row's Id and WebIcon as a table sorted by WebIcon.
 */
using System.Data;

namespace MIROLIX.Core.Business
{
    public class WebIcon : BusinessBase
    {
        public DataTable SelectAll()
        {
            return Query("SELECT Id, WebIcon FROM corewebicon ORDER BY WebIcon");
        }
    }
}
