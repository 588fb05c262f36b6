/*
 * Report definition whose ScreenId is tried first in catalog lookup.
 */
namespace LanreRen.Core.Activity;

public sealed record OperationalReport(
    string Id,
    string LabelAr,
    string LabelEn,
    string ScreenId);
