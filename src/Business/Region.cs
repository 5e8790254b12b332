/*
 * Reads and writes regions in coreregion, joining corecountry where a country name is shown.
 * SelectOne and Insert hand their result table to ToEntity, which maps only its first row to a
 * CoreRegion, while the other reads return their DataTables as they are.
 */
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class Region : BusinessBase
    {
        private const string Columns = "IdRegion, IdCountry, Code, Description";

        /// <summary>
        /// Every region with its country's description as Country.
        /// </summary>
        public DataTable SelectAll()
        {
            return Query("SELECT r.IdRegion, r.IdCountry, r.Code, r.Description, c.Description AS Country " +
                "FROM coreregion r JOIN corecountry c ON c.IdCountry = r.IdCountry ORDER BY r.Description");
        }

        public DataTable SelectByCountry(string idCountry)
        {
            // A null country id is sent as an empty string instead of a null parameter.
            return Query("SELECT " + Columns + " FROM coreregion WHERE IdCountry = @p0 ORDER BY Description", idCountry ?? string.Empty);
        }

        public DataTable SelectAllFormatExcel()
        {
            // The quoted aliases keep their accents and case as the column names, and rows are
            // sorted by country, then by region.
            DataTable dt = Query("SELECT c.Description AS \"País\", r.Code AS \"Código\", r.Description AS \"Región\" " +
                "FROM coreregion r JOIN corecountry c ON c.IdCountry = r.IdCountry ORDER BY c.Description, r.Description");
            if (dt != null)
                dt.TableName = "Regiones";
            return dt;
        }

        public CoreRegion SelectOne(string id)
        {
            return ToEntity(Query("SELECT " + Columns + " FROM coreregion WHERE IdRegion = @p0", id));
        }

        public CoreRegion Insert(CoreRegion entity)
        {
            // IdRegion is not inserted, so its value comes from the database and returns through
            // RETURNING with the other columns.
            return ToEntity(Query("INSERT INTO coreregion (IdCountry, Code, Description) VALUES (@p0, @p1, @p2) RETURNING " + Columns,
                entity.IdCountry, entity.Code, entity.Description));
        }

        public bool Update(CoreRegion entity)
        {
            // Parameter order matters: IdRegion is @p0 for the WHERE clause, and the rest fill @p1
            // to @p3.
            return Execute("UPDATE coreregion SET IdCountry = @p1, Code = @p2, Description = @p3 WHERE IdRegion = @p0",
                entity.IdRegion, entity.IdCountry, entity.Code, entity.Description);
        }

        public bool Delete(string id)
        {
            return Execute("DELETE FROM coreregion WHERE IdRegion = @p0", id);
        }

        private static CoreRegion ToEntity(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            // Only the first row is read, and as string makes DBNull columns null.
            return new CoreRegion
            {
                IdRegion = row["IdRegion"] as string,
                IdCountry = row["IdCountry"] as string,
                Code = row["Code"] as string,
                Description = row["Description"] as string
            };
        }
    }
}
