/*
 * Seeds one demo audit engagement project and, when an employee exists, two timesheets against it,
 * but only for companies whose industry code is accounting_firm (compared ignoring case). Each
 * early exit returns an anonymous object with Ok set and a Reason, and success returns a Projects
 * count of 1. Reruns are guarded by looking for any project code under Prefix, and the seed needs
 * an existing customer party. All dates are relative to the supplied now, so the demo data always
 * sits around the provisioning time.
 */
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class ActivityAccountingFirmDemoPack
{
    public const string Prefix = "AF-";

    public static async Task<object> EnsureAsync(
        LanreRenDbContext db, CompanyProvisionRequest request, DateTimeOffset now, CancellationToken ct)
    {
        if (!string.Equals(request.IndustryCode, "accounting_firm", StringComparison.OrdinalIgnoreCase))
        {
            return new { Ok = true, Reason = "not_accounting_firm" };
        }

        // Any company project whose code starts with Prefix counts as already seeded, not just the
        // ENG-01 code created below, so a second call adds nothing.
        var hasProject = await db.Projects.AnyAsync(p => p.CompanyId == request.CompanyId && p.Code.StartsWith(Prefix), ct);
        if (hasProject)
        {
            return new { Ok = true, Reason = "already_seeded" };
        }

        // With no ordering, which customer gets picked is not fixed by this query; without any
        // customer the method returns before anything is added, so nothing is saved.
        var customer = await db.Parties.FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.IsCustomer, ct);
        if (customer is null)
        {
            return new { Ok = true, Reason = "missing_customer" };
        }

        var employee = await db.Employees.FirstOrDefaultAsync(e => e.CompanyId == request.CompanyId, ct);

        // The id is generated here so the timesheets below can point at the project before
        // SaveChangesAsync assigns anything.
        var projectId = Guid.NewGuid();
        db.Projects.Add(new Project
        {
            Id = projectId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = $"{Prefix}ENG-01",
            Name = "مراجعة سنوية — عميل تجريبي",
            Status = "Active",
            ProjectType = "Audit",
            ActivityCode = "accounting_firm",
            CustomerPartyId = customer.Id,
            ProgressPercent = 35m,
            ContractValue = 120_000m,
            BillingType = "TimeAndMaterial",
            StartDate = now.AddMonths(-2),
            EndDate = now.AddMonths(4),
        });

        // A company with no employees still gets the project, just with no timesheets.
        if (employee is not null)
        {
            db.ProjectTimesheets.Add(new ProjectTimesheet
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ProjectId = projectId,
                EmployeeId = employee.Id,
                WorkDate = now.AddDays(-2),
                Hours = 6.5m,
                Billable = true,
                State = "Draft",
                Notes = "مراجعة قيود Q1",
            });
            db.ProjectTimesheets.Add(new ProjectTimesheet
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                ProjectId = projectId,
                EmployeeId = employee.Id,
                WorkDate = now.AddDays(-1),
                Hours = 4m,
                Billable = true,
                State = "Approved",
                Notes = "اجتماع مجلس إدارة",
            });
        }

        // One save writes the project and its timesheets together.
        await db.SaveChangesAsync(ct);
        return new { Ok = true, Projects = 1 };
    }
}
