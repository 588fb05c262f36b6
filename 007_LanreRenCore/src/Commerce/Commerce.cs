/*
 * Immutable records that carry wholesale dashboard data: headline counts and amounts, plus rows
 * for customers over credit and for blocked orders, with no logic.
 */
using LanreRen.Core.Security;
using LanreRen.Core.Services;
using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using IOPath = System.IO.Path;

namespace LanreRen.Core.Commerce;

/// <summary>
/// Counts are integers, while collections and reserved quantity use decimal.
/// </summary>
public sealed record WholesaleDashboardKpis(
    int OpenSalesOrders,
    int LateSalesOrders,
    int InPicking,
    int ShipmentsToday,
    int LateShipments,
    int OverLimitCustomers,
    int OpenReturns,
    int OpenTrips,
    decimal CollectionsToday,
    decimal ReservedQuantity);

/// <summary>
/// Amounts are stored as given and none is computed here.
/// </summary>
public sealed record WholesaleDashboardCreditException(
    Guid PartyId,
    string CustomerCode,
    string CustomerName,
    decimal Limit,
    decimal Exposure,
    decimal OverAmount,
    string ActionCode,
    string ActionLabel);

/// <summary>
/// Reason pairs a code with its display label.
/// </summary>
public sealed record WholesaleDashboardBlockedOrder(
    Guid OrderId,
    string OrderNumber,
    Guid PartyId,
    string CustomerName,
    string ReasonCode,
    string ReasonLabel);
