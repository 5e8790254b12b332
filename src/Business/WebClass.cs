/*
 * Returns each corewebclass row's Id and WebClass as a table sorted by WebClass.
 */
using System.Data;

namespace MIROLIX.Core.Business
{
    public class WebClass : BusinessBase
    {
        public DataTable SelectAll()
        {
            return Query("SELECT Id, WebClass FROM corewebclass ORDER BY WebClass");
        }
    }
}
