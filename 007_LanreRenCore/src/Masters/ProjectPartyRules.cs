/*
 * Checks one project-party link before it is stored. Normalize puts role and status in canonical
 * form, sets blank text fields to null, checks amounts, percentage and dates, and ends with
 * ValidateRole against the linked party. ValidateUnique and IsRegisteredSubcontractor compare a
 * link with the other links on the same project.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Crm;

namespace LanreRen.Core.Masters;

/// <summary>
/// Canonicalizes and validates one project party link.
/// </summary>
public static class ProjectPartyRules
{
    public static Result Normalize(ProjectParty link, Party? party)
    {
        link.Role = ProjectPartyRoles.Canonical(link.Role);
        link.Status = ProjectPartyStatuses.Canonical(link.Status);
        link.TradeScope = Blank(link.TradeScope);
        link.ContractNumber = Blank(link.ContractNumber);
        link.Notes = Blank(link.Notes);

        // Checks stop at the first failure, so only one message comes back even when several
        // fields are wrong.
        if (link.ProjectId == Guid.Empty || link.PartyId == Guid.Empty) return Result.Fail("VALIDATION", "المشروع والطرف مطلوبان.");
        if (link.ContractValue < 0 || link.AdvanceAmount < 0) return Result.Fail("VALIDATION", "قيمة التعاقد والدفعة المقدمة لا يمكن أن تكون سالبة.");
        if (link.RetentionPercent < 0 || link.RetentionPercent > 100) return Result.Fail("VALIDATION", "نسبة المحتجزات يجب أن تكون بين 0 و 100.");
        // A zero contract value leaves the advance unbounded: contract 0 with advance 500 passes,
        // while contract 400 with advance 500 fails.
        if (link.AdvanceAmount > 0 && link.ContractValue > 0 && link.AdvanceAmount > link.ContractValue) return Result.Fail("VALIDATION", "الدفعة المقدمة لا يمكن أن تتجاوز قيمة التعاقد.");
        // Equal start and end dates pass, and the check applies only when both dates are set.
        if (link.StartDate is { } start && link.EndDate is { } end && end < start) return Result.Fail("VALIDATION", "تاريخ النهاية يجب أن يكون بعد تاريخ البداية.");

        return ValidateRole(link.Role, party);
    }

    /// <summary>A link may exist only for a party with the matching kind.</summary>
    public static Result ValidateRole(string role, Party? party)
    {
        if (party == null) return Result.Fail("VALIDATION", "الطرف غير موجود في الدفاتر.");
        if (role == "Customer")
        {
            if (!party.IsCustomer) return Result.Fail("VALIDATION", "دور العميل يتطلب طرفاً مسجّلاً كعميل.");
            return Result.Ok();
        }
        // A party with IsSubcontractor but not IsSupplier passes this test and then fails the
        // supplier check below, so a subcontractor must carry both flags.
        if (role == "Subcontractor" && !party.IsSubcontractor)
            return Result.Fail("VALIDATION", "دور مقاول الباطن يتطلب طرفاً مسجّلاً كمقاول باطن — فعّل الخانة في بطاقة الطرف.");
        // Every role other than Customer needs a supplier party.
        if (!party.IsSupplier) return Result.Fail("VALIDATION", "أدوار التوريد والمقاولة تتطلب طرفاً مسجّلاً كمورد.");
        return Result.Ok();
    }

    /// <summary>One link per project + party + role.</summary>
    public static Result ValidateUnique(ProjectParty candidate, IEnumerable<ProjectParty> existing)
    {
        // Skipping the candidate's own Id lets an edited link be checked against a list that still
        // holds its stored copy.
        if (existing.Any(x => x.Id != candidate.Id && x.ProjectId == candidate.ProjectId && x.PartyId == candidate.PartyId && string.Equals(x.Role, candidate.Role, StringComparison.OrdinalIgnoreCase)))
            return Result.Fail("VALIDATION", "هذا الطرف مسجّل بالفعل على المشروع بنفس الدور.");
        return Result.Ok();
    }

    /// <summary>Whether a party is the project's main subcontractor or has a
    /// subcontractor link on the project that is not closed.</summary>
    public static bool IsRegisteredSubcontractor(Project project, Guid partyId, IEnumerable<ProjectParty> projectParties)
        => (project.SubcontractorPartyId is { } main && main == partyId)
           || projectParties.Any(x => x.ProjectId == project.Id && x.PartyId == partyId && x.Role == "Subcontractor" && x.Status != "Closed");

    /// <summary>
    /// Whitespace-only text becomes null rather than an empty string, so optional fields have one
    /// empty form.
    /// </summary>
    private static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
