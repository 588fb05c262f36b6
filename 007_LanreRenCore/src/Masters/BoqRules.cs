using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>
/// قواعد المقايسة ووثيقة BOQ — وحدة نقية بلا تبعيات (Postgres/EF/HTTP).
/// عمودا EG‑2: (1) نموذج هرمي عام بثمانية مستويات مع تجميع مئوي موزون بقيمة العقد،
/// و(2) دروع التجاوز وتنبيهاته، اللذان يكتسيان دلالة كاملة بالتوريد والصرف (EG‑1س).
/// </summary>
public static class BoqRules
{
    /// <summary>
    /// Nodes at level 8 or deeper are rejected, so levels run from 0 to 7 and a hierarchy holds at
    /// most eight levels.
    /// </summary>
    public const int MaxDepth = 8;

    /// <summary>
    /// The slack used in quantity, budget and billed-versus-measured comparisons, so rounding at
    /// four decimals does not trip a check by a hair.
    /// </summary>
    public const decimal Tolerance = 0.0001m;

    /// <summary>
    /// يوحّد نوع العقدة ويرفض الأرقام السالبة وإشارات التجاوز خارج النطاق،
    /// ثم يُسقط الكمية والأسعار عن عناوين الأقسام.
    /// </summary>
    public static Result Normalize(ProjectWbsNode node)
    {
        // Canonicalise the kind first, because the Section check further down compares against the
        // canonical value.
        node.NodeKind = BoqNodeKinds.Canonical(node.NodeKind);
        node.Code = (node.Code ?? string.Empty).Trim();
        node.Name = (node.Name ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(node.Code) || string.IsNullOrWhiteSpace(node.Name))
            return Result.Fail("VALIDATION", "كود واسم بند المقايسة مطلوبان.");
        if (node.Quantity < 0 || node.UnitRate < 0 || node.CostRate < 0 || node.BudgetCost < 0)
            return Result.Fail("VALIDATION", "الكميات والأسعار والموازنة لا يمكن أن تكون سالبة.");
        if (node.OverrunTolerancePercent is < 0 or > 100)
            return Result.Fail("VALIDATION", "نسبة السماح بالتجاوز يجب أن تكون بين 0 و 100.");
        // Section headings carry no quantity or rates of their own. Their money figures come from
        // RollUp over their children.
        if (node.NodeKind == BoqNodeKinds.Section)
        {
            node.Quantity = 0;
            node.UnitRate = 0;
            node.CostRate = 0;
        }
        // ترحيل توافقي (قبل المعادلة): العقد المحدّث يرسل الكلفة المخطّطة
        // دون سعر تكلفة — يُشتقّ لمرة واحدة من هدف العقدة — فيُحفظ عقداً
        // متسقاً وتحصد حصة التكلفة الموزونة عندها، لا قبل إرسالها لأوّل مرة.
        if (node.CostRate <= 0 && node.UnitRate > 0 && node.PlannedCost > 0 && node.Quantity > 0)
            node.CostRate = decimal.Round(node.PlannedCost / node.Quantity, 6, MidpointRounding.AwayFromZero);
        // This must run after the cost rate is backfilled and before PlannedCost is recomputed,
        // because the sync reads the node as it stands at that point.
        ConstructionOps.SyncBoqPlannedCost(node);
        // الكلفة المخطّطة المشتقّة تُعاد احتسابها من الكمية وسعر التكلفة متى توفّرا.
        if (node.CostRate > 0 && node.Quantity > 0)
            node.PlannedCost = Round(node.Quantity * node.CostRate);
        // A zero budget falls back to the planned cost. It has to run after PlannedCost is final,
        // or it would copy a stale figure.
        if (node.BudgetCost <= 0)
            node.BudgetCost = node.PlannedCost;
        if (node.MeasuredQty < 0 || node.BilledQty < 0 || node.PurchasedQty < 0)
            return Result.Fail("VALIDATION", "الكميات المنفذة والمفوترة والمشتراة لا يمكن أن تكون سالبة.");
        // Billed quantity may exceed measured by no more than the tolerance.
        if (node.BilledQty > node.MeasuredQty + Tolerance)
            return Result.Fail("VALIDATION", "الكمية المفوترة لا يمكن أن تتجاوز الكمية المنفذة.");
        return Result.Ok();
    }

    /// <summary>قيمة العقد = الكمية × سعر الوحدة.</summary>
    public static decimal ContractValue(ProjectWbsNode node) => Round(node.Quantity * node.UnitRate);

