/*
 * Turns a sector code into starter BOQ lines, a schedule skeleton derived from those lines, and
 * new WBS nodes on a project. The lines come from ConstructionSectorOperationalDepth. ScheduleFor
 * keeps each BOQ line but renumbers it and marks the final entry as a milestone. ApplyBoqTemplate
 * adds template lines whose codes are not already in the collection, numbering them after the
 * existing nodes.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Core.Construction;

/// <summary>Seeded, sector-specific BOQ/schedule starters.</summary>
public static class ConstructionSectorTemplates
{
    public sealed record TemplateNode(string Code, string NameAr, string Unit, decimal Qty, decimal Rate, string Kind);

    /// <summary>BOQ starter lines for a sector code.</summary>
    public static IReadOnlyList<TemplateNode> BoqFor(string? sectorCode) =>
        ConstructionSectorOperationalDepth.For(sectorCode).Boq;

    /// <summary>A schedule skeleton mirroring the BOQ breakdown; the last entry is a milestone.</summary>
    public static IReadOnlyList<TemplateNode> ScheduleFor(string? sectorCode)
    {
        var boq = BoqFor(sectorCode);
        // Each item is a copy with only Code and Kind replaced. For example, three lines become
        // SCH-01, SCH-02 and SCH-03, and only SCH-03 is a Milestone. An empty BOQ gives an empty
        // list.
        return boq.Select((n, i) => n with
        {
            Code   = $"SCH-{i + 1:00}",
            Kind   = i == boq.Count - 1 ? "Milestone" : "Activity",
        }).ToList();
    }

    public static void ApplyBoqTemplate(Project project, ICollection<ProjectWbsNode> existing, IEnumerable<TemplateNode> nodes)
    {
        // Sort codes continue from the current count, so with 4 existing nodes the first added
        // node gets "005". Skipped duplicates do not use up a number.
        var seq = existing.Count;
        foreach (var node in nodes)
        {
            // Nodes added earlier in this loop are in existing too, so a code repeated within
            // nodes is added only once.
            if (existing.Any(x => string.Equals(x.Code, node.Code, StringComparison.OrdinalIgnoreCase)))
                continue;
            // A Milestone kind is stored as "Item". PlannedCost is Qty times Rate rounded to 4
            // places, for example 2.5 × 10.00003 = 25.000075, which becomes 25.0001.
            var wbs = new ProjectWbsNode
            {
                Id           = Guid.NewGuid(),
                TenantId     = project.TenantId,
                CompanyId    = project.CompanyId,
                BranchId     = project.BranchId,
                ProjectId    = project.Id,
                Code         = node.Code,
                Name         = node.NameAr,
                Quantity     = node.Qty,
                UnitRate     = node.Rate,
                UnitOfMeasure = node.Unit,
                NodeKind     = node.Kind == "Milestone" ? "Item" : node.Kind,
                SortCode     = $"{++seq:000}",
                Status       = "Open",
                PlannedCost  = decimal.Round(node.Qty * node.Rate, 4, MidpointRounding.AwayFromZero),
            };
            ConstructionOps.SyncBoqPlannedCost(wbs);
            existing.Add(wbs);
        }
    }
}
