/*
 * Seeds one demo patient with an allergy, a practitioner and an issued prescription for a company
 * whose industry code is a dedicated pharmacy, and returns an anonymous object with either a skip
 * reason or the new ids. It runs the tenant's interaction seed first. It then links the patient to
 * a customer party, marks a warehouse and a stock product for pharmacy use, and saves the records
 * built here with one SaveChangesAsync call.
 */
using LanreRen.Core.Crm;
using LanreRen.Core.Health;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>Demo pharmacy-domain data for dedicated pharmacy domain.</summary>
public static class ActivityPharmacyDemoPack
{
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        if (!LanreRen.Core.Health.PharmacyCapability.IsDedicated(request.IndustryCode))
        {
            return new { Skipped = true, Reason = "not_pharmacy" };
        }

        // Any existing patient for the company counts as seeded, even one not made here, so a
        // repeat call returns already_seeded and adds nothing.
        if (await db.Patients.AnyAsync(p => p.CompanyId == request.CompanyId, ct))
        {
            return new { Skipped = true, Reason = "already_seeded" };
        }

        await PharmacyGlobalInteractionSeed.EnsureAsync(db, request.TenantId, now, ct);

        // Read without tracking because only the Id is used; with no customer party, PatientId
        // stays linked to nothing and PartyId is null.
        var party = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .OrderBy(p => p.Code)
            .FirstOrDefaultAsync(ct);

        var patient = new Patient
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            FileNumber = "PH-PAT-001",
            Name = "مريض صيدلية تجريبي",
            Gender = "Male",
            Phone = "01000000001",
            PartyId = party?.Id,
            Allergies = "Penicillin",
            CreatedAt = now,
            UpdatedAt = now,
        };
        db.Patients.Add(patient);
        // The patient's free-text Allergies and this row both name Penicillin, so change them
        // together.
        db.PatientAllergies.Add(new PatientAllergy
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            PatientId = patient.Id,
            Substance = "Penicillin",
            Severity = "High",
            CreatedAt = now,
        });

        var practitioner = new HealthPractitioner
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = "PH-DOC",
            Name = "طبيب صيدلية",
            Specialty = "General",
            SlotMinutes = 15,
            CommissionPercent = 0,
            CreatedAt = now,
        };
        db.HealthPractitioners.Add(practitioner);

        // This query is tracked, so the WarehouseKind change is written by the save below; with no
        // ordering, which warehouse is picked is not fixed.
        var warehouse = await db.Warehouses
            .FirstOrDefaultAsync(w => w.CompanyId == request.CompanyId, ct);
        if (warehouse is not null)
        {
            warehouse.WarehouseKind = "Pharmacy";
        }

        // Ordering by Code picks the same product each run; that tracked product gets its
        // SubCategory changed and becomes the line's ProductId.
        var product = await db.Products
            .Where(p => p.CompanyId == request.CompanyId && p.Type == "Stock")
            .OrderBy(p => p.Code)
            .FirstOrDefaultAsync(ct);
        if (product is not null)
        {
            product.SubCategory = "Medicine";
        }

        var rx = new HealthPrescription
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            PatientId = patient.Id,
            PractitionerId = practitioner.Id,
            Number = "PH-RX-001",
            Status = "Issued",
            IssuedAt = now,
            CreatedAt = now,
            UpdatedAt = now,
            Lines = new List<HealthPrescriptionLine>(),
        };
        // The line carries rx.Id and sits in rx.Lines, so adding rx inserts the line with it.
        var line = new HealthPrescriptionLine
        {
            Id = Guid.NewGuid(),
            PrescriptionId = rx.Id,
            DrugName = "Amoxicillin",
            Quantity = 20m,
            ProductId = product?.Id,
            IsControlled = false,
        };
        rx.Lines.Add(line);
        db.HealthPrescriptions.Add(rx);

        await db.SaveChangesAsync(ct);
        return new { PatientId = patient.Id, PrescriptionId = rx.Id };
    }
}