    /// <summary>الموازنة الفعّالة = الموازنة المعتمدة × (1 + نسبة السماح).</summary>
    public static decimal EffectiveBudget(ProjectWbsNode node)
    {
        var budget = node.BudgetCost > 0 ? node.BudgetCost : node.PlannedCost;
        // Example: a budget of 1000 with a 10 percent tolerance gives 1100. A budget of zero or
        // less gives 0, which switches the budget checks off.
        return budget <= 0 ? 0 : Round(budget * (1m + node.OverrunTolerancePercent / 100m));
    }

    /// <summary>المتبقي من الموازنة = الفعّالة − المنصرف − الملتزم.</summary>
    public static decimal RemainingBudget(ProjectWbsNode node) =>
        Round(EffectiveBudget(node) - node.ActualCost - node.CommittedCost);

    /// <summary>
    /// فحص التجاوز قبل تحميل تكلفة على البند: إما الكمية المعتمدة أو الموازنة أُفرط فيها.
    /// يُعفى بند عليه صلاحية تجاوز أو بند «السماح بالتجاوز».
    /// </summary>
    public static BoqOverrunCheck CheckCostPosting(
        ProjectWbsNode node,
        decimal additionalQty,
        decimal additionalCost,
        bool hasOverridePermission = false)
    {
        if (node.NodeKind == BoqNodeKinds.Section)
        {
            return new BoqOverrunCheck(
                false,
                "BOQ_SECTION_POSTING",
                $"البند «{node.Code}» عنوان رئيسي ولا يقبل تحميل تكلفة مباشرة — اختر بنداً تنفيذياً.",
                0m);
        }

        // The quantity check is skipped when the approved quantity is zero, since there is no
        // limit to compare against.
        if (node.Quantity > 0 && additionalQty > 0)
        {
            // The projection is measured against purchased quantity, not measured quantity.
            // Example: 100 purchased, 15 more, 10 approved plus 5 percent tolerance gives an
            // allowed 105 and an excess of 10.
            var projectedQty = node.PurchasedQty + additionalQty;
            var allowedQty = node.Quantity * (1m + node.OverrunTolerancePercent / 100m);
            if (projectedQty > allowedQty + Tolerance)
            {
                var excess = Round(projectedQty - allowedQty);
                // With AllowOverrun or override permission, an excess is computed but the posting
                // passes and the excess is not reported.
                if (!node.AllowOverrun && !hasOverridePermission)
                {
                    return new BoqOverrunCheck(
                        false,
                        "BOQ_QUANTITY_OVERRUN",
                        $"الكمية المشتراة على البند «{node.Code}» تتجاوز الكمية المعتمدة بمقدار {excess:0.##} " +
                        $"({projectedQty:0.##} من {node.Quantity:0.##}).",
                        excess);
                }
            }
        }

        var effectiveBudget = EffectiveBudget(node);
        if (effectiveBudget > 0 && additionalCost > 0)
        {
            // Committed cost counts as spent here, so open commitments consume the budget before
            // any actual cost is posted.
            var projectedCost = node.ActualCost + node.CommittedCost + additionalCost;
            if (projectedCost > effectiveBudget + Tolerance)
            {
                var excess = Round(projectedCost - effectiveBudget);
                if (!node.AllowOverrun && !hasOverridePermission)
                {
                    return new BoqOverrunCheck(
                        false,
                        "BOQ_BUDGET_OVERRUN",
                        $"تكلفة البند «{node.Code}» تتجاوز الموازنة المعتمدة بمقدار {excess:0.##} " +
                        $"(المنصرف والملتزم {projectedCost:0.##} من {effectiveBudget:0.##}).",
                        excess);
                }
            }
        }

        return BoqOverrunCheck.Ok();
    }

    /// <summary>
    /// يُسجّل كمية مشتراة (كمية العنصر) مع قيمتها الإجمالية على البند المستهدف
    /// — تتدفق في تجميع البند الأصل حتى الجذر عبر <see cref="RollUp"/>.
    /// </summary>
    public static void ApplyCost(ProjectWbsNode node, decimal quantity, decimal cost)
    {
        if (quantity > 0)
            node.PurchasedQty = Round(node.PurchasedQty + quantity);
        // A negative cost is applied, so a reversal can lower ActualCost. A negative quantity is
        // ignored.
        if (cost != 0)
            node.ActualCost = Round(node.ActualCost + cost);
    }

