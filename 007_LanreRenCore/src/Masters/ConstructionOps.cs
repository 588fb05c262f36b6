/*
 * Provides construction-contract arithmetic and checks for projects: deciding whether an industry
 * code counts as construction, pricing bill-of-quantities lines, applying approved change orders,
 * and building, validating and posting progress certificates onto commercial invoices. A
 * CertificatePreview is built by BuildCertificate or BuildRetentionRelease. It is checked by
 * ValidateCertificatePosting and, for final certificates, ValidateFinalCertificate.
 * ApplyCertificateToInvoice and ApplyCertificateTotalsToInvoice then copy its figures onto an
 * invoice. BOQ billing is separate: BuildBoqCertificateLines proposes per-node quantities,
 * SumBoqLines totals them, and ApplyWbsBilling commits them into the WBS nodes. All methods are
 * static, and the only objects they change are the ones passed in.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Commercial;
using LanreRen.Core.Construction;

namespace LanreRen.Core.Masters;

public static class ConstructionOps
{
    /// <summary>
    /// The checks are layered: an explicit exclusion, then the fleet and umbrella lists, then the
    /// resolved node and its parent, then the grandparent. The exclusion runs first, so it wins
    /// even if that code also appears in the fleet lists.
    /// </summary>
    public static bool IsConstructionActivity(string? industryCode)
    {
        if (string.Equals(ActivityTaxonomy.Normalize(industryCode), "engineering_consulting", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (ConstructionActivityFleet.IsFleetActivity(industryCode) || ConstructionActivityFleet.IsUmbrellaActivity(industryCode))
        {
            return true;
        }

        var node = ActivityTaxonomy.Resolve(industryCode);
        if (string.Equals(node.Code, "construction", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Code, "contractor", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Parent, "construction", StringComparison.OrdinalIgnoreCase)
            || string.Equals(node.Parent, "general_contracting", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Only the node's parent is resolved. The search stops at the grandparent, so deeper
        // descendants of construction match only through the earlier checks.
        if (!string.IsNullOrWhiteSpace(node.Parent))
        {
            var parent = ActivityTaxonomy.Resolve(node.Parent);
            return string.Equals(parent.Parent, "general_contracting", StringComparison.OrdinalIgnoreCase)
                || string.Equals(parent.Parent, "construction", StringComparison.OrdinalIgnoreCase)
                || string.Equals(parent.Code, "general_contracting", StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    /// <summary>
    /// Rounds to four decimals away from zero. For example, 3 × 1.23335 = 3.70005 becomes 3.7001.
    /// </summary>
    public static decimal BoqLineValue(decimal quantity, decimal unitRate)
        => decimal.Round(quantity * unitRate, 4, MidpointRounding.AwayFromZero);

    public static void SyncBoqPlannedCost(ProjectWbsNode node)
    {
        // If either quantity or rate is zero or negative, PlannedCost is left as it was, so costs
        // entered directly on unpriced nodes are kept.
        if (node.Quantity > 0 && node.UnitRate > 0)
        {
            node.PlannedCost = BoqLineValue(node.Quantity, node.UnitRate);
        }
    }

    /// <summary>Applies an approved change order to contract value and optional schedule.</summary>
    public static Result ApplyApprovedChangeOrder(Project project, ProjectChangeOrder change)
    {
        // The status match ignores case. Any other status returns a failure without touching the
        // project.
        if (!string.Equals(change.Status, "Approved", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("VALIDATION", "Only approved change orders update the contract.");
        }

        // The cost impact builds on the revised budget once it is positive, so successive change
        // orders accumulate. Results are floored at zero: budget 1000, no revision, impact −1200
        // gives 0.
        var baseline = project.RevisedBudget > 0 ? project.RevisedBudget : project.BudgetAmount;
        project.RevisedBudget = Math.Max(0, baseline + change.CostImpact);
        project.ContractValue = Math.Max(0, project.ContractValue + change.RevenueImpact);

        // The end date moves only when the project has one. A negative day count pulls it earlier.
        if (change.ScheduleDaysImpact != 0 && project.EndDate is { } end)
        {
            project.EndDate = end.AddDays(change.ScheduleDaysImpact);
        }

        return Result.Ok();
    }

    /// <summary>Preview a progress certificate before posting a commercial invoice.</summary>
    public static CertificatePreview BuildCertificate(
        Project project,
        decimal previousCertified,
        decimal thisPeriodWork,
        decimal advanceRecovery)
    {
        // When contract value is not positive, the revised budget is used instead. The two
        // validators apply the same fallback.
        var contract = project.ContractValue > 0 ? project.ContractValue : project.RevisedBudget;
        var cumulative = Math.Max(0, previousCertified + thisPeriodWork);
        // The percentage is clamped to 0–100 for the arithmetic, while the preview reports the
        // unclamped RetentionPercent.
        var retentionRate = Math.Clamp(project.RetentionPercent, 0m, 100m) / 100m;
        var retentionThisPeriod = decimal.Round(thisPeriodWork * retentionRate, 4, MidpointRounding.AwayFromZero);
        var retentionCumulative = decimal.Round(cumulative * retentionRate, 4, MidpointRounding.AwayFromZero);
        // The recovery is clamped between zero and the project's advance. Example: work 10000 at
        // 5% retention withholds 500. A 2000 request against an advance of 1500 recovers 1500, so
        // net is 8000.
        var advance = Math.Clamp(advanceRecovery, 0m, Math.Max(0, project.AdvanceAmount));
        // Net can come out negative when retention plus recovery exceed the period's work.
        // ValidateCertificatePosting rejects that case.
        var net = decimal.Round(thisPeriodWork - retentionThisPeriod - advance, 4, MidpointRounding.AwayFromZero);
        var remaining = Math.Max(0, contract - cumulative);

        return new CertificatePreview(
            project.Code,
            contract,
            project.RetentionPercent,
            project.AdvanceAmount,
            previousCertified,
            thisPeriodWork,
            cumulative,
            retentionThisPeriod,
            retentionCumulative,
            advance,
            net,
            remaining);
    }

    public static Result ValidateCertificatePosting(
        Project project,
        CertificatePreview preview,
        string? certificateType = null)
    {
        // Checks run in this order: negative work, negative net, the retention-release bypass,
        // then the contract cap.
        if (preview.ThisPeriodWork < 0)
        {
            return Result.Fail("VALIDATION", "أعمال الفترة لا يمكن أن تكون سالبة.");
        }

        if (preview.NetPayable < 0)
        {
            return Result.Fail("VALIDATION", "صافي المستخلص لا يمكن أن يكون سالباً.");
        }

        // Retention-release certificates carry no new work — they release the already
        // withheld retention. Only work-bearing certificates must stay within contract value.
        if (IsRetentionRelease(certificateType))
        {
            return Result.Ok();
        }

        var contract = project.ContractValue > 0 ? project.ContractValue : project.RevisedBudget;
        // A non-positive contract skips the cap entirely. Otherwise cumulative work may exceed the
        // contract by at most 0.0001.
        if (contract > 0 && preview.CumulativeWork > contract + 0.0001m)
        {
            return Result.Fail(
                "VALIDATION",
                $"تراكم الأعمال المعتمد ({preview.CumulativeWork:0.##}) يتجاوز قيمة العقد ({contract:0.##}).");
        }

        return Result.Ok();
    }

    public static void ApplyCertificateToInvoice(CommercialInvoice invoice, CertificatePreview preview)
    {
        // A generated number depends only on the project code and the current UTC date. An
        // existing number is kept, with whitespace trimmed.
        invoice.CertificateNumber = string.IsNullOrWhiteSpace(invoice.CertificateNumber)
            ? $"IPC-{preview.ProjectCode}-{DateTimeOffset.UtcNow:yyyyMMdd}"
            : invoice.CertificateNumber.Trim();
        invoice.WorkCertified = preview.ThisPeriodWork;
        invoice.CumulativeWorkCertified = preview.CumulativeWork;
        invoice.RetentionWithheld = preview.RetentionThisPeriod;
        invoice.AdvanceRecovered = preview.AdvanceRecovery;

        // ExternalReference falls back to the certificate number only when it is blank.
        if (string.IsNullOrWhiteSpace(invoice.ExternalReference))
        {
            invoice.ExternalReference = invoice.CertificateNumber;
        }

        // The audit line is appended rather than replacing earlier text, so each call adds another
        // line to InternalNotes.
        var audit = $"مستخلص · معتمد سابق {preview.PreviousCertified:0.##} · فترة {preview.ThisPeriodWork:0.##} · احتجاز {preview.RetentionThisPeriod:0.##} · استرداد مقدمة {preview.AdvanceRecovery:0.##} · صافي {preview.NetPayable:0.##}";
        invoice.InternalNotes = string.IsNullOrWhiteSpace(invoice.InternalNotes)
            ? audit
            : invoice.InternalNotes + "\n" + audit;
    }

    /// <summary>
    /// For retention releases, BuildRetentionRelease stores release amounts in PreviousCertified,
    /// ThisPeriodWork and CumulativeWork instead of work values.
    /// </summary>
    public sealed record CertificatePreview(
        string ProjectCode,
        decimal ContractValue,
        decimal RetentionPercent,
        decimal AdvanceAmount,
        decimal PreviousCertified,
        decimal ThisPeriodWork,
        decimal CumulativeWork,
        decimal RetentionThisPeriod,
        decimal RetentionCumulative,
        decimal AdvanceRecovery,
        decimal NetPayable,
        decimal RemainingContract);

    /// <summary>One BOQ billable line on an IPC (التناسق: bill by WBS node, not flat sales lines).</summary>
    public sealed record BoqCertificateLine(
        Guid WbsNodeId,
        string Code,
        string Name,
        decimal PreviousQty,
        decimal ThisPeriodQty,
        decimal UnitRate,
        decimal Amount);

    /// <summary>
    /// Replaces commercial invoice money totals with the certificate net payable amount.
    /// Progress/retention certificates are cash requests — not full sales-invoice totals.
    /// </summary>
    public static void ApplyCertificateTotalsToInvoice(CommercialInvoice invoice, CertificatePreview preview)
    {
        // Retention releases are priced from the released amount. RetentionReleased takes priority
        // over the preview's net, and nothing changes when neither is positive.
        if (IsRetentionRelease(invoice.CertificateType))
        {
            // A retention release bills the released retention, which can equal the
            // invoice's entire gross (no new work retained); never zero it out in that case.
            var released = invoice.RetentionReleased > 0 ? invoice.RetentionReleased : preview.NetPayable;
            if (released <= 0)
            {
                return;
            }

            var gross = released;
            // The tax ratio is read from the invoice's current tax and Subtotal before TaxAmount
            // is overwritten. Subtotal 1000 and tax 150 give 0.15, so a 500 release gets tax 75
            // and a total of 575.
            var taxRatio = invoice.Subtotal > 0 ? invoice.TaxAmount / invoice.Subtotal : 0m;
            invoice.TaxAmount = decimal.Round(gross * taxRatio, 4, MidpointRounding.AwayFromZero);
            invoice.Total = gross + invoice.TaxAmount;
            invoice.RoundedTotal = decimal.Round(invoice.Total, 2, MidpointRounding.AwayFromZero);
            invoice.OutstandingAmount = Math.Max(0m, invoice.RoundedTotal - invoice.PaidAmount);
            invoice.InWords = AmountInWords.Format(invoice.RoundedTotal, invoice.Currency, "ar");
            return;
        }

        // Nothing is rewritten when there is no positive work or a negative net, so the invoice
        // keeps its original totals in those cases.
        if (preview.ThisPeriodWork <= 0 || preview.NetPayable < 0)
        {
            return;
        }

        // The pre-tax base includes discount, freight and other charges. If that base is not
        // positive, period work is used so the ratio stays defined.
        var subBeforeTax = invoice.Subtotal - invoice.DiscountAmount + invoice.FreightAmount + invoice.OtherCharges;
        if (subBeforeTax <= 0)
        {
            subBeforeTax = preview.ThisPeriodWork;
        }

        // The invoice's effective tax rate is applied to net payable, so retention and advance
        // deductions reduce tax proportionally. Example: base 10000 with tax 1500 gives 0.15, and
        // a net of 8000 becomes tax 1200, total 9200.
        var taxRateOnWork = subBeforeTax > 0 ? invoice.TaxAmount / subBeforeTax : 0m;
        var certifiedTax = decimal.Round(Math.Max(0, preview.NetPayable) * taxRateOnWork, 4, MidpointRounding.AwayFromZero);
        invoice.TaxAmount = certifiedTax;
        invoice.Total = preview.NetPayable + certifiedTax;
        invoice.RoundedTotal = decimal.Round(invoice.Total, 2, MidpointRounding.AwayFromZero);
        // The outstanding amount is floored at zero, so an overpaid invoice shows 0 rather than a
        // negative balance.
        invoice.OutstandingAmount = Math.Max(0m, invoice.RoundedTotal - invoice.PaidAmount);
        invoice.InWords = AmountInWords.Format(invoice.RoundedTotal, invoice.Currency, "ar");
    }

    public static IReadOnlyList<BoqCertificateLine> BuildBoqCertificateLines(
        IReadOnlyList<ProjectWbsNode> nodes,
        IReadOnlyDictionary<Guid, decimal>? thisPeriodByNode = null)
    {
        var lines = new List<BoqCertificateLine>();
        // Nodes without a positive quantity and rate are never billed.
        var priced = nodes.Where(n => n.Quantity > 0 && n.UnitRate > 0);
        foreach (var node in priced)
        {
            decimal qty;
            // A requested quantity overrides the default, and a negative request becomes zero and
            // is skipped. Nodes missing from the dictionary fall back to measured minus billed.
            if (thisPeriodByNode is not null && thisPeriodByNode.TryGetValue(node.Id, out var requested))
            {
                qty = Math.Max(0m, requested);
            }
            else
            {
                // Default billable qty = measured but not yet billed.
                qty = Math.Max(0m, node.MeasuredQty - node.BilledQty);
            }

            if (qty <= 0)
            {
                continue;
            }

            if (node.Quantity > 0)
            {
                // The quantity is capped at what remains unbilled. Quantity 100, billed 90 and a
                // request of 15 yields 10.
                qty = Math.Min(qty, Math.Max(0m, node.Quantity - node.BilledQty));
            }

            if (qty <= 0)
            {
                continue;
            }

            // PreviousQty records the node's billed quantity at build time, before ApplyWbsBilling
            // adds this period's quantity.
            lines.Add(new BoqCertificateLine(
                node.Id,
                node.Code,
                node.Name,
                node.BilledQty,
                qty,
                node.UnitRate,
                BoqLineValue(qty, node.UnitRate)));
        }

        return lines;
    }

    /// <summary>
    /// An empty sequence sums to zero.
    /// </summary>
    public static decimal SumBoqLines(IEnumerable<BoqCertificateLine> lines)
        => lines.Sum(l => l.Amount);

    /// <summary>Adds this-period qty to WBS billed qty and refreshes progress %.</summary>
    public static Result ApplyWbsBilling(
        IEnumerable<BoqCertificateLine> lines,
        IReadOnlyDictionary<Guid, ProjectWbsNode> nodes)
    {
        // Nodes are updated line by line, so a failure on a later line leaves earlier nodes
        // already incremented.
        foreach (var line in lines)
        {
            if (!nodes.TryGetValue(line.WbsNodeId, out var node))
            {
                return Result.Fail("VALIDATION", "WBS node missing for BOQ line " + line.Code + ".");
            }

            if (line.ThisPeriodQty <= 0)
            {
                continue;
            }

            // A node without a positive quantity has no cap and gets no progress update.
            var capacity = node.Quantity > 0 ? node.Quantity : decimal.MaxValue;
            if (node.BilledQty + line.ThisPeriodQty > capacity + 0.0001m)
            {
                return Result.Fail(
                    "VALIDATION",
                    $"BOQ line {line.Code} exceeds billable quantity ({node.BilledQty + line.ThisPeriodQty} > {capacity}).");
            }

            node.BilledQty += line.ThisPeriodQty;
            if (node.Quantity > 0)
            {
                // Progress is capped at 100 and rounded to two places. For example, 45 billed of
                // 60 gives 75.00.
                node.ProgressPercent = decimal.Round(
                    Math.Min(100m, node.BilledQty / node.Quantity * 100m),
                    2,
                    MidpointRounding.AwayFromZero);
            }
        }

        return Result.Ok();
    }

    public static Result ValidateFinalCertificate(Project project, CertificatePreview preview)
    {
        // A non-positive contract, after the revised-budget fallback, lets any final certificate
        // pass.
        var contract = project.ContractValue > 0 ? project.ContractValue : project.RevisedBudget;
        if (contract <= 0)
        {
            return Result.Ok();
        }

        // Final IPC must close to 100% of contract value (within rounding tolerance).
        if (Math.Abs(preview.CumulativeWork - contract) > 0.05m && preview.CumulativeWork < contract)
        {
            return Result.Fail(
                "VALIDATION",
                $"المستخلص الختامي يتطلب اكتمال الأعمال ({preview.CumulativeWork:0.##} / {contract:0.##}).");
        }

        return Result.Ok();
    }

    public static CertificatePreview BuildRetentionRelease(Project project, decimal previouslyReleased, decimal releaseAmount)
    {
        // Retention is computed from ContractValue alone, without the revised-budget fallback.
        // Contract 200000 at 5% gives 10000. With 4000 already released, a request for 8000 is
        // clamped to 6000.
        var contractRetention = project.RetentionPercent > 0
            ? decimal.Round(project.ContractValue * project.RetentionPercent / 100m, 4, MidpointRounding.AwayFromZero)
            : 0m;
        var outstanding = Math.Max(0m, contractRetention - previouslyReleased);
        var release = Math.Clamp(releaseAmount, 0m, outstanding);
        // Remaining contract is derived from the project's ProgressPercent, not from certified
        // work.
        var remainingContract = Math.Max(0m, project.ContractValue - (project.ProgressPercent / 100m) * project.ContractValue);

        // Retention and advance recovery are zero here, so posting this preview records no
        // withholding, and net payable equals the release.
        return new CertificatePreview(
            project.Code,
            project.ContractValue,
            project.RetentionPercent,
            project.AdvanceAmount,
            previouslyReleased,
            release,
            previouslyReleased + release,
            0m,
            0m,
            0m,
            release,
            remainingContract);
    }

    /// <summary>
    /// The match ignores case and is false for null.
    /// </summary>
    public static bool IsRetentionRelease(string? certificateType)
        => string.Equals(certificateType, "RetentionRelease", StringComparison.OrdinalIgnoreCase);

    public static bool IsFinalCertificate(string? certificateType)
        => string.Equals(certificateType, "Final", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Requires the Purchase direction plus either spelling of the subcontract type, all compared
    /// ignoring case.
    /// </summary>
    public static bool IsSubcontractCertificate(string? certificateType, string? direction)
        => string.Equals(direction, "Purchase", StringComparison.OrdinalIgnoreCase)
           && (string.Equals(certificateType, "Subcontract", StringComparison.OrdinalIgnoreCase)
               || string.Equals(certificateType, "Subcontractor", StringComparison.OrdinalIgnoreCase));
}
