/*
 * Carries one area's required flag, status text and note as an immutable value.
 */
namespace LanreRen.Core.Activity;

public sealed record ActivityCompletenessRow(string Area, bool Required, string Status, string Note);
