/*
 * Keeps the aspnetroles table: listing, insert, rename, delete and an Excel-ready listing. Every
 * call goes through the BusinessBase helpers, so a failure returns null or false and leaves the
 * exception in Result instead of throwing.
 */
using System.Data;

namespace MIROLIX.Core.Business
{
    /// <summary>
    /// The roles (permissions) that the actions require.
    /// </summary>
    public class AspNetRoles : BusinessBase
    {
        public DataTable SelectAll()
        {
            return Query("SELECT Id, Name FROM aspnetroles ORDER BY Name");
        }

        /// <summary>
        /// The new role's id, or null when it fails.
        /// </summary>
        public string InsertOne(string name)
        {
            return Scalar("INSERT INTO aspnetroles (Name) VALUES (@p0) RETURNING Id", name);
        }

        public bool UpdateOne(string id, string name)
        {
            return Execute("UPDATE aspnetroles SET Name = @p1 WHERE Id = @p0", id, name);
        }

        public bool DeleteOne(string id)
        {
            return Execute("DELETE FROM aspnetroles WHERE Id = @p0", id);
        }

        public DataTable SelectAllFormatExcel()
        {
            // The alias becomes the column header and TableName the sheet name in
            // CreateExcelFromDs; a failed query gives null, so no name is set.
            DataTable table = Query("SELECT Name AS \"Permiso\" FROM aspnetroles ORDER BY Name");
            if (table != null)
                table.TableName = "Permisos";
            return table;
        }
    }
}
