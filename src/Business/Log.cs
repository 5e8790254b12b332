using System;
using MIROLIX.Flux;
using MIROLIX.Flux.Windows;

namespace MIROLIX.Core.Business
{
    /// <summary>
    /// The event log of a process: with a database and a stored procedure set it calls that
    /// procedure, else it writes to the server's log (standard error).
    /// </summary>
    public class Log
    {
        public string IdProcess { get; set; }
        public string ProcessName { get; set; }
        public string EventLogName { get; set; }
        public string EventLogDatabaseStoredProcedure { get; set; }
        public WindowsDatabaseAccess DatabaseAccess { get; set; }

        public void WriteLog(EventType eventType, string source, Exception exception)
        {
            string message = exception == null ? string.Empty : exception.ToString();
            if (DatabaseAccess != null && !string.IsNullOrEmpty(EventLogDatabaseStoredProcedure))
            {
                try
                {
                    DatabaseAccess.ExecuteNonQuery("CALL " + EventLogDatabaseStoredProcedure + "(@p0, @p1, @p2, @p3, @p4, @p5)",
                        IdProcess, ProcessName, EventLogName, eventType.ToString(), source, message);
                    return;
                }
                catch (Exception ex)
                {
                    message += Environment.NewLine + ex;
                }
            }
            Console.Error.WriteLine("{0:s} {1} {2}({3}) {4} {5}: {6}", DateTime.Now, EventLogName, ProcessName, IdProcess, eventType, source, message);
        }
    }
}
