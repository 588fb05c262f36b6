/*
 * Holds process-wide pharmacy switches as mutable static properties, all on by default, beside a
 * string key for each. A change affects every caller in the process; the clinical engine returns
 * an empty evaluation while ClinicalEngineEnabled is false.
 */
namespace LanreRen.Core.Health;

/// <summary>
/// In-process feature flags for pharmacy v2.
/// </summary>
public static class PharmacyFeatureFlags
{
    public const string ClinicalEngine = "pharmacy.clinical_engine";
    public const string RecallBlock = "pharmacy.recall_block";
    public const string FefoSuggest = "pharmacy.fefo_suggest";
    public const string StrictStock = "pharmacy.strict_stock";
    public const string FefoEnforcePost = "pharmacy.fefo_enforce_post";
    public const string CounselingRequired = "pharmacy.counseling_required";

    public static bool ClinicalEngineEnabled { get; set; } = true;
    public static bool RecallBlockEnabled { get; set; } = true;
    public static bool FefoSuggestEnabled { get; set; } = true;
    public static bool StrictStockEnabled { get; set; } = true;
    public static bool FefoEnforceOnPost { get; set; } = true;
    public static bool CounselingRequiredForRx { get; set; } = true;
}
