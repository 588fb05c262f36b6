/*
 * Models a material request with its lines and totals it. MaterialRequestCalculator.Recalculate
 * accepts only a Purpose of Purchase in any letter case. It renumbers lines from 1, prices each
 * line at Quantity times EstimatedRate and sums the results into Total.
 * OrderCalculator.FillFromRequest later turns an approved request into a purchase order.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public sealed class CommercialMaterialRequest
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? PartyId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Purpose { get; set; } = "Purchase";
    public string State { get; set; } = "Draft";
    public string Currency { get; set; } = "EGP";
    public Guid? WarehouseId { get; set; }
    public DateTimeOffset RequestDate { get; set; }
    public DateTimeOffset? RequiredDate { get; set; }
    public string? Notes { get; set; }
    public decimal Total { get; set; }
    public Guid? ConvertedOrderId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public List<CommercialMaterialRequestLine> Lines { get; set; } = new();
}

public sealed class CommercialMaterialRequestLine
{
    public Guid Id { get; set; }
    public Guid RequestId { get; set; }
    public int LineNo { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal EstimatedRate { get; set; }
    public decimal LineAmount { get; set; }
}

public static class MaterialRequestCalculator
{
    public static Result Recalculate(CommercialMaterialRequest request)
    {
        if (!string.Equals(request.Purpose, "Purchase", StringComparison.OrdinalIgnoreCase))
            return Result.Fail("VALIDATION", "Only Purchase material requests are supported.");
        if (request.Lines.Count == 0)
            return Result.Fail("VALIDATION", "Material request requires at least one line.");
        // All checks run before any line is changed, so a failure leaves the request as it was.
        if (request.Lines.Any(l => l.Quantity <= 0 || l.EstimatedRate < 0))
            return Result.Fail("VALIDATION", "Line quantities and estimated rates must be valid.");
        var lineNo = 1;
        foreach (var line in request.Lines)
        {
            line.LineNo = lineNo++;
            // Example: Quantity 2.5 at rate 4.333 gives 10.8325, kept to 4 decimals with midpoints
            // rounded away from zero.
            line.LineAmount = decimal.Round(line.Quantity * line.EstimatedRate, 4, MidpointRounding.AwayFromZero);
        }
        request.Total = request.Lines.Sum(l => l.LineAmount);
        // Rewrites a case variant such as purchase to the exact value, and does so only on the
        // success path.
        request.Purpose = "Purchase";
        return Result.Ok();
    }
}
