/*
 * Reads and writes provinces in coreprovince through the shared Query and Execute helpers. List
 * reads return DataTables as they come back, joined with coreregion where a region name is shown.
 * SelectOne and Insert pass their table through ToEntity, which keeps only the first row.
 */
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class Province : BusinessBase
    {
        private const string Columns = "IdProvince, IdRegion, IdCountry, Code, Description";

        /// <summary>
        /// Every province with its region's description as Region.
        /// </summary>
        public DataTable SelectAll()
        {
            return Query("SELECT p.IdProvince, p.IdRegion, p.IdCountry, p.Code, p.Description, r.Description AS Region " +
                "FROM coreprovince p JOIN coreregion r ON r.IdRegion = p.IdRegion ORDER BY p.Description");
        }

        public DataTable SelectByRegion(string idRegion)
        {
            // A null region is bound as an empty string, so the filter compares against '' rather
            // than receiving a null parameter.
            return Query("SELECT " + Columns + " FROM coreprovince WHERE IdRegion = @p0 ORDER BY Description", idRegion ?? string.Empty);
        }

        public DataTable SelectAllFormatExcel()
        {
            DataTable dt = Query("SELECT r.Description AS \"Región\", p.Code AS \"Código\", p.Description AS \"Provincia\" " +
                "FROM coreprovince p JOIN coreregion r ON r.IdRegion = p.IdRegion ORDER BY r.Description, p.Description");
            if (dt != null)
                dt.TableName = "Provincias";
            return dt;
        }

        public CoreProvince SelectOne(string id)
        {
            return ToEntity(Query("SELECT " + Columns + " FROM coreprovince WHERE IdProvince = @p0", id));
        }

        public CoreProvince Insert(CoreProvince entity)
        {
            // IdProvince is left out of the insert, so the database supplies it, and RETURNING
            // hands back the stored row, with that id, to ToEntity.
            return ToEntity(Query("INSERT INTO coreprovince (IdRegion, IdCountry, Code, Description) VALUES (@p0, @p1, @p2, @p3) RETURNING " + Columns,
                entity.IdRegion, entity.IdCountry, entity.Code, entity.Description));
        }

        public bool Update(CoreProvince entity)
        {
            // Arguments bind by position from @p0, so IdProvince must stay first to feed the WHERE
            // clause.
            return Execute("UPDATE coreprovince SET IdRegion = @p1, IdCountry = @p2, Code = @p3, Description = @p4 WHERE IdProvince = @p0",
                entity.IdProvince, entity.IdRegion, entity.IdCountry, entity.Code, entity.Description);
        }

        public bool Delete(string id)
        {
            return Execute("DELETE FROM coreprovince WHERE IdProvince = @p0", id);
        }

        private static CoreProvince ToEntity(DataTable dt)
        {
            // A null table or an empty one yields null instead of an entity.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            // The as string casts turn DBNull, or any non-string value, into null instead of
            // throwing.
            return new CoreProvince
            {
                IdProvince = row["IdProvince"] as string,
                IdRegion = row["IdRegion"] as string,
                IdCountry = row["IdCountry"] as string,
                Code = row["Code"] as string,
                Description = row["Description"] as string
            };
        }
    }
}
