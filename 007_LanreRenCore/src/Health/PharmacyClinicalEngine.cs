/*
 * Checks a pharmacy dispense, or an ad-hoc list of sale lines, against patient allergies,
 * controlled-drug status, repeated lines, duplicate therapy against a linked prescription and a
 * caller-supplied interaction catalog. EvaluateSaleLines wraps its names in a temporary dispense
 * and calls EvaluateDispense. EvaluateDispense builds one allergy token set, appends alerts rule
 * by rule and delegates interaction matching to PharmacyDrugInteractionOps.FindInteractions. Any
 * High alert makes the evaluation blocking, and ValidateOverride then demands a non-blank reason.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Health;

/// <summary>A single clinical alert row returned by the engine.</summary>
public sealed class ClinicalAlert
{
    /// <summary>Stable machine code, e.g. <c>DRUG_ALLERGY</c>, <c>DUPLICATE_THERAPY</c>.</summary>
    public string RuleId { get; init; } = string.Empty;
    /// <summary><c>High</c> | <c>Medium</c> | <c>Low</c>.</summary>
    public string Severity { get; init; } = "Medium";
    public string Message { get; init; } = string.Empty;
    public string RecommendedAction { get; init; } = "Review";
    public bool OverrideAllowed { get; init; } = true;
    public string? DrugName { get; init; }
}

/// <summary>Outcome of evaluating a queued dispense against clinical policy.</summary>
public sealed class ClinicalEvaluation
{
    public IReadOnlyList<ClinicalAlert> Alerts { get; init; } = Array.Empty<ClinicalAlert>();
    /// <summary>
    /// Severity is compared case-insensitively, so a catalog severity of "high" also blocks.
    /// </summary>
    public bool HasBlocking => Alerts.Any(a => string.Equals(a.Severity, "High", StringComparison.OrdinalIgnoreCase));
}

public static class PharmacyClinicalEngine
{
    /// <summary>
    /// Evaluate a queued dispense against:
    /// <list type="bullet">
    /// <item><description>Patient allergies — legacy CSV plus the structured <c>PatientAllergy</c> registry (heuristic name match).</description></item>
    /// <item><description>Controlled drugs on the dispense.</description></item>
    /// <item><description>Duplicate lines within the dispense and duplicate therapy against the linked prescription.</description></item>
    /// <item><description>Drug-interaction catalog supplied by the caller.</description></item>
    /// </list>
    /// Pure in-memory evaluation.
    /// </summary>
    public static ClinicalEvaluation EvaluateDispense(
        Patient patient,
        PharmacyDispense dispense,
        HealthPrescription? prescription,
        IReadOnlyList<PatientAllergy>? structuredAllergies = null,
        IReadOnlyList<DrugInteraction>? drugInteractions = null)
    {
        // The static flag is read on every call; when it is off no rule runs, and the empty
        // evaluation is never blocking.
        if (!PharmacyFeatureFlags.ClinicalEngineEnabled)
        {
            return new ClinicalEvaluation();
        }

        var alerts = new List<ClinicalAlert>();
        // Legacy and structured tokens are merged case-insensitively, so a substance recorded in
        // both is tested once per line.
        var allergyTokens = CollectAllergyTokens(patient?.Allergies, structuredAllergies);

        // Lines with zero or negative quantity are ignored here and by every rule below.
        foreach (var line in dispense.Lines.Where(l => l.Quantity > 0))
        {
            var name = line.DrugName.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            foreach (var token in allergyTokens)
            {
                // Example: "Amoxicillin 500mg" upper-cases to "AMOXICILLIN 500MG", which contains
                // token "AMOXICILLIN"; the reverse test lets token "PENICILLIN V" match a line
                // named "Penicillin".
                if (DrugMatchesToken(name, token))
                {
                    alerts.Add(new ClinicalAlert
                    {
                        RuleId = "DRUG_ALLERGY",
                        Severity = "High",
                        Message = $"احتمال حساسية: {name} قد يتعارض مع حساسية مسجّلة ({token}).",
                        RecommendedAction = "VerifyWithPatientOrOverride",
                        OverrideAllowed = true,
                        DrugName = name,
                    });
                    // The first matching token wins, so each line gets at most one allergy alert.
                    break;
                }
            }

            // Medium severity never blocks on its own, but this is the only alert here with
            // OverrideAllowed false.
            if (line.IsControlled)
            {
                alerts.Add(new ClinicalAlert
                {
                    RuleId = "CONTROLLED_DRUG",
                    Severity = "Medium",
                    Message = $"دواء مراقب: {name} — تأكد من التشغيلة والشاهد.",
                    RecommendedAction = "WitnessAndBatchRequired",
                    OverrideAllowed = false,
                    DrugName = name,
                });
            }
        }

        // Duplicate therapy within the same dispense — repeated non-empty drug names.
        var dupNames = dispense.Lines
            .Where(l => l.Quantity > 0)
            .Select(l => NormalizeDrugName(l.DrugName))
            .Where(n => n.Length > 0)
            .ToList()
            .GroupBy(n => n)
            .Where(g => g.Count() > 1);
        // One alert per repeated name, not per extra line: three lines "Ibuprofen", " ibuprofen"
        // and "IBUPROFEN" normalize alike and yield one DUPLICATE_LINE alert.
        foreach (var dup in dupNames)
        {
            alerts.Add(new ClinicalAlert
            {
                RuleId = "DUPLICATE_LINE",
                Severity = "Medium",
                Message = $"تكرار في بنود الصرف: {dup.Key}.",
                RecommendedAction = "RemoveDuplicateOrOverride",
                DrugName = dup.Key,
            });
        }

        // Cross-prescription duplicate — same drug name dispensed on a line not tied to this prescription line.
        if (prescription is not null)
        {
            foreach (var rxLine in prescription.Lines)
            {
                var rxName = NormalizeDrugName(rxLine.DrugName);
                if (rxName.Length == 0) continue;
                // A dispense line with the same normalized name but a PrescriptionLineId other
                // than this line's Id, including null, raises the alert; the line linked to this
                // prescription line does not count.
                if (dispense.Lines.Any(l => l.Quantity > 0
                    && NormalizeDrugName(l.DrugName) == rxName && l.PrescriptionLineId != rxLine.Id))
                {
                    alerts.Add(new ClinicalAlert
                    {
                        RuleId = "DUPLICATE_THERAPY",
                        Severity = "Medium",
                        Message = $"علاج مكرر محتمل لـ {rxLine.DrugName} في نفس الصرف.",
                        RecommendedAction = "ConfirmIntentOrOverride",
                        DrugName = rxLine.DrugName,
                    });
                }
            }
        }

        // Drug–drug interactions on names in this dispense — uses the shared catalog contract.
        var dispenseDrugNames = dispense.Lines
            .Where(l => l.Quantity > 0)
            .Select(l => l.DrugName)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();
        // Raw names are passed because FindInteractions normalizes them itself and needs at least
        // two distinct names.
        if (drugInteractions is not null && drugInteractions.Count > 0)
        {
            alerts.AddRange(
                PharmacyDrugInteractionOps.FindInteractions(dispenseDrugNames, drugInteractions));
        }

        return new ClinicalEvaluation { Alerts = alerts };
    }

    /// <summary>Same evaluation surface, but accepts an ad-hoc list of (drugName, prescriptionLineId?) instead of a persisted dispense.</summary>
    public static ClinicalEvaluation EvaluateSaleLines(
        Patient patient,
        IReadOnlyList<(string? DrugName, Guid? PrescriptionLineId)> lines,
        IReadOnlyList<PatientAllergy>? structuredAllergies = null,
        IReadOnlyList<DrugInteraction>? drugInteractions = null)
    {
        if (!PharmacyFeatureFlags.ClinicalEngineEnabled)
        {
            return new ClinicalEvaluation();
        }

        // Each name gets quantity 1 so it passes the positive-quantity filters; no prescription is
        // passed, so DUPLICATE_THERAPY does not run for sale lines.
        var dispense = new PharmacyDispense
        {
            Lines = lines
                .Where(l => !string.IsNullOrWhiteSpace(l.DrugName))
                .Select(l => new PharmacyDispenseLine
                {
                    DrugName = l.DrugName!.Trim(),
                    Quantity = 1m,
                })
                .ToList(),
        };
        return EvaluateDispense(patient, dispense, null, structuredAllergies, drugInteractions);
    }

    /// <summary>
    /// Without a High alert any reason, including none, is accepted; with one, the reason must be
    /// non-blank.
    /// </summary>
    public static Result ValidateOverride(ClinicalEvaluation evaluation, string? overrideReason)
    {
        if (!evaluation.HasBlocking)
        {
            return Result.Ok();
        }

        if (string.IsNullOrWhiteSpace(overrideReason))
        {
            return Result.Fail("VALIDATION", "تنبيه سريري حرج — يلزم سبب override موثّق.");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Legacy tokens are upper-cased and at least two characters; structured substances are trimmed
    /// and upper-cased with no minimum length. Order of the result is not defined.
    /// </summary>
    private static IReadOnlyList<string> CollectAllergyTokens(string? legacyAllergies, IReadOnlyList<PatientAllergy>? structured)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var token in ParseLegacyAllergyTokens(legacyAllergies))
        {
            set.Add(token);
        }

        if (structured is not null)
        {
            foreach (var a in structured)
            {
                if (!string.IsNullOrWhiteSpace(a.Substance))
                {
                    set.Add(a.Substance.Trim().ToUpperInvariant());
                }
            }
        }

        return set.ToList();
    }

    private static IEnumerable<string> ParseLegacyAllergyTokens(string? allergies)
    {
        if (string.IsNullOrWhiteSpace(allergies))
        {
            yield break;
        }

        // Example: "Penicillin; sulfa | A" yields "PENICILLIN" and "SULFA"; "A" is dropped for
        // being under two characters.
        foreach (var part in allergies.Split([',', ';', '|', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var normalized = part.ToUpperInvariant();
            if (normalized.Length >= 2)
            {
                yield return normalized;
            }
        }
    }

    private static bool DrugMatchesToken(string drugName, string allergyToken)
    {
        var drug = drugName.ToUpperInvariant();
        // Both sides are upper-case here, so the ordinal Contains compares case-insensitively in
        // either direction.
        return drug.Contains(allergyToken, StringComparison.Ordinal)
            || allergyToken.Contains(NormalizeDrugName(drugName), StringComparison.Ordinal);
    }

    private static string NormalizeDrugName(string? value)
        => string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim().ToUpperInvariant();
}

/// <summary>
/// Drug-drug interaction matching: substring match on drug-name tokens
/// OR ATC prefix match, case-insensitive.
/// </summary>
public static class PharmacyDrugInteractionOps
{
    public static IReadOnlyList<ClinicalAlert> FindInteractions(
        IReadOnlyList<string> drugNames,
        IReadOnlyList<DrugInteraction> catalog)
    {
        if (catalog.Count == 0 || drugNames.Count < 2)
        {
            return Array.Empty<ClinicalAlert>();
        }

        // Duplicate names collapse to one token, so two lines of the same drug never interact with
        // each other.
        var tokens = drugNames
            .Select(NormalizeDrugToken)
            .Where(n => n.Length >= 2)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (tokens.Count < 2)
        {
            return Array.Empty<ClinicalAlert>();
        }

        var alerts = new List<ClinicalAlert>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in catalog.Where(i => i.IsActive))
        {
            var ruleA = NormalizeDrugToken(row.DrugA);
            var ruleB = NormalizeDrugToken(row.DrugB);
            // A rule side under two characters skips the row even when it has an ATC code.
            if (ruleA.Length < 2 || ruleB.Length < 2)
            {
                continue;
            }

            // drugA is the first token matching side A while some other token matches side B;
            // drugB is the first other token matching side B. Example: tokens WARFARIN and ASPIRIN
            // 100 with row warfarin/aspirin give WARFARIN and ASPIRIN 100.
            var drugA = tokens.FirstOrDefault(n => TokensInteract(n, ruleA, row.AtcA)
                && tokens.Any(m => !string.Equals(m, n, StringComparison.OrdinalIgnoreCase) && TokensInteract(m, ruleB, row.AtcB)));
            var drugB = drugA is null ? null : tokens.FirstOrDefault(n => !string.Equals(n, drugA, StringComparison.OrdinalIgnoreCase)
                && TokensInteract(n, ruleB, row.AtcB));
            if (drugA is null || drugB is null || string.Equals(drugA, drugB, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Sorting the pair makes the key "ASPIRIN 100|WARFARIN" whichever way a row lists
            // them; a later row for the same pair is skipped, so the first row's severity and
            // message win.
            var key = string.Join("|", string.CompareOrdinal(drugA, drugB) < 0 ? new[] { drugA, drugB } : new[] { drugB, drugA });
            if (!seen.Add(key))
            {
                continue;
            }

            alerts.Add(new ClinicalAlert
            {
                RuleId = "DRUG_DRUG_INTERACTION",
                Severity = string.IsNullOrWhiteSpace(row.Severity) ? "High" : row.Severity!,
                Message = string.IsNullOrWhiteSpace(row.Message)
                    ? $"تفاعل دوائي محتمل بين {drugA} و {drugB}."
                    : row.Message!,
                RecommendedAction = "ReviewInteractionOrOverride",
                OverrideAllowed = true,
                DrugName = $"{drugA} + {drugB}",
            });
        }

        return alerts;
    }

    private static bool TokensInteract(string drugToken, string ruleToken, string? atc)
    {
        // Substring in either direction, ignoring case; failing that, the trimmed ATC code must be
        // a prefix of the drug token itself.
        if (drugToken.Contains(ruleToken, StringComparison.OrdinalIgnoreCase)
            || ruleToken.Contains(drugToken, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (!string.IsNullOrWhiteSpace(atc))
        {
            var atcNorm = atc.Trim().ToUpperInvariant();
            return drugToken.StartsWith(atcNorm, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    public static string NormalizeDrugToken(string? value)
        => string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim().ToUpperInvariant();
}
