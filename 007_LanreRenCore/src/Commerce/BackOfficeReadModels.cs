/*
 * Immutable records with value equality that carry store sales figures and action-list rows for
 * back-office read views.
 */
namespace LanreRen.Core.Commerce;

public sealed record RetailStoreDashboardKpis(
    decimal SalesToday,
    decimal SalesMonth,
    decimal AvgBasket,
    decimal TransactionsPerHour,
    decimal ReturnRatePercent);

public sealed record RetailStoreActionRow(
    string Id,
    string Reference,
    string Status,
    string Owner,
    string AgeLabel,
    string ActionCode,
    string ActionLabel,
    string TargetDesk);
