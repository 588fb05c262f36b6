/*
 * Result types for the tax portal agent and the sign-and-submit step. Readiness is built through
 * its two factories, while the submission outcome has settable properties filled in by its caller.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using LanreRen.Core.EInvoice;
using LanreRen.Core.EInvoice.Eta;

namespace LanreRen.Infrastructure.EInvoice;

public sealed class EtaAgentReadyResult
{
    public bool IsReady { get; init; }
    public string Message { get; init; } = "";

    public static EtaAgentReadyResult Success() => new() { IsReady = true };

    /// <summary>
    /// IsReady is false and Message carries the reason; Success leaves Message empty.
    /// </summary>
    public static EtaAgentReadyResult NotReady(string message) => new() { IsReady = false, Message = message };
}

public sealed class EtaSignSubmitResult
{
    public bool Success { get; set; }
    public string? Uuid { get; set; }
    public string? SubmissionId { get; set; }
    public string? Message { get; set; }
    public string? Response { get; set; }
}
