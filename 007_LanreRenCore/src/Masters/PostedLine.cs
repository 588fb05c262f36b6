/*
 * Immutable line with an account code, debit and credit amounts, a posting time and optional cost
 * center, project and combination codes.
 */
namespace LanreRen.Core.Masters;

public sealed record PostedLine(
    string AccountCode,
    decimal Debit,
    decimal Credit,
    DateTimeOffset PostedAt,
    string? CostCenter = null,
    string? Project = null,
    string? CombinationCode = null );
