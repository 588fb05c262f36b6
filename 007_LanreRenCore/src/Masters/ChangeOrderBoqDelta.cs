/*
 * Applies the BOQ line changes carried by a change order to a project's WBS nodes once the order
 * is approved. Deltas round-trip through JSON via SerializeDeltas and DeserializeDeltas.
 * ApplyApprovedRevision handles the deltas in order: it adjusts existing non-section nodes in
 * place or appends new Item nodes to the caller's list. It stops at the first validation failure,
 * and changes made by earlier deltas stay applied.
 */
using System.Text.Json;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public sealed record ChangeOrderBoqDelta(
    Guid? WbsNodeId,
    string Code,
    string Name,
    decimal QuantityDelta,
    decimal UnitRate,
    decimal CostRateDelta,
    bool AddNew);

public static class BoqRevisionRules
{
    public static string SerializeDeltas(IReadOnlyList<ChangeOrderBoqDelta> deltas) =>
        JsonSerializer.Serialize(deltas);

    public static List<ChangeOrderBoqDelta> DeserializeDeltas(string? json)
    {
        // Blank JSON and a JSON null literal both give an empty list rather than null.
        if (string.IsNullOrWhiteSpace(json)) return [];
        return JsonSerializer.Deserialize<List<ChangeOrderBoqDelta>>(json) ?? [];
    }

    public static Result ApplyApprovedRevision(
        ProjectChangeOrder change,
        IList<ProjectWbsNode> nodes,
        IReadOnlyList<ChangeOrderBoqDelta> deltas)
    {
        if (deltas.Count == 0) return Result.Ok();
        // ToDictionary throws if two nodes share an Id.
        var byId = nodes.ToDictionary(n => n.Id);
        // Codes are compared without regard to case, so a new code "a-1" clashes with an existing
        // "A-1".
        var codes = new HashSet<string>(nodes.Select(n => n.Code), StringComparer.OrdinalIgnoreCase);

        foreach (var delta in deltas)
        {
            if (!delta.AddNew && delta.WbsNodeId is not null && byId.TryGetValue(delta.WbsNodeId.Value, out var target))
            {
                if (target.NodeKind == BoqNodeKinds.Section)
                    return Result.Fail("VALIDATION", $"لا يمكن تعديل عنوان BOQ «{target.Code}» مباشرة.");

                var newQty = target.Quantity + delta.QuantityDelta;
                // The 0.0001 tolerance lets rounding noise pass. For example, quantity 10 with
                // delta -3 gives 7, which is allowed when billed is 7 but fails when billed is
                // 7.5.
                if (newQty + 0.0001m < target.BilledQty)
                    return Result.Fail("VALIDATION",
                        $"البند «{target.Code}»: الكمية الجديدة {newQty:0.##} أقل من المستخلص ({target.BilledQty:0.##}).");

                // The clamp keeps the quantity at or above the billed quantity, which absorbs any
                // shortfall allowed by the tolerance.
                target.Quantity = Math.Max(target.BilledQty, newQty);
                if (delta.UnitRate > 0) target.UnitRate = delta.UnitRate;
                if (delta.CostRateDelta != 0)
                    target.CostRate = Math.Max(0m, target.CostRate + delta.CostRateDelta);
                ConstructionOps.SyncBoqPlannedCost(target);
                continue;
            }

            // Execution reaches here when AddNew is set, the node id is null, or the id is not
            // among the nodes. A blank code becomes "VO-" plus the change number.
            var code = string.IsNullOrWhiteSpace(delta.Code) ? "VO-" + change.Number : delta.Code.Trim();
            if (codes.Contains(code))
                return Result.Fail("VALIDATION", $"كود BOQ مكرر في أمر التغيير: {code}");

            var qty = Math.Max(0m, delta.QuantityDelta);
            // Negative quantity deltas become 0, and a line with neither quantity nor a positive
            // rate is skipped without error.
            if (qty <= 0 && delta.UnitRate <= 0) continue;

            var node = new ProjectWbsNode
            {
                Id = Guid.NewGuid(),
                TenantId = change.TenantId,
                CompanyId = change.CompanyId,
                BranchId = change.BranchId,
                ProjectId = change.ProjectId,
                Code = code,
                Name = string.IsNullOrWhiteSpace(delta.Name) ? change.Title : delta.Name.Trim(),
                NodeKind = BoqNodeKinds.Item,
                Quantity = qty,
                UnitRate = Math.Max(0m, delta.UnitRate),
                CostRate = Math.Max(0m, delta.CostRateDelta),
                Status = "Open",
                ApprovedAt = DateTimeOffset.UtcNow
            };
            BoqRules.Normalize(node);
            ConstructionOps.SyncBoqPlannedCost(node);
            nodes.Add(node);
            byId[node.Id] = node;
            codes.Add(code);
        }

        return Result.Ok();
    }
}
