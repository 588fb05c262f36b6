/*
 * Holds the arithmetic and checks for interim progress certificates priced against
 * bill-of-quantities nodes. BuildLines turns drafts into priced lines, BuildTotals derives
 * retention, advance recovery and net payable, and ProgressFromData gives a completion percentage.
 * Approval runs through ValidateForApproval, then ApplyApproval, which writes billed quantity,
 * measured quantity and progress onto the node objects the caller passes in; ReverseApproval takes
 * the same line quantities back off billed quantity. CumulativeByNode and PreviouslyCertified sum
 * earlier certified certificates into the shapes BuildLines and BuildTotals take. Computed
 * quantities and amounts mostly go through four-decimal rounding, and checks report failure by
 * returning a Result with a code and message.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class IpcRules
{
    /// <summary>
    /// Slack added to each upper limit before comparing, so an overshoot of 0.0001 or less passes:
    /// against a limit of 100, 100.0001 passes and 100.0002 fails.
    /// </summary>
    public const decimal Tolerance = 0.0001m;

    public static Result ValidateTransition(string? from, string? to)
    {
        // Both sides go through IpcStatuses.Canonical, and an unchanged status returns Ok before
        // NextStates is consulted, so staying in the same status never fails.
        var current = IpcStatuses.Canonical(from);
        var next = IpcStatuses.Canonical(to);

        if (current == next) return Result.Ok();

        // Ordinal comparison means next must match an entry of NextStates(current) exactly.
        if (!IpcStatuses.NextStates(current).Contains(next, StringComparer.Ordinal))
        {
            return Result.Fail(ErrorCodes.Conflict, $"لا يمكن نقل المستخلص من «{current}» إلى «{next}».");
        }

        return Result.Ok();
    }

    public static Result<List<ProjectProgressCertificateLine>> BuildLines(
        IReadOnlyList<ProjectWbsNode> nodes,
        IReadOnlyList<IpcLineDraft> drafts,
        IReadOnlyDictionary<Guid, decimal>? previouslyCertified = null)
    {
        // ToDictionary throws if two nodes share an Id, so node ids must be unique before drafts
        // are looked up by WbsNodeId.
        var byId = nodes.ToDictionary(n => n.Id);
        var lines = new List<ProjectProgressCertificateLine>();
        // The node is marked as used before the zero-quantity skip, so a node listed twice fails
        // even if one of its drafts has zero quantity.
        var used = new HashSet<Guid>();

        foreach (var draft in drafts)
        {
            if (!byId.TryGetValue(draft.WbsNodeId, out var node))
                return Result<List<ProjectProgressCertificateLine>>.Fail(ErrorCodes.Validation,
                    "أحد بنود المستخلص لا يشير إلى بند مقايسة صالح.");

            if (!used.Add(node.Id))
                return Result<List<ProjectProgressCertificateLine>>.Fail(ErrorCodes.Validation,
                    $"البند «{node.Code}» مكرر داخل نفس المستخلص.");

            if (node.NodeKind == BoqNodeKinds.Section)
                return Result<List<ProjectProgressCertificateLine>>.Fail(ErrorCodes.Validation,
                    $"البند «{node.Code}» عنوان رئيسي ولا يُستخلص مباشرة.");

            if (draft.ThisPeriodQty < 0)
                return Result<List<ProjectProgressCertificateLine>>.Fail(ErrorCodes.Validation,
                    $"كمية البند «{node.Code}» لا يمكن أن تكون سالبة.");

            // Zero-quantity drafts produce no line but still pass every check above.
            if (draft.ThisPeriodQty == 0) continue;

            decimal previous;
            // History wins when it has an entry for the node, floored at 0; otherwise the node's
            // BilledQty is the starting point. Example: history 12 and a draft of 3 give
            // cumulative 15 whatever BilledQty holds.
            if (previouslyCertified is not null && previouslyCertified.TryGetValue(node.Id, out var fromHistory))
                previous = Math.Max(0, fromHistory);
            else
                previous = node.BilledQty;

            var cumulative = Round(previous + draft.ThisPeriodQty);
            // A contract quantity of 0 or less disables this cap. Example: Quantity 100, previous
            // 95 and this period 5.00005 round to 100.0001, which passes; 5.0002 fails.
            if (node.Quantity > 0 && cumulative > node.Quantity + IpcRules.Tolerance)
                return Result<List<ProjectProgressCertificateLine>>.Fail(ErrorCodes.Validation,
                    $"البند «{node.Code}»: الكمية التراكمية {cumulative:0.##} تتجاوز الكمية التعاقدية {node.Quantity:0.##}.");

            // Same cap against measured quantity, skipped when MeasuredQty is 0 or less.
            if (node.MeasuredQty > 0 && cumulative > node.MeasuredQty + IpcRules.Tolerance)
                return Result<List<ProjectProgressCertificateLine>>.Fail(ErrorCodes.Validation,
                    $"البند «{node.Code}»: لا يمكن استخلاص {cumulative:0.##} وقد نُفذ {node.MeasuredQty:0.##} فقط.");

            // Amount prices only this period's quantity, CumulativeAmount the running total.
            // Example: rate 50, previous 20, this period 10, contract quantity 60 give Amount 500,
            // CumulativeAmount 1500 and ProgressPercent 50.
            lines.Add(new ProjectProgressCertificateLine
            {
                Id = Guid.NewGuid(),
                WbsNodeId = node.Id,
                WbsCode = node.Code,
                Description = string.IsNullOrWhiteSpace(draft.Description) ? node.Name : draft.Description.Trim(),
                ContractQty = node.Quantity,
                PreviousQty = Round(previous),
                ThisPeriodQty = Round(draft.ThisPeriodQty),
                CumulativeQty = cumulative,
                UnitOfMeasure = node.UnitOfMeasure,
                UnitRate = node.UnitRate,
                Amount = Round(draft.ThisPeriodQty * node.UnitRate),
                CumulativeAmount = Round(cumulative * node.UnitRate),
                ProgressPercent = node.Quantity > 0 ? Clamp(cumulative / node.Quantity * 100) : 0,
                SortCode = node.SortCode
            });
        }

        var result = new List<ProjectProgressCertificateLine>();
        // Lines follow SortCode by ordinal order, ties broken by WbsCode ignoring case; only exact
        // ties on both keep draft order.
        result.AddRange(lines.OrderBy(l => l.SortCode, StringComparer.Ordinal).ThenBy(l => l.WbsCode, StringComparer.OrdinalIgnoreCase));
        return Result<List<ProjectProgressCertificateLine>>.Ok(result);
    }

    /// <summary>
    /// Sums each line's per-period Amount, not CumulativeAmount; an empty sequence yields 0.
    /// </summary>
    public static decimal PeriodValue(IEnumerable<ProjectProgressCertificateLine> lines) =>
        Round(lines.Sum(l => l.Amount));

    /// <summary>
    /// نسبة الإنجاز المحسوبة من بيانات المقايسة والمستخلصات — لا تعتمد على الحقل اليدوي في المشروع.
    /// </summary>
    public static decimal ProgressFromData(
        string? method,
        IReadOnlyList<ProjectWbsNode> nodes,
        IReadOnlyDictionary<Guid, decimal> cumulativeByNode,
        decimal contractValue,
        decimal cumulativeCertified)
    {
        // Only nodes whose kind is not Section count toward progress.
        var leaves = nodes.Where(n => n.NodeKind != BoqNodeKinds.Section).ToList();

        // Per-node completion capped at 100; a node without a positive quantity counts as 0.
        decimal Pct(ProjectWbsNode n)
        {
            var cum = CumQ(n);
            return n.Quantity > 0 ? Math.Min(100, cum / n.Quantity * 100) : 0;
        }

        // Certified history is used when it has the node, floored at 0; otherwise the node's
        // BilledQty is used as is.
        decimal CumQ(ProjectWbsNode node) =>
            cumulativeByNode.TryGetValue(node.Id, out var q) ? Math.Max(0, q) : node.BilledQty;

        switch (IpcProgressMethods.Canonical(method))
        {
            // Unweighted mean over leaves with a positive quantity: leaves at 100% and 0% give 50
            // whatever their values.
            case IpcProgressMethods.Quantity:
            {
                var withQty = leaves.Where(n => n.Quantity > 0).ToList();
                if (withQty.Count == 0) return 0;
                return Clamp(withQty.Average(Pct));
            }

            case IpcProgressMethods.Value:
            {
                // Falls back to the summed BoqRules.ContractValue of the leaves when the given
                // contract value is 0 or less.
                var total = contractValue > 0 ? contractValue : Round(leaves.Sum(BoqRules.ContractValue));
                if (total <= 0) return 0;
                return Clamp(cumulativeCertified / total * 100);
            }

            default:
            {
                // Weights each leaf's percentage by its BoqRules.ContractValue. When the leaves
                // sum to 0 or less, it uses certified value over contractValue instead.
                var bill = Round(leaves.Sum(BoqRules.ContractValue));
                if (bill <= 0)
                    return contractValue > 0
                        ? Clamp(cumulativeCertified / contractValue * 100)
                        : 0;
                // Each term already carries the ×100, so dividing by bill yields a percent.
                // Example: leaves worth 1000 at 50% and 3000 at 100% give (50000 + 300000) / 4000
                // = 87.5.
                var doneValue = leaves.Sum(n => BoqRules.ContractValue(n) * (n.Quantity > 0 ? Math.Min(100, CumQ(n) / n.Quantity * 100) : 0));
                return Clamp(doneValue / bill);
            }
        }
    }

    /// <summary>
    /// Overload that reads the terms from the project through IpcContractTerms.FromProject.
    /// </summary>
    public static IpcTotals BuildTotals(
        Project project,
        string? certificateType,
        decimal previousCertified,
        decimal thisPeriodWork,
        decimal advanceRecovered,
        decimal retentionReleased,
        decimal progressPercent) =>
        BuildTotals(IpcContractTerms.FromProject(project), certificateType, previousCertified, thisPeriodWork, advanceRecovered, retentionReleased, progressPercent);

    public static IpcTotals BuildTotals(
        IpcContractTerms terms,
        string? certificateType,
        decimal previousCertified,
        decimal thisPeriodWork,
        decimal advanceRecovered,
        decimal retentionReleased,
        decimal progressPercent)
    {
        var type = IpcTypes.Canonical(certificateType);
        var contractValue = terms.ContractValue;
        // Retention percent is clamped to 0–100 before any use.
        var retentionPercent = Math.Clamp(terms.RetentionPercent, 0, 100);

        // Cumulative work is floored at 0 even when a negative this-period adjustment would take
        // it below.
        var cumulative = Round(Math.Max(0, previousCertified + thisPeriodWork));
        // Advance and retention-release types hold no retention this period; other types hold
        // thisPeriodWork times the percent, so 200000 at 5% holds 10000.
        var retentionHeld = type is IpcTypes.Advance or IpcTypes.RetentionRelease
            ? 0m
            : Round(thisPeriodWork * retentionPercent / 100);
        // The balance is taken on the whole cumulative at today's percent, not summed from earlier
        // held amounts.
        var retentionBalance = Round(cumulative * retentionPercent / 100);
        // Recovery is clamped between 0 and the advance amount, and that upper bound is floored at
        // 0.
        var advance = Math.Clamp(advanceRecovered, 0, Math.Max(0, terms.AdvanceAmount));
        var released = Math.Max(0, retentionReleased);

        // Retention release pays only the released amount; other types pay work minus held
        // retention minus advance plus released. Example: work 200000, held 10000, advance 20000
        // and nothing released give 170000.
        var net = type == IpcTypes.RetentionRelease
            ? Round(released)
            : Round(thisPeriodWork - retentionHeld - advance + released);

        // Arguments are positional, so their order must match IpcTotals. Remaining contract value
        // is floored at 0, and the progress passed in is only clamped.
        return new IpcTotals(
            contractValue,
            Round(previousCertified),
            Round(thisPeriodWork),
            cumulative,
            retentionPercent,
            retentionHeld,
            retentionBalance,
            Round(released),
            Round(advance),
            net,
            Math.Max(0, Round(contractValue - cumulative)),
            Clamp(progressPercent));
    }

    /// <summary>
    /// Checks run in order and return the first failure; retention-release certificates return
    /// before the contract-value and advance caps.
    /// </summary>
    public static Result ValidateForApproval(Project project, ProjectProgressCertificate cert)
    {
        var type = IpcTypes.Canonical(cert.CertificateType);

        if (cert.ThisPeriodWork < 0 || cert.NetPayable < 0)
            return Result.Fail(ErrorCodes.Validation, "قيم المستخلص لا يمكن أن تكون سالبة.");

        // Types that RequiresMeasurement accepts need either lines or positive work.
        if (IpcTypes.RequiresMeasurement(type) && cert.Lines.Count == 0 && cert.ThisPeriodWork <= 0)
            return Result.Fail(ErrorCodes.Validation, "المستخلص بدون بنود منفذة أو قيمة أعمال.");

        // Period order is checked only when both ends are set.
        if (cert.PeriodFrom is { } from && cert.PeriodTo is { } to && to < from)
            return Result.Fail(ErrorCodes.Validation, "نهاية فترة المستخلص قبل بدايتها.");

        if (type == IpcTypes.RetentionRelease) return Result.Ok();

        // RevisedBudget becomes the cap when ContractValue is 0 or less; if both are 0 or less the
        // cap is skipped.
        var contractValue = project.ContractValue > 0 ? project.ContractValue : project.RevisedBudget;
        if (contractValue > 0 && cert.CumulativeWork > contractValue + IpcRules.Tolerance)
            return Result.Fail(ErrorCodes.Validation,
                $"تراكم الأعمال ({cert.CumulativeWork:0.##}) يتجاوز قيمة العقد ({contractValue:0.##}).");

        // Only this certificate's recovery is compared with the project's advance amount.
        if (cert.AdvanceRecovered > project.AdvanceAmount + IpcRules.Tolerance)
            return Result.Fail(ErrorCodes.Validation,
                $"استرداد الدفعة المقدمة ({cert.AdvanceRecovered:0.##}) يتجاوز قيمتها ({project.AdvanceAmount:0.##}).");

        return Result.Ok();
    }

    /// <summary>
    /// Writes into the node objects held by the dictionary, line by line. A failure partway returns
    /// with earlier lines' changes already applied.
    /// </summary>
    public static Result ApplyApproval(ProjectProgressCertificate cert, IReadOnlyDictionary<Guid, ProjectWbsNode> nodes)
    {
        foreach (var line in cert.Lines)
        {
            if (!nodes.TryGetValue(line.WbsNodeId, out var node))
                return Result.Fail(ErrorCodes.Validation, $"بند المقايسة «{line.WbsCode}» غير موجود.");

            var newBilled = Round(node.BilledQty + line.ThisPeriodQty);
            if (node.Quantity > 0 && newBilled > node.Quantity + IpcRules.Tolerance)
                return Result.Fail(ErrorCodes.Validation,
                    $"البند «{node.Code}»: الكمية المفوترة {newBilled:0.##} تتجاوز الكمية التعاقدية {node.Quantity:0.##}.");

            node.BilledQty = newBilled;
            // MeasuredQty is raised to at least the billed quantity, never lowered. Progress
            // follows measured quantity and is left unchanged when Quantity is 0 or less.
            if (node.MeasuredQty < newBilled) node.MeasuredQty = newBilled;
            node.ProgressPercent = node.Quantity > 0 ? Clamp(node.MeasuredQty / node.Quantity * 100) : node.ProgressPercent;
        }

        return Result.Ok();
    }

    /// <summary>
    /// Subtracts each line's ThisPeriodQty from BilledQty, floored at 0, and skips nodes not in the
    /// dictionary. MeasuredQty is not touched, so progress is recomputed from the measured figure
    /// as it stands.
    /// </summary>
    public static void ReverseApproval(ProjectProgressCertificate cert, IReadOnlyDictionary<Guid, ProjectWbsNode> nodes)
    {
        foreach (var line in cert.Lines)
        {
            if (!nodes.TryGetValue(line.WbsNodeId, out var node)) continue;
            node.BilledQty = Math.Max(0, Round(node.BilledQty - line.ThisPeriodQty));
            node.ProgressPercent = node.Quantity > 0 ? Clamp(node.MeasuredQty / node.Quantity * 100) : node.ProgressPercent;
        }
    }

    /// <summary>
    /// Fails unless the certificate counts as certified, is not linked to a different invoice, and
    /// the invoice net stays within NetPayable plus tolerance; passing the already linked invoiceId
    /// lets it pass the link check.
    /// </summary>
    public static Result ValidateInvoiceLink(ProjectProgressCertificate cert, decimal invoiceNet, Guid? invoiceId = null)
    {
        if (!IpcStatuses.CountsAsCertified(cert.Status))
            return Result.Fail(ErrorCodes.Conflict, "لا يمكن إصدار فاتورة من مستخلص غير معتمد.");

        if (cert.InvoiceId is { } existing && existing != Guid.Empty && existing != invoiceId)
            return Result.Fail(ErrorCodes.Conflict, $"المستخلص «{cert.Number}» مرتبط بفاتورة أخرى بالفعل.");

        if (invoiceNet > cert.NetPayable + IpcRules.Tolerance)
            return Result.Fail(ErrorCodes.Validation,
                $"قيمة الفاتورة ({invoiceNet:0.##}) تتجاوز صافي المستخلص ({cert.NetPayable:0.##}).");

        return Result.Ok();
    }

    /// <summary>
    /// Invoiced work is capped by RetentionReleased for retention-release certificates and by
    /// ThisPeriodWork for every other type.
    /// </summary>
    public static Result ValidateInvoiceWork(ProjectProgressCertificate cert, decimal invoiceWork)
    {
        var type = IpcTypes.Canonical(cert.CertificateType);

        if (type == IpcTypes.RetentionRelease)
        {
            if (invoiceWork > cert.RetentionReleased + IpcRules.Tolerance)
                return Result.Fail(ErrorCodes.Validation,
                    $"قيمة الفاتورة ({invoiceWork:0.##}) تتجاوز المحتجز المفرج عنه ({cert.RetentionReleased:0.##}).");
            return Result.Ok();
        }

        if (invoiceWork > cert.ThisPeriodWork + IpcRules.Tolerance)
            return Result.Fail(ErrorCodes.Validation,
                $"قيمة الفاتورة ({invoiceWork:0.##}) تتجاوز أعمال المستخلص «{cert.Number}» ({cert.ThisPeriodWork:0.##}).");

        return Result.Ok();
    }

    public static Result ValidateNoOverlap(ProjectProgressCertificate cert, IReadOnlyList<ProjectProgressCertificate> siblings)
    {
        foreach (var other in siblings)
        {
            // Skips the certificate itself and cancelled siblings. A number clash, ignoring case,
            // fails even when periods are missing.
            if (other.Id == cert.Id) continue;
            if (IpcStatuses.Canonical(other.Status) == IpcStatuses.Cancelled) continue;

            if (string.Equals(other.Number, cert.Number, StringComparison.OrdinalIgnoreCase))
                return Result.Fail(ErrorCodes.Conflict, $"رقم المستخلص «{cert.Number}» مستخدم بالفعل.");

            // Overlap is only tested when both certificates have both period ends, the same
            // canonical type and the same PartyId.
            if (cert.PeriodFrom is not { } from || cert.PeriodTo is not { } to) continue;
            if (other.PeriodFrom is not { } otherFrom || other.PeriodTo is not { } otherTo) continue;

            if (!string.Equals(IpcTypes.Canonical(other.CertificateType), IpcTypes.Canonical(cert.CertificateType), StringComparison.Ordinal))
                continue;

            if (cert.PartyId != other.PartyId) continue;

            // Closed intervals: periods that share only one boundary day overlap, so one ending on
            // day 31 and another starting on day 31 conflict.
            if (from <= otherTo && otherFrom <= to)
                return Result.Fail(ErrorCodes.Conflict,
                    $"فترة المستخلص تتداخل مع المستخلص «{other.Number}».");
        }

        return Result.Ok();
    }

    /// <summary>كمية تراكمية فعلية لكل بند من المستخلصات المعتمدة.</summary>
    public static Dictionary<Guid, decimal> CumulativeByNode(IEnumerable<ProjectProgressCertificate> certificates)
    {
        // Totals ThisPeriodQty per node across certificates that count as certified; the result
        // has the shape BuildLines and ProgressFromData take.
        var result = new Dictionary<Guid, decimal>();
        foreach (var cert in certificates.Where(c => IpcStatuses.CountsAsCertified(c.Status)))
        {
            foreach (var line in cert.Lines)
            {
                result[line.WbsNodeId] = result.TryGetValue(line.WbsNodeId, out var prev)
                    ? Round(prev + line.ThisPeriodQty)
                    : Round(line.ThisPeriodQty);
            }
        }

        return result;
    }

    /// <summary>
    /// Sums ThisPeriodWork of the other certified certificates, leaving out advance and
    /// retention-release types. With a type given, only certificates with the same DirectionOf
    /// value count; a null type counts every direction.
    /// </summary>
    public static decimal PreviouslyCertified(IEnumerable<ProjectProgressCertificate> certificates, Guid excludeId, string? certificateType = null)
    {
        var type = certificateType is null ? null : IpcTypes.Canonical(certificateType);
        return Round(certificates
            .Where(c => c.Id != excludeId)
            .Where(c => IpcStatuses.CountsAsCertified(c.Status))
            .Where(c => IpcTypes.Canonical(c.CertificateType) is not (IpcTypes.Advance or IpcTypes.RetentionRelease))
            .Where(c => type is null || IpcTypes.DirectionOf(c.CertificateType) == IpcTypes.DirectionOf(type))
            .Sum(c => c.ThisPeriodWork));
    }

    /// <summary>
    /// Four decimals, midpoint away from zero: 2.00005 becomes 2.0001 and -2.00005 becomes -2.0001.
    /// </summary>
    private static decimal Round(decimal value) => decimal.Round(value, 4, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Rounds first, then clamps to 0–100, so 100.00004 becomes 100.
    /// </summary>
    private static decimal Clamp(decimal value) => Math.Clamp(Round(value), 0, 100);
}
