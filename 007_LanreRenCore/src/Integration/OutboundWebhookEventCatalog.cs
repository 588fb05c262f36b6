/*
 * Defines the fixed set of webhook event names and validates a subscription's target URL and event
 * name against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Integration;

/// <summary>
/// Whitelisted event names accepted for webhook subscriptions.
/// </summary>
public static class OutboundWebhookEventCatalog
{
    public static IReadOnlyList<string> All { get; } =
    [
        "invoice.posted",
        "payment.received",
        "sales_order.approved",
        "purchase_order.approved",
        "stock_entry.posted",
    ];
}

public static class WebhookSubscriptionRules
{
    /// <summary>
    /// Checks run in order and stop at the first failure, which sets error; on success error stays
    /// null. The URL is trimmed before parsing and must be absolute with an http or https scheme.
    /// </summary>
    public static bool TryValidate(string targetUrl, string eventName, out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(targetUrl))
        {
            error = "targetUrl is required.";
            return false;
        }
        if (!Uri.TryCreate(targetUrl.Trim(), UriKind.Absolute, out var uri)
            || uri.Scheme is not ("https" or "http"))
        {
            error = "targetUrl must be an absolute http(s) URL.";
            return false;
        }
        if (string.IsNullOrWhiteSpace(eventName))
        {
            error = "eventName is required.";
            return false;
        }
        // Matching ignores case, so "Invoice.Posted" passes, but the name is not trimmed, so
        // surrounding spaces make it fail.
        if (!OutboundWebhookEventCatalog.All.Contains(eventName, StringComparer.OrdinalIgnoreCase))
        {
            error = "Unknown eventName.";
            return false;
        }
        return true;
    }
}
