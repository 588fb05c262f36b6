/*
 * Turns an unhandled API error into a support ticket plus a linked system error report for the
 * current tenant, saved together in one SaveChangesAsync. Any exception while building or saving
 * them is swallowed, and the query-filter bypass is switched off again afterwards.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Platform;
using LanreRen.Infrastructure.Persistence;
namespace LanreRen.Infrastructure.Platform
{
    public static class SupportErrorRecorder
    {
        public static async Task RecordAsync(LanreRenDbContext db, TenantContext tenant, IClock clock, string errorId, Exception ex, string method, string path, CancellationToken cancellationToken = default)
        {
            // Without a tenant nothing is recorded, since both rows need a TenantId.
            if (!tenant.TenantId.HasValue)
            {
                return;
            }
            // Query filters are off for the save and are set back to false in finally, whether the
            // save succeeded or not.
            tenant.BypassQueryFilters = true;
            try
            {
                Guid id = Guid.NewGuid();
                SupportTicket supportTicket = new SupportTicket
                {
                    Id = id,
                    TenantId = tenant.TenantId.Value,
                    CompanyId = tenant.CompanyId,
                    BranchId = tenant.BranchId,
                    UserId = tenant.UserId,
                    Kind = "Error",
                    Title = "Unhandled API error " + errorId,
                    Description = Sanitize(ex.Message),
                    Status = "Open",
                    CorrelationId = tenant.CorrelationId,
                    ActivityCode = tenant.OperatingActivityCode,
                    RoutePath = path,
                    CreatedAt = clock.UtcNow,
                    UpdatedAt = clock.UtcNow
                };
                SystemErrorReport systemErrorReport = new SystemErrorReport
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenant.TenantId.Value,
                    SupportTicketId = supportTicket.Id,
                    ErrorId = errorId,
                    CorrelationId = tenant.CorrelationId,
                    ExceptionType = ex.GetType().Name,
                    MessageSanitized = Sanitize(ex.GetBaseException().Message),
                    RequestMethod = method,
                    RequestPath = path,
                    CreatedAt = clock.UtcNow
                };
                db.SupportTickets.Add(supportTicket);
                db.SystemErrorReports.Add(systemErrorReport);
                await db.SaveChangesAsync(cancellationToken);
            }
            catch
            {
            }
            finally
            {
                tenant.BypassQueryFilters = false;
            }
        }
        private static string Sanitize(string? message)
        {
            // A null, empty or whitespace-only message becomes the fixed text Error.
            if (string.IsNullOrWhiteSpace(message))
            {
                return "Error";
            }
            string text = message.Trim();
            // Trimmed text over 480 characters is cut to its first 480, so a 600-character message
            // keeps 480.
            if (text.Length > 480)
            {
                return text.Substring(0, 480);
            }
            return text;
        }
    }
}
