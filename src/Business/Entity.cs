/*
 * Reads and writes the coreentity table through the BusinessBase helpers, with a failure reported
 * in Result as null or false. Reads use Query directly, while Insert, Update and Delete go through
 * Write, which picks a transaction or a plain run from the flag set by the constructor. Insert and
 * SelectOne share Columns and map the first returned row with ToEntity. Update stamps UpdatedAt on
 * the database side with now().
 */
using System;
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    public class Entity : BusinessBase
    {
        /// <summary>
        /// ToEntity reads every one of these names, so the list and the mapping must change
        /// together; CreatedAt and UpdatedAt are not in it and never reach CoreEntity.
        /// </summary>
        private const string Columns = "IdEntity, IdBranchOffice, BranchOfficeName, RutBranchOffice, FictionalRut, EffectiveDateStart, " +
            "EffectiveDateEnd, IdEntityType, BusinessName, Alias, PhoneNumber, CommercialBusiness, Address, SecondAddress, PostalCode, " +
            "IdCoreCountry, IdCoreRegion, IdCoreProvince, IdCoreDistrict, FaxNumber, Personality, Nacionality, IdUserCreator, IdUserEditor";

        /// <summary>
        /// Readonly, so an instance keeps one write mode for its whole life; the parameterless
        /// constructor leaves it false, giving plain runs without a transaction.
        /// </summary>
        private readonly bool transactionScopeEnabled;

        public Entity()
        {
        }

        /// <summary>
        /// With transactionScopeEnabled the writes run inside a transaction.
        /// </summary>
        public Entity(bool transactionScopeEnabled)
        {
            this.transactionScopeEnabled = transactionScopeEnabled;
        }

        /// <summary>
        /// Every entity with its entity type's name as EntityType.
        /// </summary>
        public DataTable SelectAll()
        {
            // The LEFT JOIN keeps an entity whose type is unset or has no matching row, with a
            // null EntityType.
            return Query("SELECT e.IdEntity, e.IdEntityType, e.RutBranchOffice, e.FictionalRut, e.BusinessName, e.Alias, e.BranchOfficeName, " +
                "e.PhoneNumber, e.CommercialBusiness, e.Address, e.EffectiveDateStart, e.EffectiveDateEnd, e.Personality, e.Nacionality, " +
                "e.CreatedAt, t.Name AS EntityType " +
                "FROM coreentity e LEFT JOIN coreentitytype t ON t.IdEntityType = e.IdEntityType ORDER BY e.BusinessName");
        }

        public DataTable SelectAllFormatExcel()
        {
            // Column aliases become the sheet headers and TableName the sheet name in
            // CreateExcelFromDs; the dates are exported as stored.
            DataTable dt = Query("SELECT t.Name AS \"Tipo\", e.RutBranchOffice AS \"RUT\", e.BusinessName AS \"Razón social\", e.Alias AS \"Alias\", " +
                "e.BranchOfficeName AS \"Sucursal\", e.Personality AS \"Personalidad\", e.Nacionality AS \"Nacionalidad\", " +
                "e.EffectiveDateStart AS \"Inicio\", e.EffectiveDateEnd AS \"Término\" " +
                "FROM coreentity e LEFT JOIN coreentitytype t ON t.IdEntityType = e.IdEntityType ORDER BY e.BusinessName");
            if (dt != null)
                dt.TableName = "Entidades";
            return dt;
        }

        public CoreEntity SelectOne(string id)
        {
            return ToEntity(Query("SELECT " + Columns + " FROM coreentity WHERE IdEntity = @p0", id));
        }

        public CoreEntity Insert(CoreEntity entity)
        {
            // ToEntity runs inside the lambda, so a mapping error is caught into Result as well,
            // and in transaction mode it also rolls back the insert. IdUserCreator is written only
            // here.
            return Write(() => ToEntity(dba.ExecuteDataTable("INSERT INTO coreentity (IdBranchOffice, BranchOfficeName, RutBranchOffice, " +
                "FictionalRut, EffectiveDateStart, EffectiveDateEnd, IdEntityType, BusinessName, Alias, PhoneNumber, CommercialBusiness, " +
                "Address, SecondAddress, PostalCode, IdCoreCountry, IdCoreRegion, IdCoreProvince, IdCoreDistrict, FaxNumber, Personality, " +
                "Nacionality, IdUserCreator) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, " +
                "@p16, @p17, @p18, @p19, @p20, @p21) RETURNING " + Columns,
                entity.IdBranchOffice, entity.BranchOfficeName, entity.RutBranchOffice, entity.FictionalRut, entity.EffectiveDateStart,
                entity.EffectiveDateEnd, entity.IdEntityType, entity.BusinessName, entity.Alias, entity.PhoneNumber, entity.CommercialBusiness,
                entity.Address, entity.SecondAddress, entity.PostalCode, entity.IdCoreCountry, entity.IdCoreRegion, entity.IdCoreProvince,
                entity.IdCoreDistrict, entity.FaxNumber, entity.Personality, entity.Nacionality, entity.IdUserCreator)));
        }

        /// <summary>
        /// Updates every field but the creator, and stamps UpdatedAt.
        /// </summary>
        public bool Update(CoreEntity entity)
        {
            return Write(() =>
            {
                // @p0 is IdEntity and @p22 IdUserEditor; an id with no row changes nothing and
                // still returns true.
                dba.ExecuteNonQuery("UPDATE coreentity SET IdBranchOffice = @p1, BranchOfficeName = @p2, RutBranchOffice = @p3, " +
                    "FictionalRut = @p4, EffectiveDateStart = @p5, EffectiveDateEnd = @p6, IdEntityType = @p7, BusinessName = @p8, " +
                    "Alias = @p9, PhoneNumber = @p10, CommercialBusiness = @p11, Address = @p12, SecondAddress = @p13, PostalCode = @p14, " +
                    "IdCoreCountry = @p15, IdCoreRegion = @p16, IdCoreProvince = @p17, IdCoreDistrict = @p18, FaxNumber = @p19, " +
                    "Personality = @p20, Nacionality = @p21, IdUserEditor = @p22, UpdatedAt = now() WHERE IdEntity = @p0",
                    entity.IdEntity, entity.IdBranchOffice, entity.BranchOfficeName, entity.RutBranchOffice, entity.FictionalRut,
                    entity.EffectiveDateStart, entity.EffectiveDateEnd, entity.IdEntityType, entity.BusinessName, entity.Alias,
                    entity.PhoneNumber, entity.CommercialBusiness, entity.Address, entity.SecondAddress, entity.PostalCode,
                    entity.IdCoreCountry, entity.IdCoreRegion, entity.IdCoreProvince, entity.IdCoreDistrict, entity.FaxNumber,
                    entity.Personality, entity.Nacionality, entity.IdUserEditor);
                return true;
            });
        }

        public bool Delete(string id)
        {
            return Write(() =>
            {
                dba.ExecuteNonQuery("DELETE FROM coreentity WHERE IdEntity = @p0", id);
                return true;
            });
        }

        /// <summary>
        /// Runs a write, inside a transaction when transactionScopeEnabled; failures go to Result.
        /// </summary>
        private T Write<T>(Func<T> operation)
        {
            // Both paths end in Run, so each write resets Result and turns an exception into
            // default(T): null for Insert, false for Update and Delete. With the flag set, a
            // failed DELETE is rolled back before false is returned.
            return transactionScopeEnabled ? RunInTransaction(operation) : Run(operation);
        }

        /// <summary>
        /// Only the first row is used. Text columns go through "as string", so DBNull becomes null,
        /// null dates become default(DateTime) and a null PostalCode stays null. A DBNull
        /// FictionalRut makes Convert.ToBoolean throw; that reaches the caller of SelectOne but
        /// lands in Result for Insert.
        /// </summary>
        private static CoreEntity ToEntity(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
                return null;
            DataRow row = dt.Rows[0];
            return new CoreEntity
            {
                IdEntity = row["IdEntity"] as string,
                IdBranchOffice = row["IdBranchOffice"] as string,
                BranchOfficeName = row["BranchOfficeName"] as string,
                RutBranchOffice = row["RutBranchOffice"] as string,
                FictionalRut = Convert.ToBoolean(row["FictionalRut"]),
                EffectiveDateStart = row["EffectiveDateStart"] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(row["EffectiveDateStart"]),
                EffectiveDateEnd = row["EffectiveDateEnd"] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(row["EffectiveDateEnd"]),
                IdEntityType = row["IdEntityType"] as string,
                BusinessName = row["BusinessName"] as string,
                Alias = row["Alias"] as string,
                PhoneNumber = row["PhoneNumber"] as string,
                CommercialBusiness = row["CommercialBusiness"] as string,
                Address = row["Address"] as string,
                SecondAddress = row["SecondAddress"] as string,
                PostalCode = row["PostalCode"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["PostalCode"]),
                IdCoreCountry = row["IdCoreCountry"] as string,
                IdCoreRegion = row["IdCoreRegion"] as string,
                IdCoreProvince = row["IdCoreProvince"] as string,
                IdCoreDistrict = row["IdCoreDistrict"] as string,
                FaxNumber = row["FaxNumber"] as string,
                Personality = row["Personality"] as string,
                Nacionality = row["Nacionality"] as string,
                IdUserCreator = row["IdUserCreator"] as string,
                IdUserEditor = row["IdUserEditor"] as string
            };
        }
    }
}
