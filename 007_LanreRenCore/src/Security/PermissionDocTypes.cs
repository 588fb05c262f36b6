/*
 * Maps each business area's document kinds to the string keys used as permission document types.
 * Most keys follow a lowercase area.kind pattern, but the HR set uses upper-case HR- codes and its
 * Employee key is plain employee. Since these are const strings, each caller holds its own copy
 * and needs a rebuild to see a changed key.
 */
namespace LanreRen.Core.Security;

public static class AuditPermissionDocTypes
{
    public const string Trail = "audit.trail";
}

public static class AutomotivePermissionDocTypes
{
    public const string Vehicle = "automotive.vehicle";
    public const string Installment = "automotive.installment";
    public const string Rental = "automotive.rental";
    /// <summary>
    /// This key has three dot-separated parts, automotive.truck.trip, unlike the two-part keys
    /// around it.
    /// </summary>
    public const string Trip = "automotive.truck.trip";
    /// <summary>
    /// The member is SaleWorkflow but the key is automotive.sale.
    /// </summary>
    public const string SaleWorkflow = "automotive.sale";
    public const string Commission = "automotive.commission";
    public const string Reservation = "automotive.reservation";
    public const string Collections = "automotive.collections";
}

public static class CoaPermissionDocTypes
{
    /// <summary>
    /// Account uses the accounting prefix, while the rest of this set uses coa.
    /// </summary>
    public const string Account = "accounting.account";
    public const string Renumber = "coa.renumber";
    public const string Rollback = "coa.rollback";
    public const string Segment = "coa.segment";
    public const string Balance = "coa.balance";
}

public static class CrmPermissionDocTypes
{
    public const string Lead = "crm.lead";
    public const string Opportunity = "crm.opportunity";
    public const string Party = "crm.party";
}

public static class DataPortabilityPermissionDocTypes
{
    /// <summary>
    /// The key data.portability is the area name alone, with no separate kind segment.
    /// </summary>
    public const string Batch = "data.portability";
}

public static class FinancePermissionDocTypes
{
    /// <summary>
    /// Only one finance key is defined here.
    /// </summary>
    public const string Migration = "finance.migration";
}

public static class HealthPermissionDocTypes
{
    public const string Patient = "health.patient";
    public const string Practitioner = "health.practitioner";
    public const string Service = "health.service";
    public const string Appointment = "health.appointment";
    public const string Encounter = "health.encounter";
    public const string Prescription = "health.prescription";
    /// <summary>
    /// The member is LabOrder but the key is health.lab.
    /// </summary>
    public const string LabOrder = "health.lab";
}

public static class HrPermissionDocTypes
{
    /// <summary>
    /// HR keys are short upper-case codes with an HR- prefix, not dotted pairs, so a check that
    /// splits keys on dots will not split these.
    /// </summary>
    public const string Department = "HR-DEPT";
    public const string Position = "HR-POS";
    public const string Leave = "HR-LEAVE";
    public const string LeaveType = "HR-LTYPE";
    public const string Attendance = "HR-ATT";
    public const string AttendanceDevice = "HR-DEV";
    public const string Requisition = "HR-REQ";
    public const string Candidate = "HR-CAND";
    public const string Application = "HR-APP";
    public const string Interview = "HR-INT";
    public const string Offer = "HR-OFFER";
    public const string Performance = "HR-PERF";
    public const string Training = "HR-TRAIN";
    public const string Succession = "HR-SUCC";
    public const string PayrollSlip = "HR-SLIP";
    public const string Onboarding = "HR-ONB";
    public const string Offboarding = "HR-OFF";
    public const string Case = "HR-CASE";
    public const string LeaveBalance = "HR-BAL";
    /// <summary>
    /// Employee is lowercase employee with no prefix, unlike the other HR codes.
    /// </summary>
    public const string Employee = "employee";
}

public static class PlatformPermissionDocTypes
{
    /// <summary>
    /// The only platform key is the workflow definition.
    /// </summary>
    public const string WorkflowDefinition = "platform.workflow";
}

/// <summary>
/// Combines two areas in one class; POS keys start with pos. and bakery keys start with bakery.
/// </summary>
public static class VerticalPermissionDocTypes
{
    public const string PosOrder = "pos.order";
    public const string PosShift = "pos.shift";
    public const string BakeryRecipe = "bakery.recipe";
    public const string BakeryProduction = "bakery.production";
    public const string BakeryDispatch = "bakery.dispatch";
    public const string BakeryWaste = "bakery.waste";
    public const string BakeryQuality = "bakery.quality";
}
