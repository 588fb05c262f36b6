/*
 * Seeds one company with a year of demo clinic history: one patient file, one practitioner, two
 * clinic services and, for each of twelve months, four completed appointments with billed
 * encounters, plus prescriptions, lab orders and paid sales invoices. EnsureAsync first checks
 * that the company's activity profile is a live health one. It then either deletes earlier demo
 * documents (force) or stops if any prefixed appointment already exists. The Ensure helpers create
 * the reference rows and save each one at once, while the monthly documents are only added to the
 * context and written by one SaveChangesAsync at the end. Every generated document number starts
 * with DocPrefix, and ClearAsync and the existence checks find the rows by that prefix.
 */
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Health;
using LanreRen.Core.Activity;
using LanreRen.Core.Inventory;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Twelve months of clinic activity for ability testing — one active patient file only.
/// Doc prefix HL-YD- (isolated). Company-scoped.
/// </summary>
public static class ActivityHealthYearDemoPack
{
    /// <summary>
    /// Every seeded document number, patient file number and practitioner code begins with this
    /// prefix. ClearAsync and the existence checks match on it with StartsWith, so changing it
    /// leaves rows seeded under the old value unmatched.
    /// </summary>
    public const string DocPrefix = "HL-YD-";

    /// <summary>
    /// Returns an anonymous object that is either skipped with a reason or holds the counts of
    /// documents written. reportProgress receives a percentage and a label, which climb 5, 10, 17 …
    /// 87 through the months and then 100.
    /// </summary>
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        var profile = ActivityTaxonomy.Resolve(request.IndustryCode);
        // Non-clinic activities return before any read or write, so force has no effect for them.
        if (!HealthCapability.IsLive(profile.Code, profile.Category, []))
            return new { skipped = true, reason = "Health year demo applies to clinic activities only." };

        // With force, earlier prefixed documents are deleted and the year is rebuilt. Without it,
        // a single prefixed appointment is enough to treat the company as seeded, even if other
        // document types are absent.
        if (force)
            await ClearAsync(db, request.CompanyId, ct);
        else
        {
            var exists = await db.HealthAppointments.AnyAsync(
                a => a.CompanyId == request.CompanyId && a.Number.StartsWith(DocPrefix), ct);
            if (exists)
                return new { skipped = true, reason = "Health year demo already seeded." };
        }

