namespace LanreRen.Core.Hospitality;

/// <summary>
/// Room availability of one room type for a stay.
/// </summary>
public static class HotelAvailability
{
    /// <summary>
    /// Rooms of the type that are not blocked and have no active reservation overlapping the stay,
    /// less the active overlapping reservations of that type that have no room yet; never below
    /// zero. Stays are half-open, as in HotelOps.Overlaps.
    /// </summary>
    public static int CountAvailableRoomsForStay(
        IReadOnlyList<HotelRoom> rooms,
        Guid roomTypeId,
        IReadOnlyList<HotelReservation> reservations,
        DateOnly arrival,
        DateOnly departure)
    {
        var free = rooms.Count(room =>
            room.RoomTypeId == roomTypeId
            && !HotelOps.IsRoomBlockedForBooking(room)
            && !HotelOps.HasRoomConflict(reservations, room.Id, arrival, departure));

        var unassigned = reservations.Count(r =>
            r.RoomId is null
            && r.RoomTypeId == roomTypeId
            && HotelOps.ActiveReservationStates.Contains(r.State)
            && HotelOps.Overlaps(arrival, departure, r.ArrivalDate, r.DepartureDate));

        return Math.Max(0, free - unassigned);
    }
}
