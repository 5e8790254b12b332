/*
 * Reads and writes the corecountry table through the BusinessBase helpers, which report a failure
 * in Result as null or false. Single-row reads and the insert map the first returned row with
 * ToEntity, and the enabled flag can also be changed on its own.
 */
using System;
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class Country : BusinessBase
    {
        private const string Columns = "IdCountry, Code, Description, IsEnabled";

        public DataTable SelectAll()
        {
            return Query("SELECT " + Columns + " FROM corecountry ORDER BY Description");
        }

        public DataTable SelectAllEnabled()
        {
            // IsEnabled is the whole condition, so rows where it is false or null are left out.
            return Query("SELECT " + Columns + " FROM corecountry WHERE IsEnabled ORDER BY Description");
        }

        public DataTable SelectAllFormatExcel()
        {
            // A null IsEnabled falls to the ELSE branch and shows as 'No'.
            DataTable dt = Query("SELECT Code AS \"Código\", Description AS \"País\", " +
                "CASE WHEN IsEnabled THEN 'Sí' ELSE 'No' END AS \"Habilitado\" FROM corecountry ORDER BY Description");
            if (dt != null)
                dt.TableName = "Paises";
            return dt;
        }

        public CoreCountry SelectOne(string id)
        {
            return ToEntity(Query("SELECT " + Columns + " FROM corecountry WHERE IdCountry = @p0", id));
        }

        public CoreCountry Insert(CoreCountry entity)
        {
            // RETURNING gives back the stored row, so the result carries the new IdCountry.
            return ToEntity(Query("INSERT INTO corecountry (Code, Description, IsEnabled) VALUES (@p0, @p1, @p2) RETURNING " + Columns,
                entity.Code, entity.Description, entity.IsEnabled));
        }

        public bool Update(CoreCountry entity)
        {
            return Execute("UPDATE corecountry SET Code = @p1, Description = @p2, IsEnabled = @p3 WHERE IdCountry = @p0",
                entity.IdCountry, entity.Code, entity.Description, entity.IsEnabled);
        }

        /// <summary>
        /// Enables or disables the country.
        /// </summary>
        public bool Update(string id, bool valor)
        {
            return Execute("UPDATE corecountry SET IsEnabled = @p1 WHERE IdCountry = @p0", id, valor);
        }

        public bool Delete(string id)
        {
            return Execute("DELETE FROM corecountry WHERE IdCountry = @p0", id);
        }

        private static CoreCountry ToEntity(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            // Convert.ToBoolean throws on a DBNull IsEnabled, and since ToEntity runs after Query
            // returns, that exception reaches the caller instead of Result.
            return new CoreCountry
            {
                IdCountry = row["IdCountry"] as string,
                Code = row["Code"] as string,
                Description = row["Description"] as string,
                IsEnabled = Convert.ToBoolean(row["IsEnabled"])
            };
        }
    }
}
