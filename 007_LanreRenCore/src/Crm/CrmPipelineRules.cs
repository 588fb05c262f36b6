/*
 * Applies the CRM pipeline rules for leads and opportunities. Each operation mutates the given
 * rows in place and reports success or a coded failure through Result. Conversion normalizes
 * first, so state strings are canonical before being compared. It then rejects lost rows and
 * treats rows already linked to a target as done. Normalization leaves a state as Open, Converted
 * or Lost.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Crm;

public static class CrmPipelineRules
{
    /// <summary>
    /// Title must be non-null because it is trimmed unconditionally. Blank optional fields become
    /// null, and the row stays mutated even when validation fails.
    /// </summary>
    public static Result NormalizeLead(CrmLead row)
    {
        row.Title = row.Title.Trim();
        row.Email = string.IsNullOrWhiteSpace(row.Email) ? null : row.Email.Trim();
        row.Phone = string.IsNullOrWhiteSpace(row.Phone) ? null : row.Phone.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        row.State = NormalizeState(row.State, "Converted", "Lost");
        return string.IsNullOrWhiteSpace(row.Title) ? Result.Fail("VALIDATION", "Lead title is required.") : Result.Ok();
    }

    public static Result NormalizeOpportunity(CrmOpportunity row)
    {
        row.Title = row.Title.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        row.Currency = string.IsNullOrWhiteSpace(row.Currency) ? "EGP" : row.Currency.Trim().ToUpperInvariant();
        row.State = NormalizeState(row.State, "Converted", "Lost");
        if (string.IsNullOrWhiteSpace(row.Title))
        {
            return Result.Fail("VALIDATION", "Opportunity title is required.");
        }

        // Zero is allowed; only strictly negative expected amounts fail.
        return row.ExpectedAmount < 0 ? Result.Fail("VALIDATION", "Expected amount cannot be negative.") : Result.Ok();
    }

    public static Result ConvertLead(CrmLead lead, CrmOpportunity opportunity)
    {
        var normalized = NormalizeLead(lead);
        if (!normalized.IsSuccess)
        {
            return normalized;
        }

        if (string.Equals(lead.State, "Lost", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", "Lost leads cannot be converted.");
        }

        // An already converted lead returns success without touching the opportunity, so repeating
        // the call changes nothing.
        if (lead.ConvertedOpportunityId is not null && lead.ConvertedOpportunityId != Guid.Empty)
        {
            return Result.Ok();
        }

        var opportunityResult = NormalizeOpportunity(opportunity);
        if (!opportunityResult.IsSuccess)
        {
            return opportunityResult;
        }

        opportunity.LeadId = lead.Id;
        // The lead's party is copied only when the opportunity has none of its own.
        opportunity.PartyId ??= lead.PartyId;
        if (string.IsNullOrWhiteSpace(opportunity.Title))
        {
            opportunity.Title = lead.Title;
        }

        lead.ConvertedOpportunityId = opportunity.Id;
        lead.State = "Converted";
        return Result.Ok();
    }

    /// <summary>
    /// Only a converted lead is refused; marking an already lost lead again succeeds.
    /// </summary>
    public static Result Lose(CrmLead lead)
    {
        if (string.Equals(lead.State, "Converted", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", "Converted leads cannot be marked lost.");
        }

        lead.State = "Lost";
        return Result.Ok();
    }

    public static Result Lose(CrmOpportunity opportunity)
    {
        if (string.Equals(opportunity.State, "Converted", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", "Converted opportunities cannot be marked lost.");
        }

        opportunity.State = "Lost";
        return Result.Ok();
    }

    public static Result ConvertOpportunity(CrmOpportunity opportunity, Guid partyId, Guid quoteId)
    {
        var normalized = NormalizeOpportunity(opportunity);
        if (!normalized.IsSuccess)
        {
            return normalized;
        }

        if (string.Equals(opportunity.State, "Lost", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("CONFLICT", "Lost opportunities cannot be converted.");
        }

        // Already linked to a quote: success returns before the party check, so the partyId and
        // quoteId arguments are ignored.
        if (opportunity.ConvertedQuoteId is not null && opportunity.ConvertedQuoteId != Guid.Empty)
        {
            return Result.Ok();
        }

        if (partyId == Guid.Empty)
        {
            return Result.Fail("VALIDATION", "A customer party is required to convert to a quotation.");
        }

        opportunity.PartyId = partyId;
        opportunity.ConvertedQuoteId = quoteId;
        opportunity.State = "Converted";
        return Result.Ok();
    }

    /// <summary>
    /// Matches case-insensitively against the allowed extra states and returns their canonical
    /// spelling. Anything else, null included, collapses to Open; for example "lost" gives "Lost"
    /// and "Qualified" gives "Open".
    /// </summary>
    private static string NormalizeState(string state, params string[] extra)
    {
        foreach (var candidate in extra)
        {
            if (string.Equals(state, candidate, StringComparison.OrdinalIgnoreCase))
            {
                return candidate;
            }
        }

        return "Open";
    }
}
