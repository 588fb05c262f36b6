/*
 * Holds string constants for hotel charge categories, folio, housekeeping, maintenance,
 * reservation and room statuses, and service order kinds and statuses. Several texts repeat across
 * sets, such as InProgress, Inspected and RoomService, so a bare string does not identify its set.
 * Const values are compiled into each caller, which must be rebuilt to see a changed value.
 */
namespace LanreRen.Core.Hospitality;

public static class HotelChargeCategories
{
    public const string Room = "Room";
    public const string Restaurant = "Restaurant";
    public const string RoomService = "RoomService";
    public const string Laundry = "Laundry";
    public const string Minibar = "Minibar";
    public const string Other = "Other";
}

/// <summary>
/// Invoiced is a separate state from Closed, so a folio can be Closed without being Invoiced.
/// </summary>
public static class HotelFolioStates
{
    public const string Open = "Open";
    public const string Closed = "Closed";
    public const string Invoiced = "Invoiced";
}

public static class HotelHousekeepingStatuses
{
    public const string Clean = "Clean";
    public const string Dirty = "Dirty";
    public const string InProgress = "InProgress";
    public const string Inspected = "Inspected";
}

/// <summary>
/// None is a real string value here, not null, so a maintenance status of None is a set value and
/// differs from a missing one.
/// </summary>
public static class HotelMaintenanceStatuses
{
    public const string None = "None";
    public const string Required = "Required";
    public const string InProgress = "InProgress";
}

/// <summary>
/// Eleven reservation states, including both CheckedIn and InHouse and both CheckedOut and
/// Completed as distinct texts.
/// </summary>
public static class HotelReservationStates
{
    public const string Inquiry = "Inquiry";
    public const string Tentative = "Tentative";
    public const string Confirmed = "Confirmed";
    public const string Guaranteed = "Guaranteed";
    public const string CheckedIn = "CheckedIn";
    public const string InHouse = "InHouse";
    public const string CheckedOut = "CheckedOut";
    public const string Completed = "Completed";
    public const string Cancelled = "Cancelled";
    public const string NoShow = "NoShow";
    public const string Waitlisted = "Waitlisted";
}

/// <summary>
/// Room statuses combine occupancy and cleanliness in one value, for example VacantDirty, while
/// Inspected matches the housekeeping status text exactly.
/// </summary>
public static class HotelRoomStatuses
{
    public const string VacantClean = "VacantClean";
    public const string VacantDirty = "VacantDirty";
    public const string OccupiedClean = "OccupiedClean";
    public const string OccupiedDirty = "OccupiedDirty";
    public const string Inspected = "Inspected";
    public const string OutOfOrder = "OutOfOrder";
    public const string OutOfService = "OutOfService";
    public const string Blocked = "Blocked";
}

/// <summary>
/// Both kinds have the same text as the matching HotelChargeCategories values, so a kind string
/// equals its charge category string.
/// </summary>
public static class HotelServiceOrderKinds
{
    public const string RoomService = "RoomService";
    public const string Restaurant = "Restaurant";
}

/// <summary>
/// Late is its own status text, separate from InProgress.
/// </summary>
public static class HotelServiceOrderStatuses
{
    public const string New = "New";
    public const string InProgress = "InProgress";
    public const string Late = "Late";
    public const string Completed = "Completed";
    public const string Cancelled = "Cancelled";
}
