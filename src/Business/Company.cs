/*
 * Reads and writes the corecompany table and its user links in corecompanyusers through the
 * BusinessBase helpers, so each call resets Result and reports a failure there as null or false.
 * Single-row reads and the insert share Columns and ToEntity, which turns the first row into a
 * CoreCompany. The Excel listing joins the place tables for their descriptions. UpdateAssociation
 * runs its delete and inserts in one transaction.
 */
using System;
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class Company : BusinessBase
    {
        /// <summary>
        /// ToEntity reads each of these names, so this list and the mapping must change together; a
        /// name dropped here makes ToEntity throw after Query returns, outside the Result handling.
        /// </summary>
        private const string Columns = "IdCompany, Rut, Name, Sucursal, Address, IdCountry, IdRegion, IdProvince, IdDistrict, " +
            "Phone, NameContact, PhoneContact, CelContact, Acteco, CreatedAt, CreatedAtUtc";

        public DataTable SelectAll()
        {
            return Query("SELECT " + Columns + " FROM corecompany ORDER BY Name");
        }

        public DataTable SelectAllFormatExcel()
        {
            // LEFT JOINs keep a company whose country, region, province or district is unset or
            // has no matching row; those description columns come back as DBNull instead of the
            // row being dropped.
            DataTable dt = Query("SELECT c.Rut AS \"Rut\", c.Name AS \"Nombre\", c.Sucursal AS \"Sucursal\", c.Address AS \"Dirección\", " +
                "co.Description AS \"País\", r.Description AS \"Región\", p.Description AS \"Provincia\", d.Description AS \"Comuna\", " +
                "c.Phone AS \"Teléfono\", c.NameContact AS \"Contacto\", c.PhoneContact AS \"Teléfono Contacto\", " +
                "c.CelContact AS \"Celular Contacto\", c.Acteco AS \"Acteco\" " +
                "FROM corecompany c LEFT JOIN corecountry co ON co.IdCountry = c.IdCountry " +
                "LEFT JOIN coreregion r ON r.IdRegion = c.IdRegion LEFT JOIN coreprovince p ON p.IdProvince = c.IdProvince " +
                "LEFT JOIN coredistrict d ON d.IdDistrict = c.IdDistrict ORDER BY c.Name");
            if (dt != null)
                dt.TableName = "Empresas";
            return dt;
        }

        /// <summary>
        /// The companies whose Name or Rut contains the text, case-insensitive.
        /// </summary>
        public DataTable SelectByNameOrRut(string text)
        {
            // The one @p0 feeds both patterns; a null text is sent as empty, because concatenating
            // null would make the whole pattern null, and '%' || '' || '%' then matches every
            // non-null Name or Rut.
            return Query("SELECT IdCompany, Name, Rut FROM corecompany " +
                "WHERE Name ILIKE '%' || @p0 || '%' OR Rut ILIKE '%' || @p0 || '%' ORDER BY Name", text ?? string.Empty);
        }

        /// <summary>
        /// The companies linked to the user of the given user name (aspnetusers.UserName).
        /// </summary>
        public DataTable SelectByUserNameDataTable(string userName)
        {
            // Matches through aspnetusers on UserName; the base Controller's UserCompanies calls
            // this with the signed-in user's name.
            return Query("SELECT c.IdCompany, c.Name, c.Rut FROM corecompany c " +
                "JOIN corecompanyusers cu ON cu.IdCompany = c.IdCompany JOIN aspnetusers u ON u.Id = cu.IdUser " +
                "WHERE u.UserName = @p0 ORDER BY c.Name", userName);
        }

        /// <summary>
        /// The companies linked to the user of the given id.
        /// </summary>
        public DataTable SelectByUserDataTable(string userId)
        {
            return Query("SELECT c.IdCompany, c.Name, c.Rut FROM corecompany c " +
                "JOIN corecompanyusers cu ON cu.IdCompany = c.IdCompany WHERE cu.IdUser = @p0 ORDER BY c.Name", userId);
        }

        public CoreCompany SelectOne(string id)
        {
            // No matching row and a failed query both give null; Result.HasError tells them apart.
            return ToEntity(Query("SELECT " + Columns + " FROM corecompany WHERE IdCompany = @p0", id));
        }

        public CoreCompany Insert(CoreCompany entity)
        {
            // RETURNING gives back the stored row, so the result carries the IdCompany the
            // database assigned; the values must stay in the column order @p0 to @p14.
            return ToEntity(Query("INSERT INTO corecompany (Rut, Name, Sucursal, Address, IdCountry, IdRegion, IdProvince, IdDistrict, " +
                "Phone, NameContact, PhoneContact, CelContact, Acteco, CreatedAt, CreatedAtUtc) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14) RETURNING " + Columns,
                entity.Rut, entity.Name, entity.Sucursal, entity.Address, entity.IdCountry, entity.IdRegion, entity.IdProvince, entity.IdDistrict,
                entity.Phone, entity.NameContact, entity.PhoneContact, entity.CelContact, entity.Acteco, entity.CreatedAt, entity.CreatedAtUtc));
        }

        /// <summary>
        /// Updates every field but the creation dates.
        /// </summary>
        public bool Update(CoreCompany entity)
        {
            // @p0 is IdCompany in the WHERE clause, so the values start with it and then follow
            // @p1 to @p13; an id with no row changes nothing and still returns true.
            return Execute("UPDATE corecompany SET Rut = @p1, Name = @p2, Sucursal = @p3, Address = @p4, IdCountry = @p5, IdRegion = @p6, " +
                "IdProvince = @p7, IdDistrict = @p8, Phone = @p9, NameContact = @p10, PhoneContact = @p11, CelContact = @p12, Acteco = @p13 " +
                "WHERE IdCompany = @p0",
                entity.IdCompany, entity.Rut, entity.Name, entity.Sucursal, entity.Address, entity.IdCountry, entity.IdRegion,
                entity.IdProvince, entity.IdDistrict, entity.Phone, entity.NameContact, entity.PhoneContact, entity.CelContact, entity.Acteco);
        }

        public bool Delete(string id)
        {
            return Execute("DELETE FROM corecompany WHERE IdCompany = @p0", id);
        }

        /// <summary>
        /// Replaces the users linked to the company by the given ones, in one transaction.
        /// </summary>
        public bool UpdateAssociation(string idCompany, string[] idUsers)
        {
            // A failed insert rolls back the delete too, so the old links remain and Result holds
            // the error. An empty idUsers just clears the links; a null one throws inside the
            // transaction, rolls back and gives false.
            return RunInTransaction(() =>
            {
                dba.ExecuteNonQuery("DELETE FROM corecompanyusers WHERE IdCompany = @p0", idCompany);
                foreach (string idUser in idUsers)
                    dba.ExecuteNonQuery("INSERT INTO corecompanyusers (IdCompany, IdUser) VALUES (@p0, @p1)", idCompany, idUser);
                return true;
            });
        }

        /// <summary>
        /// Only the first row is used. Text columns go through "as string", so DBNull becomes null,
        /// while a null creation date becomes default(DateTime).
        /// </summary>
        private static CoreCompany ToEntity(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            return new CoreCompany
            {
                IdCompany = row["IdCompany"] as string,
                Rut = row["Rut"] as string,
                Name = row["Name"] as string,
                Sucursal = row["Sucursal"] as string,
                Address = row["Address"] as string,
                IdCountry = row["IdCountry"] as string,
                IdRegion = row["IdRegion"] as string,
                IdProvince = row["IdProvince"] as string,
                IdDistrict = row["IdDistrict"] as string,
                Phone = row["Phone"] as string,
                NameContact = row["NameContact"] as string,
                PhoneContact = row["PhoneContact"] as string,
                CelContact = row["CelContact"] as string,
                Acteco = row["Acteco"] as string,
                CreatedAt = row["CreatedAt"] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(row["CreatedAt"]),
                CreatedAtUtc = row["CreatedAtUtc"] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(row["CreatedAtUtc"])
            };
        }
    }
}