    /// <summary>يُحرّر جزءاً من الالتزام بعد صرف فعلي أو التراجع عن ميزانية.</summary>
    public static void ReleaseCommitment(ProjectWbsNode node, decimal cost) =>
        node.CommittedCost = Math.Max(0, Round(node.CommittedCost - cost));

    /// <summary>
    /// يبني هرم المقايسة: يتحقق من وجود الآباء، ويرتّب البنود بالكود، ويضبط المستوى
    /// وكود الترتيب، ويجعل كل بند له أبناء عنوان قسم.
    /// </summary>
    /// <remarks>
    /// يكشف الدورات ويرفض ما يتجاوز حدّ العمق.
    /// </remarks>
    public static Result BuildHierarchy(IReadOnlyList<ProjectWbsNode> nodes)
    {
        // Duplicate Ids throw here rather than returning a Result.
        var byId = nodes.ToDictionary(n => n.Id);
        var childrenOf = nodes
            .Where(n => n.ParentId.HasValue)
            .GroupBy(n => n.ParentId!.Value)
            .ToDictionary(g => g.Key, g => g.OrderBy(n => n.Code, StringComparer.OrdinalIgnoreCase).ToList());
        foreach (var node in nodes)
        {
            if (node.ParentId.HasValue && !byId.ContainsKey(node.ParentId.Value))
                return Result.Fail("VALIDATION", $"البند «{node.Code}» مرتبط ببند أب غير موجود.");
            // Cycles through a parent that is not the node itself are caught later, when not every
            // node is reached from a root.
            if (node.ParentId.HasValue && node.ParentId == node.Id)
                return Result.Fail("VALIDATION", $"البند «{node.Code}» لا يمكن أن يكون أباً لنفسه.");
        }

        var roots = nodes.Where(n => !n.ParentId.HasValue)
            .OrderBy(n => n.Code, StringComparer.OrdinalIgnoreCase).ToList();
        var visited = new HashSet<Guid>();
        // Roots are numbered 001, 002 and so on in order of code, compared without case. Children
        // append a .NNN part, for example 001.002.
        foreach (var (root, i) in roots.Select((r, i) => (r, i)))
        {
            var result = Walk(root, 0, $"{i + 1:000}");
            if (!result.IsSuccess) return result;
        }

        // A node on a cycle is never reached from any root, so the visited count comes out short.
        if (visited.Count != nodes.Count)
            return Result.Fail("VALIDATION", "بنية المقايسة تحتوي على دورة مرجعية.");
        return Result.Ok();

        Result Walk(ProjectWbsNode node, int level, string sortCode)
        {
            if (!visited.Add(node.Id)) return Result.Fail("VALIDATION", "بنية المقايسة تحتوي على دورة مرجعية.");
            // The depth check runs before Level and SortCode are set, so a node that fails here
            // keeps its old values.
            if (level >= MaxDepth) return Result.Fail("VALIDATION", $"عمق المقايسة تجاوز {MaxDepth} مستويات.");
            node.Level = level;
            node.SortCode = sortCode;
            if (childrenOf.TryGetValue(node.Id, out var children))
            {
                // Any node with children is forced to be a Section, whatever kind it had before.
                node.NodeKind = BoqNodeKinds.Section;
                foreach (var (child, i) in children.Select((c, i) => (c, i)))
                {
                    var result = Walk(child, level + 1, $"{sortCode}.{i + 1:000}");
                    if (!result.IsSuccess) return result;
                }
            }

            return Result.Ok();
        }
    }

    /// <summary>
    /// يجمع الكلف والساعات من الأبناء إلى الآباء حتى الجذر؛ ونسبة الإنجاز موزونة
    /// بقيمة العقد، أو متوسط بسيط عند انعدامها.
    /// </summary>
    public static void RollUp(IReadOnlyList<ProjectWbsNode> nodes)
    {
        var childrenOf = nodes
            .Where(n => n.ParentId.HasValue)
            .GroupBy(n => n.ParentId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());
        var rolledContract = new Dictionary<Guid, decimal>();
        foreach (var node in nodes.Where(n => !n.ParentId.HasValue))
            RollTrunk(node);

        decimal Weight(ProjectWbsNode c) =>
            rolledContract.TryGetValue(c.Id, out var v) ? v : ContractValue(c);

        void RollTrunk(ProjectWbsNode node)
        {
            // Leaf nodes keep their own values. Only parents are overwritten, and only after their
            // children have been rolled up, which gives a bottom-up order.
            if (!childrenOf.TryGetValue(node.Id, out var children) || children.Count == 0) return;
            foreach (var child in children) RollTrunk(child);
            node.PlannedCost = Round(children.Sum(c => c.PlannedCost));
            node.BudgetCost = Round(children.Sum(c => c.BudgetCost));
            node.ActualCost = Round(children.Sum(c => c.ActualCost));
            node.CommittedCost = Round(children.Sum(c => c.CommittedCost));
            node.PlannedHours = Round(children.Sum(c => c.PlannedHours));
            node.ActualHours = Round(children.Sum(c => c.ActualHours));
            var contractTotal = children.Sum(Weight);
            rolledContract[node.Id] = contractTotal;
            // Example: children worth 300 at 50 percent and 100 at 100 percent give 62.5 percent.
            // When the total contract value is zero, the children are averaged equally.
            node.ProgressPercent = contractTotal > 0
                ? Round(children.Sum(c => Weight(c) * c.ProgressPercent) / contractTotal)
                : (children.Count > 0
                    ? Round(children.Average(c => c.ProgressPercent))
                    : 0m);
        }
    }

