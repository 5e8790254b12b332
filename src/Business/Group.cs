using System;
using System.Data;

namespace MIROLIX.Core.Business
{
    /// <summary>
    /// Groups of roles, granted to users as a whole.
    /// </summary>
    public class Group : BusinessBase
    {
        /// <summary>
        /// Every group with Roles, the names of its roles separated by ", ".
        /// </summary>
        public DataTable SelectAll()
        {
            return Query(
                "SELECT g.Id, g.Name, COALESCE(string_agg(r.Name, ', ' ORDER BY r.Name), '') AS Roles " +
                "FROM coregroup g " +
                "LEFT JOIN coregrouproles gr ON gr.GroupId = g.Id " +
                "LEFT JOIN aspnetroles r ON r.Id = gr.RoleId " +
                "GROUP BY g.Id, g.Name " +
                "ORDER BY g.Name");
        }

        /// <summary>
        /// The group with RolesId, the ids of its roles separated by ",".
        /// </summary>
        public DataTable SelectOne(string id)
        {
            return Query(
                "SELECT g.Id, g.Name, COALESCE(string_agg(gr.RoleId, ',' ORDER BY gr.RoleId), '') AS RolesId " +
                "FROM coregroup g " +
                "LEFT JOIN coregrouproles gr ON gr.GroupId = g.Id " +
                "WHERE g.Id = @p0 " +
                "GROUP BY g.Id, g.Name", id);
        }

        /// <summary>
        /// Creates the group with those roles in one transaction; the new group's id, or null when
        /// it fails.
        /// </summary>
        public string InsertOne(string name, string[] roleIds)
        {
            return RunInTransaction(() =>
            {
                string id = Convert.ToString(dba.ExecuteScalar("INSERT INTO coregroup (Name) VALUES (@p0) RETURNING Id", name));
                InsertRoles(id, roleIds);
                return id;
            });
        }

        /// <summary>
        /// Renames the group and replaces its roles with those given, in one transaction.
        /// </summary>
        public bool UpdateOne(string id, string name, string[] roleIds)
        {
            return RunInTransaction(() =>
            {
                dba.ExecuteNonQuery("UPDATE coregroup SET Name = @p1 WHERE Id = @p0", id, name);
                dba.ExecuteNonQuery("DELETE FROM coregrouproles WHERE GroupId = @p0", id);
                InsertRoles(id, roleIds);
                return true;
            });
        }

        public bool DeleteOne(string id)
        {
            return Execute("DELETE FROM coregroup WHERE Id = @p0", id);
        }

        public DataTable SelectAllFormatExcel()
        {
            DataTable table = Query(
                "SELECT g.Name AS \"Grupo\", COALESCE(string_agg(r.Name, ', ' ORDER BY r.Name), '') AS \"Permisos\" " +
                "FROM coregroup g " +
                "LEFT JOIN coregrouproles gr ON gr.GroupId = g.Id " +
                "LEFT JOIN aspnetroles r ON r.Id = gr.RoleId " +
                "GROUP BY g.Id, g.Name " +
                "ORDER BY g.Name");
            if (table != null)
                table.TableName = "Grupos";
            return table;
        }

        private void InsertRoles(string id, string[] roleIds)
        {
            foreach (string roleId in roleIds)
                dba.ExecuteNonQuery("INSERT INTO coregrouproles (GroupId, RoleId) VALUES (@p0, @p1)", id, roleId);
        }
    }
}
