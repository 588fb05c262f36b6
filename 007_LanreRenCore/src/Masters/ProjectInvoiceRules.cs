/*
 * Checks that an invoice linked to a project names the right counterparty. A blank project code
 * skips every check. Purchases are checked only when they look like subcontractor certificates,
 * and then the party must be a registered subcontractor. Sales must name the project's customer,
 * and any payer must be that same customer. Directions other than Purchase and Sales pass.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>Enforces optional project ↔ invoice counterparty alignment when both are set.</summary>
public static class ProjectInvoiceRules
{
    /// <summary>
    /// Passes an empty party list, so a purchase certificate on a project with no
    /// SubcontractorPartyId always fails the hasSubcontractor check.
    /// </summary>
    public static Result Validate(
        Project project,
        string projectCode,
        string direction,
        Guid partyId,
        Guid? payerPartyId,
        decimal workCertified,
        string? certificateNumber)
        => Validate(project, projectCode, direction, partyId, payerPartyId, workCertified, certificateNumber, Array.Empty<ProjectParty>());

    public static Result Validate(
        Project project,
        string projectCode,
        string direction,
        Guid partyId,
        Guid? payerPartyId,
        decimal workCertified,
        string? certificateNumber,
        IReadOnlyList<ProjectParty> projectParties)
    {
        // With no project code nothing is checked, even if a project is supplied.
        if (string.IsNullOrWhiteSpace(projectCode))
            return Result.Ok();

        if (project is null)
            return Result.Fail("VALIDATION", "رمز المشروع غير موجود في الدفاتر.");

        // Only the input code is trimmed before the case-insensitive comparison.
        if (!string.Equals(project.Code, projectCode.Trim(), StringComparison.OrdinalIgnoreCase))
            return Result.Fail("VALIDATION", "المشروع المحدّد غير صحيح.");

        if (string.Equals(direction, "Purchase", StringComparison.OrdinalIgnoreCase))
        {
            // E.g. zero certified work and a blank certificate number make this an ordinary
            // purchase, which is accepted.
            var isSubcontractorCertificate = workCertified > 0m || !string.IsNullOrWhiteSpace(certificateNumber);
            if (!isSubcontractorCertificate)
                return Result.Ok();

            // Without a subcontractor on the project itself, a party-list entry with the exact
            // role "Subcontractor" that is not "Closed" is required.
            if (project.SubcontractorPartyId is null || project.SubcontractorPartyId == Guid.Empty)
            {
                var hasSubcontractor = projectParties.Any(x =>
                    x.ProjectId == project.Id
                    && x.Role == "Subcontractor"
                    && x.Status != "Closed");
                if (!hasSubcontractor)
                    return Result.Fail("VALIDATION", "لا يمكن إصدار مستخلص مقاول باطن لمشروع بلا مقاول مسجّل.");
            }

            // Whether partyId qualifies is decided by ProjectPartyRules.IsRegisteredSubcontractor
            // using the same party list.
            var matchesSubcontractor = ProjectPartyRules.IsRegisteredSubcontractor(project, partyId, projectParties);

            if (!matchesSubcontractor)
                return Result.Fail("VALIDATION", "مستخلص مقاول الباطن يجب أن يكون باسم أحد مقاولي الباطن المسجّلين على المشروع.");

            return Result.Ok();
        }

        if (!string.Equals(direction, "Sales", StringComparison.OrdinalIgnoreCase))
            return Result.Ok();

        // This flag only chooses the message wording; every sale needs a registered customer.
        var salesDocRequiringClient = workCertified > 0m || !string.IsNullOrWhiteSpace(certificateNumber);
        if (project.CustomerPartyId is null || project.CustomerPartyId == Guid.Empty)
            return Result.Fail("VALIDATION", salesDocRequiringClient
                ? "لا يمكن إصدار مستخلص لمشروع بلا عميل مسجّل."
                : "لا يمكن إصدار فاتورة مبيعات لمشروع بلا عميل مسجّل.");

        if (partyId != project.CustomerPartyId.Value)
            return Result.Fail("VALIDATION", salesDocRequiringClient
                ? "المستخلص يجب أن يكون باسم عميل المشروع فقط."
                : "فاتورة المبيعات يجب أن تكون باسم عميل المشروع فقط.");

        // A null or empty payer is accepted. Otherwise the payer must equal the customer, which
        // partyId already matches at this point.
        if (payerPartyId is not null
            && payerPartyId.Value != Guid.Empty
            && payerPartyId.Value != project.CustomerPartyId.Value)
            return Result.Fail("VALIDATION", "الدافع يجب أن يكون عميل المشروع أو نفس المفوتر.");

        return Result.Ok();
    }
}
