/*
 * Maps a document's state text to the ordered action names offered for installment contracts,
 * rentals, reservations and trips. Each public method normalizes the state through its own helper
 * and then matches it against fixed state names. Any state not listed falls through to a list
 * holding only "Print", and so does differently cased text such as "active".
 */
namespace LanreRen.Core.Automotive;

public static class AutomotiveActions
{
    public static IReadOnlyList<string> InstallmentNextActions(string state) =>
        CanonicalInstallment(state) switch
        {
            "Draft" => ["Activate", "Cancel", "Print"],
            "Active" => ["PayLine", "SalesCycle", "SyncSchedules", "MarkDefaulted", "EarlySettlement", "Print"],
            "Defaulted" => ["PayLine", "Print"],
            "Completed" => ["Print"],
            _ => ["Print"]
        };

    public static IReadOnlyList<string> RentalNextActions(string state) =>
        CanonicalRental(state) switch
        {
            "Draft" => ["Activate", "Cancel", "Print"],
            "Confirmed" => ["Activate", "Cancel", "Print"],
            "Active" => ["Extend", "Return", "Print"],
            "Returned" => ["Bill", "Close", "Print"],
            "Closed" => ["Print"],
            _ => ["Print"]
        };

    public static IReadOnlyList<string> ReservationNextActions(string state) =>
        CanonicalReservation(state) switch
        {
            "Draft" => ["Activate", "Cancel", "Print"],
            "Active" => ["Convert", "Cancel", "Print"],
            "Converted" => ["Print"],
            _ => ["Print"]
        };

    /// <summary>
    /// Trips differ from the other three kinds: a blank state counts as "Planned" rather than
    /// "Draft", and "Planned" and "Dispatched" offer no "Print".
    /// </summary>
    public static IReadOnlyList<string> TripNextActions(string state) =>
        CanonicalTrip(state) switch
        {
            "Planned" => ["Dispatch", "Cancel"],
            "Dispatched" => ["Deliver"],
            "InTransit" => ["Deliver"],
            "Delivered" => ["Settle", "Bill"],
            "Settled" => ["Bill", "Print"],
            _ => ["Print"]
        };

    /// <summary>
    /// Blank or whitespace-only input becomes the default state, and other input is only trimmed,
    /// so matching stays case-sensitive: " Active " matches, but "ACTIVE" yields only Print.
    /// </summary>
    static string CanonicalReservation(string state) => string.IsNullOrWhiteSpace(state) ? "Draft" : state.Trim();
    static string CanonicalInstallment(string state) => string.IsNullOrWhiteSpace(state) ? "Draft" : state.Trim();
    static string CanonicalRental(string state) => string.IsNullOrWhiteSpace(state) ? "Draft" : state.Trim();
    static string CanonicalTrip(string state) => string.IsNullOrWhiteSpace(state) ? "Planned" : state.Trim();
}
