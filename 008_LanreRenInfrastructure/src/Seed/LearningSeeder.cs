/*
 * Makes sure every topic in LearningTopicCatalog.All has a shared row with a null TenantId,
 * building its payload from the catalog entry. A topic is skipped when such a row already exists
 * for its key, so repeated runs add only missing topics.
 */
using LanreRen.Core.Learning;
using LanreRen.Infrastructure.Persistence;

using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>يزرع صفوف قبل البدء للوحدات بدون محتوى مخصّص في الكتالوج (حتى لا يظهر «قريباً» فارغاً).</summary>
public static class LearningSeeder
{
    public static async Task EnsureAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        foreach (var topic in LearningTopicCatalog.All)
        {
            // One query per topic; rows that belong to a tenant are ignored, so only the shared
            // null-tenant row counts as existing.
            var exists = await db.LearningTopics.AnyAsync(
                t => t.TenantId == null && t.TopicKey == topic.Id,
                cancellationToken);
            if (exists)
            {
                continue;
            }

            var payload = LearningTopicPayload.FromCatalogTopic(topic);
            db.LearningTopics.Add(new LearningTopicRow
            {
                Id = Guid.NewGuid(),
                TenantId = null,
                TopicKey = topic.Id,
                ActivityScope = topic.ActivityScope,
                NavItemId = topic.NavItemId,
                Status = "Published",
                Version = 1,
                PayloadJson = LearningTopicPayload.Serialize(payload),
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        // Saving is skipped when nothing is pending, but any change already tracked on this
        // context is saved along with the new rows.
        if (db.ChangeTracker.HasChanges())
        {
            await db.SaveChangesAsync(cancellationToken);
        }
    }
}
