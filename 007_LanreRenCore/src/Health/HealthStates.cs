/*
 * Holds string constants for health severities, encounter, lab order, prescription and pharmacy
 * recall states, encounter types and service categories. Being const, each value is copied into
 * every assembly that compiles against it, so a changed value reaches callers only once they are
 * rebuilt.
 */
namespace LanreRen.Core.Health;

/// <summary>
/// The texts do not sort by severity: an ordinal string comparison puts High before Low before
/// Medium.
/// </summary>
public static class ClinicalSeverities
{
    public const string Low = "Low";
    public const string Medium = "Medium";
    public const string High = "High";
}

public static class HealthEncounterStates
{
    public const string Open = "Open";
    public const string Closed = "Closed";
    public const string Billed = "Billed";
    /// <summary>
    /// Cancelled has this same text in the lab order, prescription and encounter sets, so the bare
    /// string alone does not show which set it belongs to.
    /// </summary>
    public const string Cancelled = "Cancelled";
}

public static class HealthEncounterTypes
{
    public const string Outpatient = "Outpatient";
    public const string FollowUp = "FollowUp";
    public const string Emergency = "Emergency";
    public const string Inpatient = "Inpatient";
    public const string Telemedicine = "Telemedicine";
}

/// <summary>
/// Six lab order states. Ordered, Collected and Resulted each have their own value, separate from
/// InProgress.
/// </summary>
public static class HealthLabOrderStates
{
    public const string Ordered = "Ordered";
    public const string Collected = "Collected";
    public const string InProgress = "InProgress";
    public const string Resulted = "Resulted";
    public const string Verified = "Verified";
    public const string Cancelled = "Cancelled";
}

public static class HealthPrescriptionStates
{
    /// <summary>
    /// Draft has the same text in the pharmacy recall states.
    /// </summary>
    public const string Draft = "Draft";
    public const string Issued = "Issued";
    public const string PartiallyDispensed = "PartiallyDispensed";
    public const string Dispensed = "Dispensed";
    public const string Cancelled = "Cancelled";
}

/// <summary>
/// Nine categories; RoomAndBoard is one word with no spaces, so it must be matched exactly as
/// written.
/// </summary>
public static class HealthServiceCategories
{
    public const string Consultation = "Consultation";
    public const string Procedure = "Procedure";
    public const string Laboratory = "Laboratory";
    public const string Radiology = "Radiology";
    public const string Dental = "Dental";
    public const string Physiotherapy = "Physiotherapy";
    public const string Medicine = "Medicine";
    public const string Supply = "Supply";
    public const string RoomAndBoard = "RoomAndBoard";
}

/// <summary>
/// Only three recall states; Closed also appears among encounter states with the same text.
/// </summary>
public static class PharmacyRecallStates
{
    public const string Draft = "Draft";
    public const string Active = "Active";
    public const string Closed = "Closed";
}
