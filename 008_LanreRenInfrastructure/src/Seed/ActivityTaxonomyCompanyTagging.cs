using LanreRen.Core.Activity;
using LanreRen.Infrastructure.Persistence;

using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// ActivityTaxonomy.ApplyToCompanyAsync: writes the operating-activity tag on a company. It is
/// declared here, as a static extension of ActivityTaxonomy, because Core has no database context.
/// </summary>
public static class ActivityTaxonomyCompanyTagging
{
    extension(ActivityTaxonomy)
    {
        /// <summary>
        /// Stores the canonical code of the activity as the company's IndustryCode. An unknown
        /// company is left alone, and a company already carrying the code is not saved again, so
        /// the call can be repeated safely.
        /// </summary>
        public static async Task ApplyToCompanyAsync(
            LanreRenDbContext db,
            Guid companyId,
            string? activityCode,
            CancellationToken ct = default)
        {
            var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId, ct);
            if (company is null)
                return;

            var code = ActivityTaxonomy.Resolve(activityCode).Code;
            if (string.Equals(company.IndustryCode, code, StringComparison.Ordinal))
                return;

            company.IndustryCode = code;
            company.IndustryCodeUpdatedAt = DateTimeOffset.UtcNow;
            await db.SaveChangesAsync(ct);
        }
    }
}
