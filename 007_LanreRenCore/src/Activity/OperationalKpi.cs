/*
 * KPI definition: id, Arabic and English labels, and metric kind.
 */
namespace LanreRen.Core.Activity;

public sealed record OperationalKpi(
    string Id,
    string LabelAr,
    string LabelEn,
    string MetricKind);
