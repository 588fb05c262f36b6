/*
 * Immutable positional record grouping an account's identifiers, classification strings and
 * optional settings into a single value with value-based equality.
 */
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// <summary>
/// Code, Name, Type, Kind and NormalBalance are non-nullable strings; every other member may be
/// null.
/// </summary>
public sealed record AccountWriteRequest(
    Guid? ParentId,
    Guid? CompanyId,
    string Code,
    string Name,
    string? LocalName,
    string Type,
    string Kind,
    string NormalBalance,
    string? CurrencyCode,
    bool? IsFrozen,
    int? SortOrder,
    string? RangeFrom,
    string? RangeTo,
    string? Notes,
    bool? UseInReports,
    bool? UseInBudgets);
