/*
 * Brings the health module's database schema up to date, but only when a SQL Anywhere session is
 * enabled. EnsureAsync first runs SchemaUpgrader repeatedly until a pass adds no tables or
 * columns. It then walks five tables whose extra columns are listed here by name and SQL
 * definition, handing each one to SchemaBootstrapper.EnsureColumnAsync, and finally repeats the
 * upgrader loop. Each column helper checks its table with TableExistsForUpgradeAsync first and
 * skips it when the table is absent. The HealthTables list is only exposed through Tables and is
 * not read by the upgrade path here.
 */
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

public static class HealthSchemaBootstrap
{
    /// <summary>
    /// Twenty-five table names with the health_ prefix, covering patients, clinical records,
    /// insurance, pharmacy and ward data, in the order written.
    /// </summary>
    private static readonly string[] HealthTables =
    [
        "health_patients",
        "health_practitioners",
        "health_services",
        "health_appointments",
        "health_encounters",
        "health_encounter_lines",
        "health_prescriptions",
        "health_prescription_lines",
        "health_lab_orders",
        "health_lab_results",
        "health_insurance_payers",
        "health_insurance_policies",
        "health_insurance_approvals",
        "health_insurance_claims",
        "health_insurance_claim_lines",
        "health_pharmacy_dispenses",
        "health_pharmacy_dispense_lines",
        "health_narcotic_register",
        "health_pharmacy_recalls",
        "health_pharmacy_recall_lines",
        "health_pharmacy_clinical_events",
        "health_patient_allergies",
        "health_drug_interactions",
        "health_wards",
        "health_beds",
    ];

    /// <summary>
    /// Returns the same array typed as a read-only list, so every call sees the same 25 names in
    /// the same order.
    /// </summary>
    public static IReadOnlyList<string> Tables => HealthTables;

    public static async Task EnsureAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        // Under any other setup the method does nothing: no upgrader pass and no column checks
        // run.
        if (!SqlAnywhereSession.Enabled)
        {
            return;
        }

        // Runs at most five passes. A pass that reports zero added tables and zero added columns
        // ends the loop early, so a schema that is already current costs one pass. If every pass
        // keeps adding, the loop still stops after five, without error.
        for (var pass = 0; pass < 5; pass++)
        {
            var report = await SchemaUpgrader.ApplyAsync(db, cancellationToken);
            if (report.AddedTables.Count == 0 && report.AddedColumns.Count == 0)
            {
                break;
            }
        }

        // The column helpers run after the first upgrader loop so that tables it created can pass
        // their existence checks. They are called in a different order from the one they are
        // declared in.
        await EnsurePatientColumnsAsync(db, cancellationToken);
        await EnsureEncounterColumnsAsync(db, cancellationToken);
        await EnsurePolicyColumnsAsync(db, cancellationToken);
        await EnsureClaimColumnsAsync(db, cancellationToken);
        await EnsurePractitionerColumnsAsync(db, cancellationToken);

        // A second bounded loop, identical to the first, runs once the hand-listed columns have
        // been requested, and stops on the first pass that adds nothing.
        for (var pass = 0; pass < 5; pass++)
        {
            var report = await SchemaUpgrader.ApplyAsync(db, cancellationToken);
            if (report.AddedTables.Count == 0 && report.AddedColumns.Count == 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Only one column, UserId, is requested here, as a nullable char(36) like the other id columns
    /// in this file.
    /// </summary>
    private static async Task EnsurePractitionerColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "health_practitioners", cancellationToken))
        {
            return;
        }

        var columns = new (string Name, string Sql)[]
        {
            ("UserId", "char(36) NULL"),
        };

