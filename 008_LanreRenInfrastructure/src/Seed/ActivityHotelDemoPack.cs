/*
 * Seeds a demo hotel for a newly provisioned company whose industry code marks it as a dedicated
 * hotel PMS. It adds one property, two room types, a default rate plan with a price for each room
 * type, ten rooms, one guest and one upcoming reservation. EnsureAsync does not throw on these
 * outcomes; it returns an anonymous object that either gives the reason for skipping or reports
 * the new property id and the room count. Every entity it adds carries the request's tenant,
 * company and branch ids and the supplied timestamp. The entities link to each other through Guids
 * generated in memory, so one SaveChangesAsync writes them all together.
 */
using Microsoft.EntityFrameworkCore;
using LanreRen.Core.Hospitality;
using LanreRen.Infrastructure.Persistence;

namespace LanreRen.Infrastructure.Seed;

/// <summary>Demo rooms, guest, and reservation for a dedicated-PMS property.</summary>
public static class ActivityHotelDemoPack
{
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Companies in other industries get a skip result, and nothing is added to the context.
        if (!HotelPmsCapability.IsDedicated(request.IndustryCode))
        {
            return new { skipped = true, reason = "not_hotel_pms" };
        }

        // This is the repeat-run guard: if the company already has any property, the method
        // returns a skip instead of seeding again. Only the properties table is checked.
        if (await db.HotelProperties.AnyAsync(p => p.CompanyId == request.CompanyId, ct))
        {
            return new { skipped = true, reason = "already_seeded" };
        }

        // The id is created client-side so the room types, rooms, guest and reservation can
        // reference the property before anything is saved.
        var propertyId = Guid.NewGuid();
        // Country and currency fall back to EG and EGP when the request leaves them null. The
        // business date comes from now.DateTime, which is the offset's own clock time, not a UTC
        // conversion.
        db.HotelProperties.Add(new HotelProperty
        {
            Id = propertyId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            Code = "HT-DEMO",
            Name = "فندق تجريبي",
            City = "القاهرة",
            CountryCode = request.CountryCode ?? "EG",
            CurrencyCode = request.CurrencyCode ?? "EGP",
            StarClass = "4",
            CheckInTime = new TimeOnly(14, 0),
            CheckOutTime = new TimeOnly(12, 0),
            CurrentBusinessDate = DateOnly.FromDateTime(now.DateTime),
            CreatedAt = now
        });

        var stdId = Guid.NewGuid();
        var dlxId = Guid.NewGuid();
        db.HotelRoomTypes.AddRange(
            new HotelRoomType
            {
                Id = stdId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                PropertyId = propertyId,
                Code = "STD",
                Name = "غرفة قياسية",
                MaxAdults = 2,
                DefaultRate = 850m,
                CreatedAt = now
            },
            new HotelRoomType
            {
                Id = dlxId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                PropertyId = propertyId,
                Code = "DLX",
                Name = "غرفة ديلوكس",
                MaxAdults = 3,
                DefaultRate = 1200m,
                CreatedAt = now
            });

        var planId = Guid.NewGuid();
        db.HotelRatePlans.Add(new HotelRatePlan
        {
            Id = planId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            PropertyId = propertyId,
            Code = "BAR",
            Name = "أفضل سعر متاح",
            CurrencyCode = request.CurrencyCode ?? "EGP",
            IsDefault = true,
            Status = "Active",
            CreatedAt = now
        });
        // These nightly rates repeat each room type's DefaultRate. If one is changed without the
        // other, the seeded plan and the room type disagree.
        db.HotelRatePlanPrices.AddRange(
            new HotelRatePlanPrice
            {
                Id = Guid.NewGuid(),
                RatePlanId = planId,
                RoomTypeId = stdId,
                NightlyRate = 850m,
                CreatedAt = now
            },
            new HotelRatePlanPrice
            {
                Id = Guid.NewGuid(),
                RatePlanId = planId,
                RoomTypeId = dlxId,
                NightlyRate = 1200m,
                CreatedAt = now
            });

        for (var floor = 1; floor <= 2; floor++)
        {
            // Positions 1 to 3 on each floor use the standard type and positions 4 to 5 use
            // deluxe, giving six standard and four deluxe rooms.
            for (var n = 1; n <= 5; n++)
            {
                // The room number is the floor digit followed by the position padded to two
                // digits. For example, floor 1 with n 3 gives "103", and floor 2 with n 5 gives
                // "205".
                var roomNumber = $"{floor}{n:D2}";
                db.HotelRooms.Add(new HotelRoom
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    PropertyId = propertyId,
                    RoomTypeId = n <= 3 ? stdId : dlxId,
                    RoomNumber = roomNumber,
                    Floor = floor.ToString(),
                    Building = "A",
                    RoomStatus = "VacantClean",
                    CreatedAt = now
                });
            }
        }

        var guestId = Guid.NewGuid();
        db.HotelGuests.Add(new HotelGuest
        {
            Id = guestId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            PropertyId = propertyId,
            Code = "G-00001",
            DisplayName = "أحمد النزيل",
            Phone = "+201000000001",
            CreatedAt = now
        });

        // Arrival is the next calendar day by now's clock date, and departure is two nights later.
        // For example, now on the 10th gives arrival on the 11th and departure on the 13th. The
        // reservation names a room type only, not a specific room.
        var arrival = DateOnly.FromDateTime(now.DateTime.AddDays(1));
        var departure = arrival.AddDays(2);
        db.HotelReservations.Add(new HotelReservation
        {
            Id = Guid.NewGuid(),
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            BranchId = request.BranchId,
            PropertyId = propertyId,
            Number = "HT-RSV-00001",
            GuestName = "أحمد النزيل",
            GuestId = guestId,
            RoomTypeId = stdId,
            ArrivalDate = arrival,
            DepartureDate = departure,
            Adults = 2,
            RateAmount = 850m,
            CurrencyCode = request.CurrencyCode ?? "EGP",
            State = "Confirmed",
            Channel = "WalkIn",
            CreatedAt = now
        });

        await db.SaveChangesAsync(ct);
        // The room count of 10 is fixed here and matches the 2 × 5 loop, so it must be updated if
        // the loop bounds change.
        return new { seeded = true, propertyId, rooms = 10 };
    }
}
