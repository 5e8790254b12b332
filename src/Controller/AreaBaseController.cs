/*
 * Sets process id 2 and its name, database access on the CoreConnection setting, and the log's
 * process fields, all after the base constructor has run and before any derived constructor body.
 */
using MIROLIX.Core.Entities.Helpers;
using MIROLIX.Core.Web.Base;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Controller
{
    public class AreaBaseController : Base.Controller
    {
        public AreaBaseController()
            : base()
        {
            ProcessId = 2;
            ProcessName = "CoreWeb";
            dba = new Flux.Windows.WindowsDatabaseAccess("CoreConnection");

            _bssLog.IdProcess = ProcessId.ToString();
            _bssLog.ProcessName = ProcessName;
            _bssLog.EventLogName = "CoreEventLog";
            // Database logging through the stored procedure is set up only when EventLogArea is
            // true.
            if (EventLogArea)
            {
                _bssLog.EventLogDatabaseStoredProcedure = "spcore_eventlog_insert";
                _bssLog.DatabaseAccess = new Flux.Windows.WindowsDatabaseAccess("CoreConnection");
            }

        }

    }
}
