/*
 * Turns a project's cost, contract, schedule, BOQ, risk and issue figures into a list of alerts
 * tagged by severity. Each check adds its alert on its own. When no check fires, a single Healthy
 * alert is returned. The journal records below are plain shapes for showing posted entries and
 * their lines.
 */
namespace LanreRen.Core.Masters;

public static class ProjectControlCenter
{
    public static IReadOnlyList<Alert> BuildAlerts(
        Project project,
        decimal budgetTotal,
        decimal purchaseCost,
        decimal committedTotal,
        decimal certifiedWork,
        decimal contractValue,
        int openRisks,
        int openIssues,
        int? daysRemaining,
        IReadOnlyList<ProjectWbsNode> wbsNodes)
    {
        var alerts = new List<Alert>();
        // A zero or negative budget turns this check off, so a project without a budget never
        // reports COST_OVERRUN.
        if (budgetTotal > 0 && purchaseCost > budgetTotal)
        {
            alerts.Add(new Alert("Critical", "COST_OVERRUN", $"تجاوز التكلفة الفعلية الميزانية ({purchaseCost:0.##} > {budgetTotal:0.##})"));
        }

        if (contractValue > 0 && certifiedWork > contractValue)
        {
            alerts.Add(new Alert("Critical", "CONTRACT_OVERRUN", $"الأعمال المعتمدة تتجاوز قيمة العقد ({certifiedWork:0.##} > {contractValue:0.##})"));
        }

        // A null daysRemaining matches neither pattern, so no schedule alert is raised. For
        // example, -5 gives a Critical delay of 5 days, and 10 days left with 80% progress gives a
        // Warning.
        if (daysRemaining is < 0)
        {
            alerts.Add(new Alert("Critical", "SCHEDULE_DELAY", $"تأخر عن تاريخ النهاية ({Math.Abs(daysRemaining.Value)} يوم)"));
        }
        else if (daysRemaining is <= 14 && project.ProgressPercent < 90)
        {
            alerts.Add(new Alert("Warning", "SCHEDULE_RISK", $"متبقي {daysRemaining} يوم والإنجاز {project.ProgressPercent:0.#}%"));
        }

        if (committedTotal > budgetTotal && budgetTotal > 0)
        {
            alerts.Add(new Alert("Warning", "COMMITMENT_OVERRUN", $"الالتزامات ({committedTotal:0.##}) تتجاوز الميزانية ({budgetTotal:0.##})"));
        }

        foreach (var item in wbsNodes.Where(n => n.NodeKind == "Item" && n.BudgetCost > 0))
        {
            // Actual plus committed cost is compared with the item budget. For example, 60 + 50 =
            // 110 against a budget of 100 warns unless the item allows overrun.
            var committed = item.ActualCost + item.CommittedCost;
            if (committed > item.BudgetCost && !item.AllowOverrun)
            {
                alerts.Add(new Alert("Warning", "BOQ_OVERRUN", $"تجاوز بند BOQ «{item.Code}»: {committed:0.##} / {item.BudgetCost:0.##}"));
            }
        }

        // Three or more open risks, or three or more open issues, each add a Watch alert.
        if (openRisks >= 3)
        {
            alerts.Add(new Alert("Watch", "RISKS_OPEN", $"مخاطر مفتوحة: {openRisks}"));
        }

        if (openIssues >= 3)
        {
            alerts.Add(new Alert("Watch", "ISSUES_OPEN", $"مشكلات مفتوحة: {openIssues}"));
        }

        if (alerts.Count == 0)
        {
            alerts.Add(new Alert("Healthy", "OK", "المؤشرات ضمن النطاق المتوقع"));
        }

        return alerts;
    }

    public sealed record Alert(string Severity, string Code, string Message);
}

/// <summary>عرض قيد صادر من محرك القيود في مركز التحكم.</summary>
public sealed record ProjectJournalDoc(
    Guid Id,
    string Number,
    string Status,
    DateTimeOffset PostedAt,
    string? Memo,
    IReadOnlyList<ProjectJournalLineDoc> Lines);

public sealed record ProjectJournalLineDoc(
    string AccountCode,
    decimal Debit,
    decimal Credit,
    string? Project);