        reportProgress?.Invoke(5, "patient-practitioner-services");
        // Patient and practitioner are looked up by prefix before being created, and ClearAsync
        // does not remove them, so a forced re-run attaches the new year to the same patient file
        // and practitioner.
        var patient = await EnsurePatientAsync(db, request, now, ct);
        var practitioner = await EnsurePractitionerAsync(db, request, now, ct);
        // When the service code already exists, its stored name and price are used, not these
        // arguments, so encounter and invoice amounts follow the database values.
        var consult = await EnsureServiceAsync(db, request, "HL-CONSULT", "كشف عيادة", 150m, ct);
        var lab = await EnsureServiceAsync(db, request, "HL-LAB", "تحليل CBC", 80m, ct);
        // The lowest-coded product, if any, becomes the prescribed drug; when it is null,
        // prescriptions get no product link and a fallback drug name.
        var product = await db.Products.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId)
            .OrderBy(p => p.Code)
            .FirstOrDefaultAsync(ct);
        // The lowest-coded customer party receives the invoices; with no customer, no invoices are
        // created and the invoices count is 0.
        var party = await db.Parties.AsNoTracking()
            .Where(p => p.CompanyId == request.CompanyId && p.IsCustomer)
            .OrderBy(p => p.Code)
            .FirstOrDefaultAsync(ct);

        // Anchors on the first of the current month at 09:00 UTC, so the twelve months run from
        // eleven months back through the current month; for example, a June now gives July of the
        // previous year through June.
        var endMonth = new DateTimeOffset(now.Year, now.Month, 1, 9, 0, 0, TimeSpan.Zero);
        var startMonth = endMonth.AddMonths(-11);
        // Counters start at 1 and are post-incremented into document numbers, so each ends one
        // above its count, which is why the result subtracts 1.
        var aptN = 1;
        var encN = 1;
        var rxN = 1;
        var labN = 1;
        var invN = 1;

        // Per month this adds 4 appointments and 4 encounters, 2 prescriptions (i = 0, 2), 2 lab
        // orders (i = 0, 3) and 4 invoices when a customer exists; over 12 months that is 48, 48,
        // 24, 24 and 48.
        for (var m = 0; m < 12; m++)
        {
            reportProgress?.Invoke(10 + m * 7, $"شهر {m + 1}/12 — مواعيد وكشوفات...");
            var monthStart = startMonth.AddMonths(m);
            for (var i = 0; i < 4; i++)
            {
                // Slot i falls on day 5i+2 of the month at 09:00 plus i hours, giving days 2, 7,
                // 12 and 17 at 09:00, 10:00, 11:00 and 12:00. Appointments in the current month
                // can therefore lie after now.
                var apptStart = monthStart.AddDays(i * 5 + 1);
                var apptAt = apptStart.AddHours(i);
                // The appointment id is generated first so the encounter can point back at it
                // before either row is added.
                var aptId = Guid.NewGuid();
                var appt = new HealthAppointment
                {
                    Id = aptId,
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    PatientId = patient.Id,
                    PractitionerId = practitioner.Id,
                    ServiceId = consult.Id,
                    Number = $"{DocPrefix}APT-{aptN++:D4}",
                    Status = "Completed",
                    StartAt = apptAt,
                    EndAt = apptAt.AddMinutes(20),
                    CheckedInAt = apptAt.AddMinutes(-10),
                    CreatedAt = apptAt.AddDays(-1)
                };
                // The encounter starts at the consultation price; lab charges are added to it
                // further down.
                var enc = new HealthEncounter
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    PatientId = patient.Id,
                    PractitionerId = practitioner.Id,
                    AppointmentId = aptId,
                    Number = $"{DocPrefix}ENC-{encN++:D4}",
                    Status = "Billed",
                    StartedAt = apptAt,
                    ClosedAt = apptAt.AddMinutes(25),
                    ChiefComplaint = "متابعة دورية",
                    Diagnosis = "Z00.0",
                    GrossAmount = consult.Price,
                    NetAmount = consult.Price,
                    PatientShare = consult.Price,
                    CreatedAt = apptAt
                };
                enc.Lines.Add(new HealthEncounterLine
                {
                    Id = Guid.NewGuid(),
                    EncounterId = enc.Id,
                    ServiceId = consult.Id,
                    Description = consult.Name,
                    Category = "Consultation",
                    Quantity = 1,
                    UnitPrice = consult.Price,
                    GrossAmount = consult.Price,
                    NetAmount = consult.Price,
                    PatientShare = consult.Price
                });
                // The appointment and encounter reference each other by id. Both are only added to
                // the context here and are written by the single save at the end.
                appt.EncounterId = enc.Id;
                db.HealthAppointments.Add(appt);
                db.HealthEncounters.Add(enc);

                if (i % 2 == 0)
                {
                    // The prescription id is generated up front because the nested line stores it
                    // as well as being attached through Lines.
                    var rxId = Guid.NewGuid();
                    db.HealthPrescriptions.Add(new HealthPrescription
                    {
                        Id = rxId,
                        TenantId = request.TenantId,
                        CompanyId = request.CompanyId,
                        BranchId = request.BranchId,
                        PatientId = patient.Id,
                        PractitionerId = practitioner.Id,
                        EncounterId = enc.Id,
                        Number = $"{DocPrefix}RX-{rxN++:D4}",
                        Status = "Issued",
                        IssuedAt = apptAt.AddMinutes(10),
                        CreatedAt = apptAt,
                        Lines = new List<HealthPrescriptionLine>
                        {
                            new()
                            {
                                Id = Guid.NewGuid(),
                                PrescriptionId = rxId,
                                ProductId = product?.Id,
                                DrugName = product?.Name ?? "Paracetamol 500mg",
                                Quantity = 20,
                                DurationDays = 5
                            }
                        }
                    });
                }

                if (i % 3 == 0)
                {
                    var labId = Guid.NewGuid();
                    db.HealthLabOrders.Add(new HealthLabOrder
                    {
                        Id = labId,
                        TenantId = request.TenantId,
                        CompanyId = request.CompanyId,
                        BranchId = request.BranchId,
                        PatientId = patient.Id,
                        PractitionerId = practitioner.Id,
                        EncounterId = enc.Id,
                        Number = $"{DocPrefix}LAB-{labN++:D4}",
                        Status = "Verified",
                        OrderedAt = apptAt.AddMinutes(5),
                        ResultedAt = apptAt.AddHours(4),
                        VerifiedAt = apptAt.AddHours(5),
                        CreatedAt = apptAt,
                        Results = new List<HealthLabResult>
                        {
                            new()
                            {
                                Id = Guid.NewGuid(),
                                LabOrderId = labId,
                                ServiceId = lab.Id,
                                TestName = lab.Name,
                                ResultValue = "12.5",
                                Unit = "g/dL",
                                ReferenceLow = 12,
                                ReferenceHigh = 16,
                                Flag = "Normal"
                            }
                        }
                    });
                    // The lab test is billed on the same encounter, so its line and the three
                    // encounter totals must rise together. With the default prices, slots 0 and 3
                    // total 150 + 80 = 230, while slots 1 and 2 stay at 150.
                    enc.Lines.Add(new HealthEncounterLine
                    {
                        Id = Guid.NewGuid(),
                        EncounterId = enc.Id,
                        ServiceId = lab.Id,
                        Description = lab.Name,
                        Category = "Laboratory",
                        Quantity = 1,
                        UnitPrice = lab.Price,
                        GrossAmount = lab.Price,
                        NetAmount = lab.Price,
                        PatientShare = lab.Price
                    });
                    enc.GrossAmount += lab.Price;
                    enc.NetAmount += lab.Price;
                    enc.PatientShare += lab.Price;
                }

                if (party is not null)
                {
                    var invId = Guid.NewGuid();
                    // Read after the lab block so the invoice covers any lab charge as well as the
                    // consultation.
                    var amount = enc.NetAmount;
                    // Each invoice is posted and fully paid when created: the paid amount equals
                    // the total, nothing is outstanding, and the due date is 14 days after the
                    // visit.
                    var invoice = new CommercialInvoice
                    {
                        Id = invId,
                        TenantId = request.TenantId,
                        CompanyId = request.CompanyId,
                        BranchId = request.BranchId,
                        Number = $"{DocPrefix}INV-{invN++:D4}",
                        Direction = "Sales",
                        State = "Posted",
                        PartyId = party.Id,
                        InvoiceDate = apptAt,
                        DueDate = apptAt.AddDays(14),
                        Subtotal = amount,
                        Total = amount,
                        RoundedTotal = amount,
                        OutstandingAmount = 0,
                        PaidAmount = amount,
                        CreatedAt = apptAt,
                        UpdatedAt = apptAt
                    };
                    db.Invoices.Add(invoice);
                    // Links the encounter to its invoice; without a customer, the encounter is
                    // still marked Billed but has no invoice id.
                    enc.InvoiceId = invId;
                }
            }
        }

        // One save writes the whole year. If it fails, none of the monthly documents are stored,
        // while the patient, practitioner and services saved earlier remain.
        await db.SaveChangesAsync(ct);
        await OperatingActivitySeedScope.EnsureCompanyTaggedAsync(db, request, ct);
        reportProgress?.Invoke(100, "complete");
        return new
        {
            skipped = false,
            appointments = aptN - 1,
            encounters = encN - 1,
            prescriptions = rxN - 1,
            labOrders = labN - 1,
            invoices = invN - 1
        };
    }

    /// <summary>
    /// Collects appointment and encounter ids before any delete, because encounter lines carry no
    /// number and can be found only through their encounter ids. ExecuteDeleteAsync runs directly
    /// against the database without going through the change tracker.
    /// </summary>
    private static async Task ClearAsync(LanreRenDbContext db, Guid companyId, CancellationToken ct)
    {
        var apptIds = await db.HealthAppointments
            .Where(a => a.CompanyId == companyId && a.Number.StartsWith(DocPrefix))
            .Select(a => a.Id)
            .ToListAsync(ct);
        var encIds = await db.HealthEncounters
            .Where(e => e.CompanyId == companyId && e.Number.StartsWith(DocPrefix))
            .Select(e => e.Id)
            .ToListAsync(ct);

        // Only documents carrying the prefix are deleted; the patient, practitioner and services
        // are kept for reuse.
        await db.Invoices
            .Where(i => i.CompanyId == companyId && i.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        // Lab orders and prescriptions, which hold encounter ids, and encounter lines are deleted
        // before the encounters themselves; appointments go last.
        await db.HealthLabOrders
            .Where(l => l.CompanyId == companyId && l.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        await db.HealthPrescriptions
            .Where(r => r.CompanyId == companyId && r.Number.StartsWith(DocPrefix))
            .ExecuteDeleteAsync(ct);
        await db.HealthEncounterLines.Where(l => encIds.Contains(l.EncounterId)).ExecuteDeleteAsync(ct);
        await db.HealthEncounters.Where(e => encIds.Contains(e.Id)).ExecuteDeleteAsync(ct);
        await db.HealthAppointments.Where(a => apptIds.Contains(a.Id)).ExecuteDeleteAsync(ct);
    }

    private static async Task<Patient> EnsurePatientAsync(LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now, CancellationToken ct)
    {
        // Matches any patient in the company whose file number starts with the prefix, not only
        // P-001. A new row is saved at once so it exists in the database before documents
        // reference it.
        var existing = await db.Patients.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.FileNumber.StartsWith(DocPrefix), ct);
        if (existing is not null) return existing;
        var row = new Patient
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            FileNumber = $"{DocPrefix}P-001",
            Name = "مريض سنة تجريبية",
            Gender = "Male",
            Status = "Active",
            CreatedAt = now
        };
        db.Patients.Add(row);
        await db.SaveChangesAsync(ct);
        return row;
    }

    private static async Task<HealthPractitioner> EnsurePractitionerAsync(LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now, CancellationToken ct)
    {
        // Reuses any practitioner whose code carries the prefix; otherwise it creates DR-01 and
        // saves it immediately, like the patient.
        var existing = await db.HealthPractitioners.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.Code.StartsWith(DocPrefix), ct);
        if (existing is not null) return existing;
        var row = new HealthPractitioner
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = $"{DocPrefix}DR-01",
            Name = "د. سنة تجريبية",
            Specialty = "General",
            Status = "Active",
            CreatedAt = now
        };
        db.HealthPractitioners.Add(row);
        await db.SaveChangesAsync(ct);
        return row;
    }

    private static async Task<ClinicService> EnsureServiceAsync(LanreRenDbContext db, CompanyProvisionRequest request, string code, string name, decimal price, CancellationToken ct)
    {
        // Services are matched by exact code within the company, rather than by the prefix used
        // for the patient and practitioner.
        var existing = await db.ClinicServices.FirstOrDefaultAsync(s => s.CompanyId == request.CompanyId && s.Code == code, ct);
        if (existing is not null) return existing;
        var row = new ClinicService
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = code,
            Name = name,
            Category = code.Contains("LAB") ? "Laboratory" : "Consultation",
            Price = price,
            VatPercent = 0,
            Status = "Active",
            CreatedAt = DateTimeOffset.UtcNow
        };
        db.ClinicServices.Add(row);
        await db.SaveChangesAsync(ct);
        return row;
    }
}
