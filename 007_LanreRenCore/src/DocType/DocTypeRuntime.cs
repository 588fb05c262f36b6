/*
 * Creates documents from a definition and moves them between states, reporting refusals as failed
 * Result values with a code and message instead of throwing.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.DocType;

public sealed class DocTypeRuntime
{
    public Result<BusinessDocument> Create(
        DocTypeDefinition definition,
        Guid tenantId,
        Guid companyId,
        Guid userId,
        string number,
        System.Text.Json.JsonElement payload,
        IClock clock)
    {
        // Exact, case-sensitive check: a definition whose Status is "published" or "Draft" is
        // refused with CONFLICT and no document is built.
        if (definition.Status != "Published")
        {
            return Result.Fail<BusinessDocument>("CONFLICT", "Definition is not published.");
        }

        var doc = new BusinessDocument
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            DocType = definition.Name,
            DefinitionVersion = definition.Version,
            Number = number,
            State = definition.InitialState,
            PayloadJson = payload.GetRawText(),
            CreatedAt = clock.UtcNow,
            UpdatedAt = clock.UtcNow,
            CreatedBy = userId,
        };
        return Result.Ok(doc);
    }

    public Result<BusinessDocument> Transition(DocTypeDefinition definition, BusinessDocument document, string action)
    {
        // When several transitions share a From state and action, the first in list order wins;
        // the state comparison is case-sensitive, the action comparison is not.
        var transition = definition.Transitions.FirstOrDefault(t =>
            t.From == document.State && string.Equals(t.Action, action, StringComparison.OrdinalIgnoreCase));
        if (transition is null)
        {
            return Result.Fail<BusinessDocument>("WORKFLOW", $"Action '{action}' is not allowed from state '{document.State}'.");
        }

        // Changes the passed document in place; the returned Ok wraps that same instance.
        document.State = transition.To;
        return Result.Ok(document);
    }
}
