/*
 * Brings the automotive schema up to date. It runs the general schema upgrader until a pass adds
 * nothing. Then, on SQL Anywhere or MySQL, it makes sure fourteen purchase and insurance columns
 * exist on the vehicle and rental contract tables. VerifyRequiredColumnsAsync checks the same
 * columns on any provider and reports which ones are absent.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Data.Common;
using Microsoft.Extensions.Logging;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Data;
namespace LanreRen.Infrastructure.Persistence
{
    public static class AutomotiveSchemaBootstrap
    {
        /// <summary>
        /// Each entry holds a table, a column and the definition passed to EnsureColumnAsync:
        /// eleven columns on automotive_vehicles and three on automotive_rental_contracts, all
        /// nullable.
        /// </summary>
        private static readonly (string, string, string)[] PurchaseAndInsuranceColumns = new (string, string, string)[]
        {
             ("automotive_vehicles", "SupplierPartyId", "char(36) NULL"),
             ("automotive_vehicles", "PurchaseReference", "varchar(64) NULL"),
             ("automotive_vehicles", "PurchaseReceivedAt", "datetime(6) NULL"),
             ("automotive_vehicles", "PurchaseOrderId", "char(36) NULL"),
             ("automotive_vehicles", "PurchaseDeliveryId", "char(36) NULL"),
             ("automotive_vehicles", "PurchaseInvoiceId", "char(36) NULL"),
             ("automotive_vehicles", "InsuranceInsurerPartyId", "char(36) NULL"),
             ("automotive_vehicles", "InsurancePolicyNumber", "varchar(64) NULL"),
             ("automotive_vehicles", "InsuranceEffectiveDate", "datetime(6) NULL"),
             ("automotive_vehicles", "InsuranceExpiryDate", "datetime(6) NULL"),
             ("automotive_vehicles", "InsuranceCoverageType", "varchar(32) NULL"),
             ("automotive_rental_contracts", "InsuranceInsurerPartyId", "char(36) NULL"),
             ("automotive_rental_contracts", "InsurancePolicyNumber", "varchar(64) NULL"),
             ("automotive_rental_contracts", "InsuranceExpiryDate", "datetime(6) NULL")
         };
        public static async Task EnsureAsync(LanreRenDbContext db, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Upgrade passes repeat while a pass still adds tables or columns, up to five passes;
            // if the fifth pass still adds something, the method carries on without error.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                SchemaUpgradeReport schemaUpgradeReport = (await SchemaUpgrader.ApplyAsync(db, cancellationToken));
                if (schemaUpgradeReport.AddedTables.Count == 0 && schemaUpgradeReport.AddedColumns.Count == 0)
                {
                    break;
                }
            }
            // Every other provider returns here, so the column list is applied only on SQL
            // Anywhere or MySQL.
            if (!SqlAnywhereSession.Enabled && !db.Database.IsMySql())
            {
                return;
            }
            (string table, string column, string def)[] purchaseAndInsuranceColumns = PurchaseAndInsuranceColumns;
            for (int i = 0; i < purchaseAndInsuranceColumns.Length; i++)
            {
                (string table, string column, string def) tuple = purchaseAndInsuranceColumns[i];
                await SchemaBootstrapper.EnsureColumnAsync(db, tuple.table, tuple.column, tuple.def, cancellationToken);
            }
        }
        /// <summary>
        /// Returns a table.column name, such as automotive_vehicles.PurchaseReference, for each
        /// listed column not found; an empty list means all fourteen exist. Nothing is created.
        /// </summary>
        public static async Task<IReadOnlyList<string>> VerifyRequiredColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken = default(CancellationToken))
        {
            List<string> missing = new List<string>();
            (string table, string column, string def)[] purchaseAndInsuranceColumns = PurchaseAndInsuranceColumns;
            for (int i = 0; i < purchaseAndInsuranceColumns.Length; i++)
            {
                (string table, string column, string def) tuple = purchaseAndInsuranceColumns[i];
                if (!(await SchemaBootstrapper.ColumnExistsForBootstrapAsync(db, tuple.table, tuple.column, cancellationToken)))
                {
                    missing.Add(tuple.table + "." + tuple.column);
                }
            }
            return missing;
        }
    }
}
