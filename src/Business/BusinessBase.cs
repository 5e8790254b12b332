using System;
using System.Data;
using MIROLIX.Core.Entities.Helpers;
using MIROLIX.Flux.Windows;

namespace MIROLIX.Core.Business
{
    /// <summary>
    /// Base of the business objects: each operation runs its SQL on CoreConnection and leaves its
    /// outcome in Result; a failure sets HasError and Exception instead of throwing.
    /// </summary>
    public abstract class BusinessBase
    {
        protected WindowsDatabaseAccess dba = new WindowsDatabaseAccess("CoreConnection");

        public Result Result { get; set; } = new Result();

        /// <summary>
        /// The rows of a query, or null when it fails.
        /// </summary>
        protected DataTable Query(string sql, params object[] values)
        {
            return Run(() => dba.ExecuteDataTable(sql, values));
        }

        /// <summary>
        /// Runs a command; false when it fails.
        /// </summary>
        protected bool Execute(string sql, params object[] values)
        {
            return Run(() => { dba.ExecuteNonQuery(sql, values); return true; });
        }

        /// <summary>
        /// The first value of a query, as text; null when it fails.
        /// </summary>
        protected string Scalar(string sql, params object[] values)
        {
            return Run(() => Convert.ToString(dba.ExecuteScalar(sql, values)));
        }

        /// <summary>
        /// Runs the work in one transaction: commits when it succeeds, else rolls back and leaves
        /// the error in Result.
        /// </summary>
        protected T RunInTransaction<T>(Func<T> work)
        {
            return Run(() =>
            {
                dba.BeginTransaction();
                try
                {
                    T value = work();
                    dba.Commit();
                    return value;
                }
                catch
                {
                    dba.Rollback();
                    throw;
                }
            });
        }

        protected T Run<T>(Func<T> operation)
        {
            Result = new Result();
            try
            {
                return operation();
            }
            catch (Exception ex)
            {
                Result = new Result { HasError = true, Exception = ex };
                return default(T);
            }
        }
    }
}