        foreach (var column in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(db, "health_practitioners", column.Name, column.Sql, cancellationToken);
        }
    }

    private static async Task EnsurePatientColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "health_patients", cancellationToken))
        {
            return;
        }

        // Every patient column is nullable, so adding it to a table that already holds rows needs
        // no default value.
        var columns = new (string Name, string Sql)[]
        {
            ("PartyId", "char(36) NULL"),
            ("LocalName", "varchar(191) NULL"),
            ("NationalId", "varchar(40) NULL"),
            ("Nationality", "varchar(64) NULL"),
            ("BloodType", "varchar(8) NULL"),
            ("Allergies", "varchar(500) NULL"),
            ("ChronicConditions", "varchar(500) NULL"),
            ("EmergencyContactName", "varchar(191) NULL"),
            ("EmergencyContactPhone", "varchar(40) NULL"),
            ("PrimaryPolicyId", "char(36) NULL"),
            ("UpdatedAt", "datetime(6) NULL"),
        };

        foreach (var column in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(db, "health_patients", column.Name, column.Sql, cancellationToken);
        }
    }

    private static async Task EnsureEncounterColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        // Unlike the other helpers, this one does not return when the first table is missing. The
        // encounter columns are skipped, but the line table is still checked on its own below.
        if (await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "health_encounters", cancellationToken))
        {
            // Money and vital-sign columns are NOT NULL DEFAULT 0, so rows that existed before a
            // column was added read as zero rather than null.
            var columns = new (string Name, string Sql)[]
            {
                ("PolicyId", "char(36) NULL"),
                ("DiagnosisCodes", "varchar(240) NULL"),
                ("TreatmentPlan", "varchar(500) NULL"),
                ("Bmi", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("OxygenSaturation", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("GrossAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("DiscountAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("PayerShare", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("PatientShare", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("VatAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("NetAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
                ("InvoiceId", "char(36) NULL"),
                ("ClaimId", "char(36) NULL"),
                ("UpdatedAt", "datetime(6) NULL"),
            };

            foreach (var column in columns)
            {
                await SchemaBootstrapper.EnsureColumnAsync(db, "health_encounters", column.Name, column.Sql, cancellationToken);
            }
        }

        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "health_encounter_lines", cancellationToken))
        {
            return;
        }

        // IsInsurable defaults to 1 and IsCovered to 0, so an existing line reads as insurable but
        // not covered until something sets it.
        var lineColumns = new (string Name, string Sql)[]
        {
            ("BillingCode", "varchar(40) NULL"),
            ("CoveragePercent", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("PayerShare", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("PatientShare", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("VatPercent", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("VatAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("NetAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("IsInsurable", "tinyint(1) NOT NULL DEFAULT 1"),
            ("IsCovered", "tinyint(1) NOT NULL DEFAULT 0"),
            ("ApprovalId", "char(36) NULL"),
            ("ExclusionReason", "varchar(64) NULL"),
        };

        foreach (var column in lineColumns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(db, "health_encounter_lines", column.Name, column.Sql, cancellationToken);
        }
    }

    private static async Task EnsurePolicyColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "health_insurance_policies", cancellationToken))
        {
            return;
        }

        // PolicyClass is the only column with a text default, so existing policies get 'Standard';
        // the amount columns default to 0.
        var columns = new (string Name, string Sql)[]
        {
            ("MemberNumber", "varchar(64) NULL"),
            ("PolicyClass", "varchar(32) NOT NULL DEFAULT 'Standard'"),
            ("CopayFixed", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("CopayPercent", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("Deductible", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("DeductibleConsumed", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("AnnualLimit", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ConsumedAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ApprovalThreshold", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ExcludedCategories", "varchar(240) NULL"),
            ("UpdatedAt", "datetime(6) NULL"),
        };

        foreach (var column in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(db, "health_insurance_policies", column.Name, column.Sql, cancellationToken);
        }
    }

    private static async Task EnsureClaimColumnsAsync(LanreRenDbContext db, CancellationToken cancellationToken)
    {
        if (!await SchemaBootstrapper.TableExistsForUpgradeAsync(db, "health_insurance_claims", cancellationToken))
        {
            return;
        }

        // ResubmissionCount is an int that starts at 0 for existing claims, and SettledAt stays
        // null until it is set.
        var columns = new (string Name, string Sql)[]
        {
            ("InvoiceId", "char(36) NULL"),
            ("DiscountAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("PatientShare", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ApprovedAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("RejectedAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("SettledAmount", "decimal(18,4) NOT NULL DEFAULT 0"),
            ("ResubmissionCount", "int NOT NULL DEFAULT 0"),
            ("RejectionReason", "varchar(500) NULL"),
            ("SettledAt", "datetime(6) NULL"),
            ("UpdatedAt", "datetime(6) NULL"),
        };

        foreach (var column in columns)
        {
            await SchemaBootstrapper.EnsureColumnAsync(db, "health_insurance_claims", column.Name, column.Sql, cancellationToken);
        }
    }
}
