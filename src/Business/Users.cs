using System;
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    /// <summary>
    /// The site's users (aspnetusers and coreusersdata), their permissions by company and their
    /// access log.
    /// </summary>
    public class Users : BusinessBase
    {
        /// <summary>
        /// Columns of the access log that the paged list can be ordered by, in the order of the
        /// list's columns.
        /// </summary>
        private static readonly string[] UserLogOrderColumns =
        {
            "l.Id", "t.Name", "l.AreaName", "l.ControllerName", "l.ActionName", "u.UserName", "l.AccessDate"
        };

        /// <summary>
        /// One row for each role that the user holds in each company, granted directly or through
        /// a group (Grupo is empty for a direct role).
        /// </summary>
        public DataTable SelectUserPermissionByUserName(string userName)
        {
            return Query(
                "SELECT p.IdCompany, NULL AS GroupId, r.Id AS RoleId, p.UserId, c.Name AS Company, '' AS Grupo, r.Name AS Rol, u.UserName " +
                "FROM coreuserpermission p " +
                "JOIN aspnetusers u ON u.Id = p.UserId " +
                "JOIN corecompany c ON c.IdCompany = p.IdCompany " +
                "JOIN aspnetroles r ON r.Id = p.RoleId " +
                "WHERE lower(u.UserName) = lower(@p0) " +
                "UNION ALL " +
                "SELECT p.IdCompany, p.GroupId, r.Id, p.UserId, c.Name, g.Name, r.Name, u.UserName " +
                "FROM coreuserpermission p " +
                "JOIN aspnetusers u ON u.Id = p.UserId " +
                "JOIN corecompany c ON c.IdCompany = p.IdCompany " +
                "JOIN coregroup g ON g.Id = p.GroupId " +
                "JOIN coregrouproles gr ON gr.GroupId = g.Id " +
                "JOIN aspnetroles r ON r.Id = gr.RoleId " +
                "WHERE lower(u.UserName) = lower(@p0) " +
                "ORDER BY Company, Rol", userName);
        }

        /// <summary>
        /// Every user, with IdCompany set to the company's id when the user belongs to it, else
        /// null.
        /// </summary>
        public DataTable SelectByCompanyDataTable(string idCompany)
        {
            return Query(
                "SELECT u.Id, u.UserName, cu.IdCompany " +
                "FROM aspnetusers u " +
                "LEFT JOIN corecompanyusers cu ON cu.IdUser = u.Id AND cu.IdCompany = @p0 " +
                "ORDER BY u.UserName", idCompany);
        }

        public DataTable Todos()
        {
            return Query(
                "SELECT d.IdUser, u.UserName, p.Name AS Prefix, d.Name, d.MidleName, d.LastName, d.MailAddress, d.Rut, " +
                "d.MobileNumber, d.PhoneNumber, d.IsEnabled, d.CreatedAt " +
                "FROM coreusersdata d " +
                "JOIN aspnetusers u ON u.Id = d.IdUser " +
                "LEFT JOIN coreprefix p ON p.IdPrefix = d.IdPrefix " +
                "ORDER BY d.Name, d.MidleName, d.LastName");
        }

        /// <summary>
        /// The users whose user name or mail address is that address.
        /// </summary>
        public DataTable SelectByEmail(string mail)
        {
            return Query(
                "SELECT u.Id AS IdUser, u.UserName, d.Name, d.MailAddress " +
                "FROM aspnetusers u " +
                "LEFT JOIN coreusersdata d ON d.IdUser = u.Id " +
                "WHERE lower(u.UserName) = lower(@p0) OR lower(d.MailAddress) = lower(@p0)", mail);
        }

        /// <summary>
        /// Creates the account (user name and e-mail are the mail address) and its data in one
        /// transaction; the caller sets the password afterwards. The entity with IdUser set, or
        /// null when it fails.
        /// </summary>
        public CoreUsersData InsertOne(CoreUsersData entity, string password)
        {
            return RunInTransaction(() =>
            {
                entity.IdUser = Convert.ToString(dba.ExecuteScalar(
                    "INSERT INTO aspnetusers (UserName, Email) VALUES (@p0, @p0) RETURNING Id", entity.MailAddress));
                dba.ExecuteNonQuery(
                    "INSERT INTO coreusersdata (IdUser, IdPrefix, Name, MidleName, LastName, Address, IdCountry, IdRegion, " +
                    "IdProvince, IdDistrict, MobileNumber, MailAddress, PhoneNumber, Rut, ImageProfile, IsEnabled, IdUserCreator) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, COALESCE(@p15, true), @p16)",
                    entity.IdUser, entity.IdPrefix, entity.Name, entity.MidleName, entity.LastName, entity.Address,
                    entity.IdCountry, entity.IdRegion, entity.IdProvince, entity.IdDistrict, entity.MobileNumber,
                    entity.MailAddress, entity.PhoneNumber, entity.Rut, entity.ImageProfile, entity.IsEnabled, entity.IdUserCreator);
                return entity;
            });
        }

        public DataTable Select(string id)
        {
            return Query(
                "SELECT d.IdUser, u.UserName, d.IdPrefix, p.Name AS Prefix, d.Name, d.MidleName, d.LastName, d.Address, " +
                "d.IdCountry, d.IdRegion, d.IdProvince, d.IdDistrict, d.MobileNumber, d.MailAddress, d.PhoneNumber, d.Rut, " +
                "d.ImageProfile, d.IsEnabled, d.IdUserCreator, d.CreatedAt, d.UpdatedAt " +
                "FROM coreusersdata d " +
                "JOIN aspnetusers u ON u.Id = d.IdUser " +
                "LEFT JOIN coreprefix p ON p.IdPrefix = d.IdPrefix " +
                "WHERE d.IdUser = @p0", id);
        }

        public CoreUsersData SelectOne(string id)
        {
            DataTable table = Select(id);
            return table != null && table.Rows.Count > 0 ? ToEntity(table.Rows[0]) : null;
        }

        /// <summary>
        /// Saves the user's data and keeps the account's user name and e-mail equal to the mail
        /// address; a null ImageProfile or IsEnabled keeps the stored value.
        /// </summary>
        public bool UpdateOne(CoreUsersData entity)
        {
            return RunInTransaction(() =>
            {
                dba.ExecuteNonQuery(
                    "UPDATE coreusersdata SET IdPrefix = @p1, Name = @p2, MidleName = @p3, LastName = @p4, Address = @p5, " +
                    "IdCountry = @p6, IdRegion = @p7, IdProvince = @p8, IdDistrict = @p9, MobileNumber = @p10, MailAddress = @p11, " +
                    "PhoneNumber = @p12, Rut = @p13, ImageProfile = COALESCE(@p14, ImageProfile), IsEnabled = COALESCE(@p15, IsEnabled), " +
                    "UpdatedAt = now() " +
                    "WHERE IdUser = @p0",
                    entity.IdUser, entity.IdPrefix, entity.Name, entity.MidleName, entity.LastName, entity.Address,
                    entity.IdCountry, entity.IdRegion, entity.IdProvince, entity.IdDistrict, entity.MobileNumber,
                    entity.MailAddress, entity.PhoneNumber, entity.Rut, entity.ImageProfile, entity.IsEnabled);
                dba.ExecuteNonQuery("UPDATE aspnetusers SET UserName = @p1, Email = @p1 WHERE Id = @p0", entity.IdUser, entity.MailAddress);
                return true;
            });
        }

        public bool ChangeStatus(string id, bool isEnabled)
        {
            return Execute("UPDATE coreusersdata SET IsEnabled = @p1, UpdatedAt = now() WHERE IdUser = @p0", id, isEnabled);
        }

        /// <summary>
        /// The user's permission rows: each grants a group (GroupId, Grupo) or a role (RoleId, Rol)
        /// in a company.
        /// </summary>
        public DataTable SelectPermissionUser(string id)
        {
            return Query(
                "SELECT p.Id, p.IdCompany, c.Name AS Company, p.GroupId, g.Name AS Grupo, p.RoleId, r.Name AS Rol " +
                "FROM coreuserpermission p " +
                "JOIN corecompany c ON c.IdCompany = p.IdCompany " +
                "LEFT JOIN coregroup g ON g.Id = p.GroupId " +
                "LEFT JOIN aspnetroles r ON r.Id = p.RoleId " +
                "WHERE p.UserId = @p0 " +
                "ORDER BY c.Name, g.Name, r.Name", id);
        }

        /// <summary>
        /// Grants the user, in the company, the group (when given) and each role of rolesGroup
        /// (role ids separated by commas, as a form posts several checked boxes), in one
        /// transaction.
        /// </summary>
        public bool Insert_Group_Permission(string userId, string idGroup, string rolesGroup, string idCompany)
        {
            const string insert = "INSERT INTO coreuserpermission (UserId, IdCompany, GroupId, RoleId) VALUES (@p0, @p1, @p2, @p3)";
            string[] roleIds = (rolesGroup ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return RunInTransaction(() =>
            {
                if (!string.IsNullOrEmpty(idGroup))
                    dba.ExecuteNonQuery(insert, userId, idCompany, idGroup, null);
                foreach (string roleId in roleIds)
                    dba.ExecuteNonQuery(insert, userId, idCompany, null, roleId.Trim());
                return true;
            });
        }

        /// <summary>
        /// Deletes the user's permission row of that id in that company. Each row grants either a
        /// group or a role, so tipo ("Grupo" or "Rol") needs no handling of its own.
        /// </summary>
        public bool DeletePermission(string id, string tipo, string userId, string idCompany)
        {
            return Execute("DELETE FROM coreuserpermission WHERE Id = @p0 AND UserId = @p1 AND IdCompany = @p2", id, userId, idCompany);
        }

        public DataTable SelectUserLog(string id)
        {
            return Query(
                "SELECT l.Id, t.Name AS UserlogTypeName, l.AreaName, l.ControllerName, l.ActionName, u.UserName, l.AccessDate " +
                "FROM coreuserlog l " +
                "JOIN coreuserlogtype t ON t.Id = l.IdUserLogType " +
                "JOIN aspnetusers u ON u.Id = l.UserId " +
                "WHERE l.UserId = @p0 " +
                "ORDER BY l.AccessDate DESC, l.Id DESC", id);
        }

        /// <summary>
        /// One page of the access log for DataTables: the rows that match search (type, area,
        /// controller, action or user name, ignoring case), ordered by the column of index
        /// orderColumn (AccessDate descending when it is not one), with RowTotal the number of
        /// matching rows. A negative length gives every row.
        /// </summary>
        public DataTable TodosUserLog_Paginado(int draw, int start, int length, string orderDir, string orderColumn, string search)
        {
            int column;
            string orderBy = int.TryParse(orderColumn, out column) && column >= 0 && column < UserLogOrderColumns.Length
                ? UserLogOrderColumns[column] + (string.Equals(orderDir, "asc", StringComparison.OrdinalIgnoreCase) ? " ASC" : " DESC")
                : "l.AccessDate DESC";
            return Query(
                "SELECT l.Id, t.Name AS UserlogTypeName, l.AreaName, l.ControllerName, l.ActionName, u.UserName, l.AccessDate, " +
                "count(*) OVER () AS RowTotal " +
                "FROM coreuserlog l " +
                "JOIN coreuserlogtype t ON t.Id = l.IdUserLogType " +
                "JOIN aspnetusers u ON u.Id = l.UserId " +
                "WHERE @p0 = '' OR strpos(lower(t.Name), lower(@p0)) > 0 OR strpos(lower(l.AreaName), lower(@p0)) > 0 " +
                "OR strpos(lower(l.ControllerName), lower(@p0)) > 0 OR strpos(lower(l.ActionName), lower(@p0)) > 0 " +
                "OR strpos(lower(u.UserName), lower(@p0)) > 0 " +
                "ORDER BY " + orderBy + ", l.Id DESC " +
                "LIMIT @p1 OFFSET @p2",
                search ?? string.Empty, length < 0 ? (object)null : length, Math.Max(start, 0));
        }

        public bool InsertUserLog(string userId, string areaName, string controllerName, string actionName)
        {
            return Execute(
                "INSERT INTO coreuserlog (IdUserLogType, UserId, AreaName, ControllerName, ActionName) VALUES (1, @p0, @p1, @p2, @p3)",
                userId, areaName, controllerName, actionName);
        }

        public DataTable SelectAllFormatExcel()
        {
            DataTable table = Query(
                "SELECT u.UserName AS \"Usuario\", p.Name AS \"Prefijo\", d.Name AS \"Nombres\", d.MidleName AS \"Primer Apellido\", " +
                "d.LastName AS \"Segundo Apellido\", d.Rut AS \"Rut\", d.MailAddress AS \"Correo\", d.MobileNumber AS \"Celular\", " +
                "d.PhoneNumber AS \"Teléfono\", CASE WHEN d.IsEnabled THEN 'Sí' ELSE 'No' END AS \"Habilitado\", " +
                "d.CreatedAt AS \"Fecha Creación\" " +
                "FROM coreusersdata d " +
                "JOIN aspnetusers u ON u.Id = d.IdUser " +
                "LEFT JOIN coreprefix p ON p.IdPrefix = d.IdPrefix " +
                "ORDER BY d.Name, d.MidleName, d.LastName");
            if (table != null)
                table.TableName = "Usuarios";
            return table;
        }

        private static CoreUsersData ToEntity(DataRow row)
        {
            return new CoreUsersData
            {
                IdUser = row["IdUser"] as string,
                IdPrefix = row["IdPrefix"] as string,
                Name = row["Name"] as string,
                MidleName = row["MidleName"] as string,
                LastName = row["LastName"] as string,
                Address = row["Address"] as string,
                IdCountry = row["IdCountry"] as string,
                IdRegion = row["IdRegion"] as string,
                IdProvince = row["IdProvince"] as string,
                IdDistrict = row["IdDistrict"] as string,
                MobileNumber = row["MobileNumber"] as string,
                MailAddress = row["MailAddress"] as string,
                PhoneNumber = row["PhoneNumber"] as string,
                Rut = row["Rut"] as string,
                ImageProfile = row["ImageProfile"] as byte[],
                IsEnabled = row["IsEnabled"] as bool?,
                IdUserCreator = row["IdUserCreator"] as string
            };
        }
    }
}
