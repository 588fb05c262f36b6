/*
 * Searchable entity given by an id with Arabic and English labels.
 */
namespace LanreRen.Core.Activity;

public sealed record OperationalSearchEntity(
    string Id,
    string LabelAr,
    string LabelEn);