    /// <summary>
    /// نسبة الإنجاز المشتقّة: من الكمية المنفذة، وإلا من المنصرف إلى قيمة العقد، وإلا إلى الموازنة.
    /// </summary>
    public static decimal DerivedProgress(ProjectWbsNode node)
    {
        // Any quantity takes precedence, even when contract value or budget are also present.
        if (node.Quantity > 0)
            return Clamp(node.MeasuredQty / node.Quantity * 100m);
        var contractValue = ContractValue(node);
        if (contractValue > 0)
            return Clamp(node.ActualCost / contractValue * 100m);
        var budget = node.BudgetCost > 0 ? node.BudgetCost : node.PlannedCost;
        return budget > 0 ? Clamp(node.ActualCost / budget * 100m) : 0;
    }

    /// <summary>إنجاز المشروع من البنود التنفيذية، موزوناً بقيمة العقد أو متوسطاً بسيطاً عند انعدامها.</summary>
    public static decimal ProjectProgress(IReadOnlyList<ProjectWbsNode> nodes)
    {
        var items = nodes.Where(n => n.NodeKind != BoqNodeKinds.Section).ToList();
        if (items.Count == 0) return 0;
        var contractTotal = items.Sum(ContractValue);
        // When no item has contract value, every item is weighted equally, using its derived
        // progress.
        if (contractTotal <= 0)
            return Round(items.Average(DerivedProgress));
        return Clamp(items.Sum(n => ContractValue(n) * DerivedProgress(n)) / contractTotal);
    }

    /// <summary>الموقف المالي والكمي للبند.</summary>
    public static BoqItemPosition Position(ProjectWbsNode node)
    {
        var budget = node.BudgetCost > 0 ? node.BudgetCost : node.PlannedCost;
        return new BoqItemPosition(
            node.Id,
            node.Code,
            node.Name,
            ContractValue(node),
            budget,
            node.CommittedCost,
            node.ActualCost,
            RemainingBudget(node),
            Round(budget - node.ActualCost),
            node.Quantity,
            node.PurchasedQty,
            node.MeasuredQty,
            node.BilledQty,
            DerivedProgress(node));
    }

    /// <summary>
    /// تنبيهات التجاوز: البنود التنفيذية التي بلغ منصرفها وملتزمها النسبة المحددة من الموازنة الفعّالة،
    /// مرتبة تصاعدياً بالمتبقي من الموازنة.
    /// </summary>
    public static IReadOnlyList<BoqItemPosition> OverrunAlerts(IReadOnlyList<ProjectWbsNode> nodes, decimal warnAtPercent = 90m) =>
        nodes
            .Where(n => n.NodeKind != BoqNodeKinds.Section)
            .Where(n =>
            {
                var effectiveBudget = EffectiveBudget(n);
                // Example: an effective budget of 1000 at the default 90 percent alerts once
                // actual plus committed cost reaches 900.
                return effectiveBudget > 0 &&
                       n.ActualCost + n.CommittedCost >= effectiveBudget * (warnAtPercent / 100m);
            })
            .Select(Position)
            .OrderBy(p => p.RemainingBudget)
            .ToList();

    /// <summary>
    /// All stored amounts use four decimals, with midpoints rounded away from zero.
    /// </summary>
    private static decimal Round(decimal value) => decimal.Round(value, 4, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Progress is rounded before it is clamped to the range 0 to 100, so overruns report as 100.
    /// </summary>
    private static decimal Clamp(decimal value) => Math.Clamp(Round(value), 0m, 100m);
}
