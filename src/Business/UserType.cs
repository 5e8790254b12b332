/*
 * Manages user types in coreusertype through the shared Query, Scalar and Execute helpers. Reads
 * share the SelectUserTypes column list, so ToEntity can rely on those five columns. Writes stamp
 * UpdatedAt and UpdatedAtUtc with the database's now() rather than a value from the caller.
 */
using System;
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class UserType : BusinessBase
    {
        private const string SelectUserTypes = "SELECT IdUserType, Name, IsEnabled, CreatedAt, UpdatedAt FROM coreusertype ";

        public DataTable SelectAll()
        {
            return Query(SelectUserTypes + "ORDER BY Name");
        }

        /// <summary>
        /// Adds the user type and sets its IdUserType; the new id, or null when it fails.
        /// </summary>
        public string Insert(CoreUserType entity)
        {
            string id = Scalar("INSERT INTO coreusertype (Name, IsEnabled) VALUES (@p0, @p1) RETURNING IdUserType", entity.Name, entity.IsEnabled);
            // The id is copied to the entity only when Result reports no error, so a failed insert
            // leaves IdUserType as it was.
            if (!Result.HasError)
                entity.IdUserType = id;
            return id;
        }

        public CoreUserType SelectOne(string id)
        {
            DataTable table = Query(SelectUserTypes + "WHERE IdUserType = @p0", id);
            // An empty result yields null rather than an entity.
            return table != null && table.Rows.Count > 0 ? ToEntity(table.Rows[0]) : null;
        }

        public bool Update(CoreUserType entity)
        {
            // CreatedAt is left alone, and UpdatedAtUtc takes now() expressed in UTC.
            return Execute(
                "UPDATE coreusertype SET Name = @p1, IsEnabled = @p2, UpdatedAt = now(), UpdatedAtUtc = now() AT TIME ZONE 'utc' " +
                "WHERE IdUserType = @p0", entity.IdUserType, entity.Name, entity.IsEnabled);
        }

        /// <summary>
        /// Enables or disables the user type.
        /// </summary>
        public bool Update(string id, bool valor)
        {
            // Touches only IsEnabled and the two update stamps, leaving Name as stored.
            return Execute(
                "UPDATE coreusertype SET IsEnabled = @p1, UpdatedAt = now(), UpdatedAtUtc = now() AT TIME ZONE 'utc' " +
                "WHERE IdUserType = @p0", id, valor);
        }

        public bool Delete(string id)
        {
            return Execute("DELETE FROM coreusertype WHERE IdUserType = @p0", id);
        }

        public DataTable SelectAllFormatExcel()
        {
            // A null IsEnabled falls to the ELSE branch, so it shows as 'No'.
            DataTable table = Query(
                "SELECT Name AS \"Tipo de Usuario\", CASE WHEN IsEnabled THEN 'Sí' ELSE 'No' END AS \"Habilitado\", " +
                "CreatedAt AS \"Fecha Creación\", UpdatedAt AS \"Fecha Actualización\" " +
                "FROM coreusertype ORDER BY Name");
            if (table != null)
                table.TableName = "Tipos de Usuario";
            return table;
        }

        private static CoreUserType ToEntity(DataRow row)
        {
            // Missing values get defaults: a null IsEnabled becomes false and a null CreatedAt
            // becomes DateTime.MinValue.
            return new CoreUserType
            {
                IdUserType = row["IdUserType"] as string,
                Name = row["Name"] as string,
                IsEnabled = row["IsEnabled"] as bool? ?? false,
                CreatedAt = row["CreatedAt"] as DateTime? ?? default(DateTime),
                UpdatedAt = row["UpdatedAt"] as DateTime?
            };
        }
    }
}
