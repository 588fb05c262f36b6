using LanreRen.BuildingBlocks;
using LanreRen.Core.Audit;
using LanreRen.Core.DocType;
using LanreRen.Core.Numbering;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// <summary>
/// The helpers the other parts share: the caller's grant check, the doc type of a delivery or an
/// invoice by direction, document numbering, audit rows and an invoice's next actions.
/// </summary>
public static partial class OperatingEndpoints
{
    /// <summary>
    /// Null when the caller's roles grant <paramref name="action"/> on <paramref name="docType"/>;
    /// 401 without a tenant or user, otherwise a JSON 403.
    /// </summary>
    private static async Task<IResult?> AuthorizeAsync(
        LanreRenDbContext db, TenantContext tenant, string docType, string action,
        PermissionEvaluator evaluator, CancellationToken ct)
    {
        if (tenant.TenantId is null || tenant.UserId is null) return Results.Unauthorized();
        var roles = await SqlAnywhereQueryCompat.RolesForUserAsync(db, tenant.UserId.Value, ct);
        var grants = await SqlAnywhereQueryCompat.FilterByGuidsAsync(
            db.PermissionGrants.AsNoTracking(), roles.Select(r => r.Id), g => g.RoleId, ct);
        return evaluator.Authorize(grants, docType, action)
            ? null
            : Results.Json(new { error = $"Not allowed: {docType} {action}." }, statusCode: StatusCodes.Status403Forbidden);
    }

    /// <summary>A purchase delivery is a goods receipt; any other direction is a sales delivery.</summary>
    private static string DeliveryDocType(string direction) =>
        direction == "Purchase" ? "purchasing.receipt" : "sales.delivery";

    private static string InvoiceDocType(string direction) =>
        direction == "Purchase" ? "purchasing.invoice" : "sales.invoice";

    /// <summary>
    /// Next number of the doc type in the company for the current UTC year, shaped by
    /// <see cref="DocumentTypeRegistry.DefaultShape"/> ("SI-2025-00001"). The counter is saved
    /// with the caller's SaveChangesAsync.
    /// </summary>
    private static async Task<string> NextNumberAsync(
        LanreRenDbContext db, Guid tenantId, Guid companyId, string docType, IClock clock, CancellationToken ct)
    {
        var year = clock.UtcNow.Year;
        var sequence = await db.NumberSequences.FirstOrDefaultAsync(
            s => s.CompanyId == companyId && s.DocType == docType && s.Year == year, ct);
        if (sequence is null)
        {
            sequence = new DocumentNumberSequence
            {
                Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId,
                DocType = docType, Year = year, LastNumber = 0
            };
            db.NumberSequences.Add(sequence);
        }
        sequence.LastNumber += 1;
        var (prefix, digits, includeYear) = DocumentTypeRegistry.DefaultShape(docType);
        var number = sequence.LastNumber.ToString().PadLeft(digits, '0');
        return includeYear ? $"{prefix}-{year}-{number}" : $"{prefix}-{number}";
    }

    /// <summary>An audit row for the caller's tenant, company, branch and user, stamped now.</summary>
    private static AuditEntry Audit(
        TenantContext tenant, string entity, string recordId, string action, string? oldValue, string? newValue) => new()
    {
        Id = Guid.NewGuid(),
        TenantId = tenant.TenantId ?? Guid.Empty,
        CompanyId = tenant.CompanyId,
        BranchId = tenant.BranchId,
        UserId = tenant.UserId,
        Entity = entity,
        RecordId = recordId,
        Action = action,
        OldValue = oldValue,
        NewValue = newValue,
        Timestamp = DateTimeOffset.UtcNow
    };

    /// <summary>
    /// The actions the invoice state machine (Draft → Submitted → Approved → Posted, with Reject
    /// and Cancel) offers next; any state may be printed.
    /// </summary>
    private static IReadOnlyList<string> InvoiceNextActions(string state) =>
        (string.IsNullOrWhiteSpace(state) ? "Draft" : state.Trim()) switch
        {
            "Draft" => ["Submit", "Cancel", "Print"],
            "Submitted" => ["Approve", "Reject", "Cancel", "Print"],
            "Approved" => ["Post", "Print"],
            _ => ["Print"]
        };
}
