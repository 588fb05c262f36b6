/*
 * Describes an activity's operational profile in one of two shapes: Arabic text lists, or a step
 * with a kind, optional catalog id, label, objective and desktop action. The step constructor
 * fills the primary parameters, then sets the init-only step properties in its body.
 */
using System.Collections.Generic;

namespace LanreRen.Core.Activity;

public sealed record ActivityOperationalDnaEntry(
    string Code,
    string IdentityAr,
    IReadOnlyList<string> DocumentCycleStepsAr,
    IReadOnlyList<(string CaseAr, string BehaviorAr)> Kpis,
    IReadOnlyList<string> ReportLabelsAr,
    IReadOnlyList<string> ExceptionChecksAr,
    IReadOnlyList<string> DomainDeskLabelsAr)
{
    /// <summary>
    /// Step form used by ActivityOperationalDnaRegistry: the label doubles as the identity text
    /// and the Arabic lists stay empty.
    /// </summary>
    public ActivityOperationalDnaEntry(
        string Code,
        ActivityDnaKind Kind,
        string? CatalogId,
        string Label,
        string OperationalObjective,
        string DesktopAction)
        : this(Code, Label, [], [], [], [], [])
    {
        this.Kind = Kind;
        this.CatalogId = CatalogId;
        this.Label = Label;
        this.OperationalObjective = OperationalObjective;
        this.DesktopAction = DesktopAction;
    }

    /// <summary>
    /// Entries built with the primary constructor leave these at their defaults: Kind at its zero
    /// value, the rest null.
    /// </summary>
    public ActivityDnaKind Kind { get; init; }
    public string? CatalogId { get; init; }
    public string? Label { get; init; }
    public string? OperationalObjective { get; init; }
    public string? DesktopAction { get; init; }
}
