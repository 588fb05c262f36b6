/*
 * Seeds a tenant's drug interaction table once with eight fixed high-severity drug pairs and saves
 * them.
 */
using LanreRen.Core.Health;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class PharmacyGlobalInteractionSeed
{
    public static async Task EnsureAsync(LanreRenDbContext db, Guid tenantId, DateTimeOffset now, CancellationToken ct)
    {
        // Any existing interaction row for the tenant, seeded or not, skips the whole seed, so
        // pairs are never topped up later.
        var exists = await db.DrugInteractions.AnyAsync(i => i.TenantId == tenantId, ct);
        if (exists) return;

        // Each tuple holds the first drug, the second drug and the stored message text; drug names
        // are upper-case.
        var seeds = new[]
        {
            ("WARFARIN", "IBUPROFEN", "تفاعل: وارفارين + إيبوبروفين — زيادة خطر نزيف."),
            ("WARFARIN", "ASPIRIN", "تفاعل: وارفارين + أسبرين — زيادة خطر نزيف."),
            ("METFORMIN", "CONTRAST", "تفاعل: ميتفورمين + صبغة iodinated — خطر acidosis؛ راجع بروtokol."),
            ("ACE INHIBITOR", "POTASSIUM", "تفاعل: مثبط ACE + مكمل بوتاسيوم — hyperkalemia."),
            ("SIMVASTATIN", "CLARITHROMYCIN", "تفاعل: ستاتين + كلاريثرومycin — خطر myopathy."),
            ("PENICILLIN", "METHOTREXATE", "تفاعل: penicillin + methotrexate — قد يزيد سمية MTX."),
            ("FLUOXETINE", "TRAMADOL", "تفاعل: SSRI + tramadol — خطر serotonin syndrome."),
            ("LITHIUM", "IBUPROFEN", "تفاعل: lithium + NSAIDs — قد يرفع مستوى اللithium.")
        };

        foreach (var (drugA, drugB, msg) in seeds)
        {
            db.DrugInteractions.Add(new DrugInteraction
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = null,
                DrugA = drugA,
                DrugB = drugB,
                Severity = "High",
                Message = msg,
                IsActive = true,
                CreatedAt = now
            });
        }

        await db.SaveChangesAsync(ct);
    }
}
