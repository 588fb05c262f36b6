/*
 * Holds the stateless PMS rules behind reservations, rooms and folios: date checks, state machines
 * for reservation and room status, overlap and room-conflict tests, night counting, and folio line
 * pricing and totals. Status names are compared without regard to case throughout.
 * ValidateFolioLine both checks a line and sets its Amount, and ApplyFolioTotals then sums the
 * stored Amounts into the folio, so lines must be priced before totals are recomputed.
 * TryAddServiceOrderCharge runs both steps in that order. Room-night lines come either all at once
 * from BuildRoomNightLines or one business date at a time from BuildNightRoomChargeLine.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Hospitality;

/// <summary>قواعد PMS تشغيلية ومحاسبية.</summary>
public static class HotelOps
{
    /// <summary>
    /// Only reservations in these states hold a room. HasRoomConflict skips every other state, such
    /// as Tentative, Waitlisted or Cancelled.
    /// </summary>
    internal static readonly HashSet<string> ActiveReservationStates = new(StringComparer.OrdinalIgnoreCase)
    {
        "Confirmed", "Guaranteed", "CheckedIn", "InHouse"
    };

    /// <summary>
    /// Vacant states that rooms may move among freely and that OutOfOrder may return to.
    /// </summary>
    private static readonly HashSet<string> SellableRoomStatuses = new(StringComparer.OrdinalIgnoreCase)
    {
        "VacantClean", "VacantDirty", "Inspected"
    };

    /// <summary>
    /// Departure must be strictly after arrival, so a same-day stay of zero nights is rejected.
    /// </summary>
    public static bool DatesValid(DateOnly arrival, DateOnly departure) =>
        departure > arrival;

    public static Result ValidateReservationDates(DateOnly arrival, DateOnly departure) =>
        DatesValid(arrival, departure)
            ? Result.Ok()
            : Result.Fail("InvalidStayDates", "تاريخ المغادرة يجب أن يكون بعد الوصول.");

    /// <summary>آلة حالات الحجز.</summary>
    public static Result ValidateReservationTransition(string from, string to)
    {
        // Null becomes empty and surrounding spaces are trimmed, so two null or blank states count
        // as equal and return Ok.
        from = (from ?? "").Trim();
        to = (to ?? "").Trim();
        if (from.Equals(to, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        // Lowercasing lets any casing match. An unknown or empty from-state gets no targets, so
        // every change away from it fails. Cancelled, NoShow and Completed have no entry, which
        // makes them terminal.
        var allowed = from.ToLowerInvariant() switch
        {
            "inquiry" => new[] { "Tentative", "Cancelled" },
            "tentative" => new[] { "Confirmed", "Cancelled", "Waitlisted" },
            "confirmed" => new[] { "Guaranteed", "CheckedIn", "Cancelled", "NoShow" },
            "guaranteed" => new[] { "CheckedIn", "Cancelled", "NoShow" },
            "checkedin" => new[] { "InHouse", "CheckedOut" },
            "inhouse" => new[] { "CheckedOut" },
            "checkedout" => new[] { "Completed" },
            "waitlisted" => new[] { "Tentative", "Cancelled" },
            _ => Array.Empty<string>()
        };

        return allowed.Any(s => s.Equals(to, StringComparison.OrdinalIgnoreCase))
            ? Result.Ok()
            : Result.Fail("InvalidTransition", $"لا يمكن تغيير الحجز من {from} إلى {to}.");
    }

    /// <summary>آلة حالات الغرفة.</summary>
    public static Result ValidateRoomStatusTransition(string from, string to)
    {
        from = (from ?? "").Trim();
        to = (to ?? "").Trim();
        if (from.Equals(to, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        // Taking a room out of sale is allowed from any state, including occupied ones.
        if (to.Equals("OutOfOrder", StringComparison.OrdinalIgnoreCase)
            || to.Equals("OutOfService", StringComparison.OrdinalIgnoreCase)
            || to.Equals("Blocked", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        // OutOfOrder may return to the three vacant states, while OutOfService and Blocked can
        // move only to one of the three blocking states above.
        if (from.Equals("OutOfOrder", StringComparison.OrdinalIgnoreCase)
            && SellableRoomStatuses.Contains(to))
        {
            return Result.Ok();
        }

        // An occupied room can only become VacantDirty on leaving. OccupiedClean and OccupiedDirty
        // cannot switch directly to each other.
        if (from.Equals("OccupiedClean", StringComparison.OrdinalIgnoreCase)
            || from.Equals("OccupiedDirty", StringComparison.OrdinalIgnoreCase))
        {
            if (to.Equals("VacantDirty", StringComparison.OrdinalIgnoreCase))
            {
                return Result.Ok();
            }
        }

        // Any move among VacantClean, VacantDirty and Inspected passes here, for example Inspected
        // to VacantDirty.
        if (SellableRoomStatuses.Contains(from) && SellableRoomStatuses.Contains(to))
        {
            return Result.Ok();
        }

        // Checking in a guest occupies a vacant clean or inspected room.
        if ((from.Equals("VacantClean", StringComparison.OrdinalIgnoreCase)
                || from.Equals("Inspected", StringComparison.OrdinalIgnoreCase))
            && (to.Equals("OccupiedClean", StringComparison.OrdinalIgnoreCase)
                || to.Equals("OccupiedDirty", StringComparison.OrdinalIgnoreCase)))
        {
            return Result.Ok();
        }

        if (from.Equals("VacantDirty", StringComparison.OrdinalIgnoreCase)
            && (to.Equals("VacantClean", StringComparison.OrdinalIgnoreCase)
                || to.Equals("Inspected", StringComparison.OrdinalIgnoreCase)))
        {
            return Result.Ok();
        }

        return Result.Fail("InvalidRoomStatus", $"حالة الغرفة {from} → {to} غير مسموحة.");
    }

    /// <summary>
    /// Intervals are half-open. Example: stays of 10–12 and 12–14 give 10&lt;14 true but 12&lt;12
    /// false, so back-to-back bookings do not overlap.
    /// </summary>
    public static bool Overlaps(DateOnly aStart, DateOnly aEnd, DateOnly bStart, DateOnly bEnd) =>
        aStart < bEnd && bStart < aEnd;

    /// <summary>غرفة مسدودة من البيع أو الحجز.</summary>
    public static bool IsRoomBlockedForBooking(HotelRoom room) =>
        room.RoomStatus.Equals("OutOfOrder", StringComparison.OrdinalIgnoreCase)
        || room.RoomStatus.Equals("OutOfService", StringComparison.OrdinalIgnoreCase)
        || room.RoomStatus.Equals("Blocked", StringComparison.OrdinalIgnoreCase);

    /// <summary>تعارض غرفة عند وجود حجز نشط آخر على نفس الغرفة (تجاهل ذات الحجز عند التعديل).</summary>
    public static bool HasRoomConflict(
        IEnumerable<HotelReservation> reservations,
        Guid roomId,
        DateOnly arrival,
        DateOnly departure,
        Guid? excludeReservationId = null)
    {
        foreach (var r in reservations)
        {
            // Lets an edited reservation be checked without clashing with its own stored dates.
            if (excludeReservationId.HasValue && r.Id == excludeReservationId.Value)
            {
                continue;
            }

            if (r.RoomId != roomId || !ActiveReservationStates.Contains(r.State))
            {
                continue;
            }

            if (Overlaps(arrival, departure, r.ArrivalDate, r.DepartureDate))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both sequences are materialised to lists before the count is delegated to HotelAvailability.
    /// </summary>
    public static int CountAvailableRooms(
        IEnumerable<HotelRoom> rooms,
        Guid roomTypeId,
        IEnumerable<HotelReservation> reservations,
        DateOnly arrival,
        DateOnly departure) =>
        HotelAvailability.CountAvailableRoomsForStay(rooms.ToList(), roomTypeId, reservations.ToList(), arrival, departure);

    /// <summary>
    /// Example: arrival on the 10th and departure on the 13th give 3 nights. A departure on or
    /// before the arrival gives 0, never a negative count.
    /// </summary>
    public static int StayNights(DateOnly arrival, DateOnly departure) =>
        Math.Max(0, departure.DayNumber - arrival.DayNumber);

    public static void ApplyFolioTotals(HotelFolio folio)
    {
        // Sums each line's stored Amount, so Amount must already be set on every line.
        folio.GrossAmount = folio.Lines.Sum(l => l.Amount);
        // Tax is rounded per line, half away from zero, before summing. Example: two 0.10 lines at
        // 15% give 0.015, which rounds to 0.02 each, for a tax of 0.04, whereas 0.20 × 15% would
        // be 0.03.
        folio.TaxAmount = folio.Lines.Sum(l => Math.Round(l.Amount * l.TaxRate, 2, MidpointRounding.AwayFromZero));
        folio.TotalAmount = folio.GrossAmount + folio.TaxAmount;
        // PaidAmount is only read, and the balance goes negative when more has been paid than
        // charged.
        folio.BalanceAmount = folio.TotalAmount - folio.PaidAmount;
    }

    public static Result ValidateFolioLine(HotelFolioLine line)
    {
        if (string.IsNullOrWhiteSpace(line.Description))
        {
            return Result.Fail("FolioLine", "وصف البند مطلوب.");
        }

        // A zero unit price passes, but a zero or negative quantity does not.
        if (line.Quantity <= 0 || line.UnitPrice < 0)
        {
            return Result.Fail("FolioLine", "الكمية أو السعر غير صالح.");
        }

        // Amount is set only when the checks pass. Example: 3 × 0.335 = 1.005 rounds to 1.01.
        line.Amount = Math.Round(line.Quantity * line.UnitPrice, 2, MidpointRounding.AwayFromZero);
        return Result.Ok();
    }

    /// <summary>إنشاء بنود ليلية تلقائية من الحجز.</summary>
    public static IReadOnlyList<HotelFolioLine> BuildRoomNightLines(
        HotelReservation reservation,
        string roomTypeName,
        decimal defaultTaxRate = 0.15m)
    {
        var nights = StayNights(reservation.ArrivalDate, reservation.DepartureDate);
        // A stay of zero nights is still charged one night, dated on the arrival date.
        if (nights <= 0)
        {
            nights = 1;
        }

        // A non-positive rate is charged as 0.
        var rate = reservation.RateAmount > 0 ? reservation.RateAmount : 0m;
        var lines = new List<HotelFolioLine>();
        // Produces one line per night, dated arrival + i, so the departure date itself is not
        // charged. LineNo counts from 1 within this list only, and Amount is set directly to the
        // rate because quantity is 1.
        for (var i = 0; i < nights; i++)
        {
            var date = reservation.ArrivalDate.AddDays(i);
            lines.Add(new HotelFolioLine
            {
                Id = Guid.NewGuid(),
                LineNo = i + 1,
                Category = "Room",
                Description = $"إقامة — {roomTypeName} — {date:yyyy-MM-dd}",
                ServiceDate = date,
                Quantity = 1m,
                UnitPrice = rate,
                Amount = rate,
                TaxRate = defaultTaxRate,
                Reference = reservation.Number
            });
        }

        return lines;
    }

    /// <summary>
    /// Matches on the Room category and the service date only, whichever reservation the line came
    /// from.
    /// </summary>
    public static bool FolioHasRoomChargeForDate(HotelFolio folio, DateOnly serviceDate) =>
        folio.Lines.Any(l =>
            l.Category.Equals("Room", StringComparison.OrdinalIgnoreCase)
            && l.ServiceDate == serviceDate);

    public static HotelFolioLine BuildNightRoomChargeLine(
        HotelReservation reservation,
        string roomTypeName,
        DateOnly businessDate,
        decimal defaultTaxRate = 0.15m)
    {
        var rate = reservation.RateAmount > 0 ? reservation.RateAmount : 0m;
        // LineNo is left at 0 rather than numbered against a folio.
        var line = new HotelFolioLine
        {
            Id = Guid.NewGuid(),
            LineNo = 0,
            Category = "Room",
            Description = $"ليلة — {roomTypeName} — {businessDate:yyyy-MM-dd}",
            ServiceDate = businessDate,
            Quantity = 1m,
            UnitPrice = rate,
            Amount = rate,
            TaxRate = defaultTaxRate,
            Reference = reservation.Number
        };
        // Recomputes Amount as 1 × rate rounded to two places. The checks cannot fail here,
        // because the description is never blank, quantity is 1 and rate is at least 0.
        ValidateFolioLine(line);
        return line;
    }

    public static Result TryAddServiceOrderCharge(
        HotelFolio folio,
        HotelServiceOrder order,
        IClock clock)
    {
        // Only a folio whose State is Open, in any casing, accepts charges.
        if (!folio.State.Equals("Open", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("FolioClosed", "حساب النزيل مغلق.");
        }

        // Any order kind other than Restaurant is booked as RoomService.
        var cat = order.OrderKind.Equals("Restaurant", StringComparison.OrdinalIgnoreCase)
            ? "Restaurant"
            : "RoomService";
        // LineNo follows the current line count, and a non-positive quantity becomes 1.
        // ServiceDate is the date part of the clock's UTC time. Amount is left for
        // ValidateFolioLine to fill.
        var line = new HotelFolioLine
        {
            Id = Guid.NewGuid(),
            FolioId = folio.Id,
            LineNo = folio.Lines.Count + 1,
            Category = cat,
            Description = string.IsNullOrWhiteSpace(order.Details)
                ? order.OrderKind + " — " + order.TargetNumber
                : order.Details.Trim(),
            ServiceDate = DateOnly.FromDateTime(clock.UtcNow.DateTime),
            Quantity = order.Quantity <= 0 ? 1m : order.Quantity,
            UnitPrice = order.UnitPrice,
            TaxRate = order.TaxRate,
            Reference = order.Number,
            CreatedAt = clock.UtcNow
        };
        // On failure the folio and order are left unchanged.
        var val = ValidateFolioLine(line);
        if (!val.IsSuccess)
        {
            return val;
        }

        // Totals are recomputed over all lines after the add, then the order is linked back to its
        // folio and line.
        folio.Lines.Add(line);
        ApplyFolioTotals(folio);
        order.FolioId = folio.Id;
        order.FolioLineId = line.Id;
        return Result.Ok();
    }
}
