/*
 * Records each attempt to send an e-invoice to a tax authority so that the same document is not
 * submitted twice. StartAsync writes a "Submitting" row keyed by document, country and authority,
 * or returns the existing row when an attempt with that key is already in flight or has succeeded.
 * The caller then closes the attempt with CompleteAsync when the authority responds, or with
 * FailAsync when the call throws. All three methods save through the context they are given, so
 * the attempt they change should be the tracked instance that StartAsync returned from that same
 * context.
 */
using System.Data;
using LanreRen.Core.EInvoice;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.EInvoice;

public sealed class EInvoiceSubmissionLedger
{
    /// <summary>
    /// The returned flag is true when an existing attempt is handed back and nothing new was
    /// written, and false when a fresh attempt row was created.
    /// </summary>
    public async Task<EInvoiceSubmissionStart> StartAsync(LanreRenDbContext db, CanonicalEInvoice document, string countryCode, string authorityCode, CancellationToken ct)
    {
        var normalizedCountry = countryCode.Trim().ToUpperInvariant();
        var normalizedAuthority = authorityCode.Trim().ToUpperInvariant();
        // Codes are trimmed and upper-cased first, so " ab " and "AB" give the same key; the "N"
        // format writes the document id as 32 hex digits without dashes.
        var key = $"{document.Id:N}:{normalizedCountry}:{normalizedAuthority}";
        // A serializable transaction is opened only when the caller has none, so the lookup and
        // the insert below cannot race another start for the same key; inside an ambient
        // transaction the caller's isolation and commit apply.
        await using var tx = db.Database.CurrentTransaction is null ? await db.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct) : null;
        var existing = await db.EInvoiceSubmissionAttempts
            .Where(a => a.TenantId == document.TenantId && a.CompanyId == document.CompanyId && a.IdempotencyKey == key)
            .OrderByDescending(a => a.AttemptNumber)
            .FirstOrDefaultAsync(ct);
        // Only the newest attempt for the key counts, and only while it is in flight or done;
        // after a "Rejected" or "Failed" attempt a new attempt is allowed.
        if (existing?.Status is "Submitting" or "Succeeded") return new EInvoiceSubmissionStart(existing, true);

        // Attempt numbers run per invoice across every country and authority, not per key; with no
        // earlier rows the nullable max is null, so the first attempt gets number 1.
        var next = await db.EInvoiceSubmissionAttempts
            .Where(a => a.EInvoiceId == document.Id)
            .Select(a => (int?)a.AttemptNumber)
            .MaxAsync(ct) ?? 0;
        var attempt = new EInvoiceSubmissionAttempt
        {
            Id = Guid.NewGuid(), TenantId = document.TenantId, CompanyId = document.CompanyId, BranchId = document.BranchId,
            EInvoiceId = document.Id, CountryCode = normalizedCountry, AuthorityCode = normalizedAuthority, IdempotencyKey = key,
            AttemptNumber = next + 1, Status = "Submitting", CreatedAt = DateTimeOffset.UtcNow
        };
        db.EInvoiceSubmissionAttempts.Add(attempt);
        await db.SaveChangesAsync(ct);
        // The commit happens only when this method opened the transaction; otherwise the caller
        // must commit.
        if (tx is not null) await tx.CommitAsync(ct);
        return new EInvoiceSubmissionStart(attempt, false);
    }

    public async Task CompleteAsync(LanreRenDbContext db, EInvoiceSubmissionAttempt attempt, bool success, int? httpStatus, string? reference, string? responseJson, CancellationToken ct)
    {
        attempt.Status = success ? "Succeeded" : "Rejected";
        attempt.HttpStatus = httpStatus;
        attempt.ResponseReference = reference;
        // A blank or missing response body is stored as "{}".
        attempt.ResponseJson = string.IsNullOrWhiteSpace(responseJson) ? "{}" : responseJson;
        attempt.CompletedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync(ct);
    }

    public async Task FailAsync(LanreRenDbContext db, EInvoiceSubmissionAttempt attempt, Exception exception, CancellationToken ct)
    {
        attempt.Status = "Failed";
        attempt.ErrorCode = exception.GetType().Name;
        // Messages longer than 2000 characters are cut to their first 2000.
        attempt.ErrorMessage = exception.Message.Length <= 2000 ? exception.Message : exception.Message[..2000];
        attempt.CompletedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync(ct);
    }
}
