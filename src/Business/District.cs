/*
 * Reads and writes the coredistrict table, where each district carries its province, region and
 * country ids, through the BusinessBase helpers that report a failure in Result as null or false.
 * SelectAll and the Excel listing join province and region for their descriptions. ToEntity maps
 * the first row that SelectOne and Insert return.
 */
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class District : BusinessBase
    {
        private const string Columns = "IdDistrict, IdProvince, IdRegion, IdCountry, Code, Description";

        /// <summary>
        /// Every district with its region's and province's descriptions as Region and Province.
        /// </summary>
        public DataTable SelectAll()
        {
            // The inner JOIN on coreprovince drops a district with no matching province row, while
            // the LEFT JOIN on coreregion keeps it with a null Region.
            return Query("SELECT d.IdDistrict, d.IdProvince, d.IdRegion, d.IdCountry, d.Code, d.Description, " +
                "r.Description AS Region, p.Description AS Province " +
                "FROM coredistrict d JOIN coreprovince p ON p.IdProvince = d.IdProvince " +
                "LEFT JOIN coreregion r ON r.IdRegion = d.IdRegion ORDER BY d.Description");
        }

        public DataTable SelectByProvincia(string idProvince)
        {
            // A null idProvince is sent as an empty string rather than null, so it only matches
            // districts whose IdProvince equals that empty string.
            return Query("SELECT " + Columns + " FROM coredistrict WHERE IdProvince = @p0 ORDER BY Description", idProvince ?? string.Empty);
        }

        public DataTable SelectAllFormatExcel()
        {
            // Sorted by region, then province, then district, so the sheet lists each district
            // under its places; a district without a region keeps a blank "Región".
            DataTable dt = Query("SELECT r.Description AS \"Región\", p.Description AS \"Provincia\", d.Code AS \"Código\", d.Description AS \"Comuna\" " +
                "FROM coredistrict d JOIN coreprovince p ON p.IdProvince = d.IdProvince " +
                "LEFT JOIN coreregion r ON r.IdRegion = d.IdRegion ORDER BY r.Description, p.Description, d.Description");
            if (dt != null)
                dt.TableName = "Comunas";
            return dt;
        }

        public CoreDistrict SelectOne(string id)
        {
            return ToEntity(Query("SELECT " + Columns + " FROM coredistrict WHERE IdDistrict = @p0", id));
        }

        public CoreDistrict Insert(CoreDistrict entity)
        {
            return ToEntity(Query("INSERT INTO coredistrict (IdProvince, IdRegion, IdCountry, Code, Description) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING " + Columns,
                entity.IdProvince, entity.IdRegion, entity.IdCountry, entity.Code, entity.Description));
        }

        public bool Update(CoreDistrict entity)
        {
            // @p0 is IdDistrict in the WHERE clause; the three parent ids are stored as given,
            // with no check here that they agree with one another.
            return Execute("UPDATE coredistrict SET IdProvince = @p1, IdRegion = @p2, IdCountry = @p3, Code = @p4, Description = @p5 WHERE IdDistrict = @p0",
                entity.IdDistrict, entity.IdProvince, entity.IdRegion, entity.IdCountry, entity.Code, entity.Description);
        }

        public bool Delete(string id)
        {
            return Execute("DELETE FROM coredistrict WHERE IdDistrict = @p0", id);
        }

        private static CoreDistrict ToEntity(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            // Text columns go through "as string", so DBNull becomes null; only the first row is
            // read.
            return new CoreDistrict
            {
                IdDistrict = row["IdDistrict"] as string,
                IdProvince = row["IdProvince"] as string,
                IdRegion = row["IdRegion"] as string,
                IdCountry = row["IdCountry"] as string,
                Code = row["Code"] as string,
                Description = row["Description"] as string
            };
        }
    }
}
