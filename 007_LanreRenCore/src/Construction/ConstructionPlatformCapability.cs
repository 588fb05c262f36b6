/*
 * Works out which screen codes a construction company needs, starting either from a sector code or
 * from an activity code. RequiredScreensForActivity resolves the activity through ActivityTaxonomy
 * and ConstructionActivityFleet, then takes the first of several cases that applies. Most of those
 * cases build on RequiredScreensForSector, which looks the sector up in ConstructionSectorCatalog.
 * Every returned list is de-duplicated case-insensitively.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Construction;

public static class ConstructionPlatformCapability
{
    public static IReadOnlyList<string> RequiredScreensForSector(string? sectorCode)
    {
        var required = new List<string>
        {
            "CST-DASH", "CST-PRJ", "CST-CTR", "CST-BOQ", "CST-WBS", "CST-PLAN", "CST-SITE", "CST-DIARY",
            "CST-MAT", "CST-LAB", "CST-EQP", "CST-SUB", "CST-MEAS", "CST-IPC", "CST-VO", "CST-CLM",
            "CST-QA", "CST-HSE", "CST-ENG", "CST-RFI", "CST-DOC", "CST-PRC", "CST-COST", "CST-BILL",
            "CST-CLOSE"
        };
        var sector = ConstructionSectorCatalog.TryGet(sectorCode);
        // Only a sector whose Family is "marine" gets the extra sector screen, which in the
        // catalog means "marine" and "dredging". A null or unknown code matches no sector, so it
        // yields just the 25 base screens.
        if (sector is not null && string.Equals(sector.Family, "marine", StringComparison.OrdinalIgnoreCase))
        {
            required.Add("CST-SECTOR");
        }

        return required.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>Screens every construction company must have regardless of sector.</summary>
    public static readonly string[] Screens = new[]
    {
        "CST-DASH", "CST-PRJ", "CST-CTR", "CST-BOQ", "CST-WBS", "CST-PLAN", "CST-SITE", "CST-DIARY",
        "CST-MAT", "CST-LAB", "CST-EQP", "CST-SUB", "CST-MEAS", "CST-IPC", "CST-VO", "CST-CLM",
        "CST-QA", "CST-HSE", "CST-ENG", "CST-RFI", "CST-DOC", "CST-PRC", "CST-COST", "CST-BILL",
        "CST-CLOSE", "CST-SECTOR"
    };

    /// <summary>
    /// The cases below are checked in a fixed order and the first match wins, so a binding that
    /// carries both a specialty code and a sector code takes the specialty branch.
    /// </summary>
    public static IReadOnlyList<string> RequiredScreensForActivity(string? activityCode)
    {
        // Consulting practice is NOT a construction trade — it has its own desk set.
        // Never feed it the construction screen list.
        var normalized = ActivityTaxonomy.Normalize(activityCode);
        if (string.Equals(normalized, "engineering_consulting", StringComparison.OrdinalIgnoreCase))
        {
            return ConstructionActivityFleet.OperationalDesksFor(normalized)
                .Select(d => d.ScreenId)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        var binding = ConstructionActivityFleet.TryResolve(activityCode);
        // Every activity screen is named from this token; for example, a normalized "road-works"
        // gives "CST-ACT-road_works-DASH".
        var token = normalized.Replace('-', '_');
        // This check runs before any binding branch, so an empty token gives the base sector
        // screens whatever binding was resolved.
        if (token.Length == 0)
        {
            return RequiredScreensForSector(null);
        }

        // When the activity covers the whole fleet or every specialty, the result is all 26
        // entries of Screens, "CST-SECTOR" included, plus the six activity screens.
        if (ConstructionActivityFleet.EncompassesEntireFleet(activityCode) ||
            binding?.EncompassesAllSpecialties == true)
        {
            return Screens.Concat(new[]
                {
                    $"CST-ACT-{token}-DASH",
                    $"CST-ACT-{token}-SPEC",
                    $"CST-ACT-{token}-MEAS",
                    $"CST-ACT-{token}-IPC",
                    $"CST-ACT-{token}-COST",
                    $"CST-ACT-{token}-CLOSE"
                })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        if (!string.IsNullOrWhiteSpace(binding?.SpecialtyCode))
        {
            // A specialty-bound activity gets only its six activity screens and five shared core
            // screens, 11 in all.
            return new[]
                {
                    $"CST-ACT-{token}-DASH",
                    $"CST-ACT-{token}-SPEC",
                    $"CST-ACT-{token}-MEAS",
                    $"CST-ACT-{token}-IPC",
                    $"CST-ACT-{token}-COST",
                    $"CST-ACT-{token}-CLOSE",
                    "CST-BOQ", "CST-MEAS", "CST-IPC", "CST-COST", "CST-CLOSE"
                }
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        // The sector-bound case combines the sector's base screens with the six activity screens.
        // "CST-SECTOR" is included only for a marine sector.
        if (!string.IsNullOrWhiteSpace(binding?.SectorCode))
        {
            // binding cannot be null here, because the test above found its SectorCode non-blank.
            return RequiredScreensForSector(binding.SectorCode)
                .Concat(new[]
                {
                    $"CST-ACT-{token}-DASH",
                    $"CST-ACT-{token}-SPEC",
                    $"CST-ACT-{token}-MEAS",
                    $"CST-ACT-{token}-IPC",
                    $"CST-ACT-{token}-COST",
                    $"CST-ACT-{token}-CLOSE"
                })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        // In the fallback case the result is the 25 base screens plus only the activity dashboard
        // and close screens, 27 in all.
        return RequiredScreensForSector(null)
            .Concat(new[] { $"CST-ACT-{token}-DASH", $"CST-ACT-{token}-CLOSE" })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }
}
