namespace LanreRen.Core.Activity;

/// <summary>
/// Catalogue ids of the operational DNA steps (see ActivityOperationalDnaRegistry); each id is
/// the step code without its "ACT." prefix, in lower case.
/// </summary>
public static class ActivityIds
{
    public const string IdentificationConfirmed = "identification_confirmed";
    public const string PaymentCoherenceVerified = "payment_coherence_verified";
    public const string PickingAvailabilityVerified = "picking_availability_verified";
    public const string TechnicalAvailabilityConfirmed = "technical_availability_confirmed";
    public const string DirectValidationOnDelivery = "direct_validation_on_delivery";
    public const string DeliveryNoticeRegistered = "delivery_notice_registered";
    public const string ClosedAfterArrival = "closed_after_arrival";
}
