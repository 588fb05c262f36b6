/*
 * Stateless clinic helpers: a specialty catalog whose template keys feed DefaultTemplateJson, a
 * scored search for likely duplicate patients, a check that an appointment falls in working hours
 * and clear of blocks, and the next waiting-queue number. Each works only on the values passed in,
 * so callers load patients, schedules, blocks and queue entries first.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Health;

public static class HealthClinicDeepOps
{
    /// <summary>
    /// Fourteen specialties with code, English and Arabic names and template key; a new list is
    /// built on each call.
    /// </summary>
    public static IReadOnlyList<HealthSpecialtyCatalogEntry> DefaultSpecialtyCatalog() =>
    [
        new("internal_medicine", "Internal medicine", "باطنة", "tpl_internal"),
        new("pediatrics", "Pediatrics", "أطفال", "tpl_pediatrics"),
        new("obgyn", "OB/GYN", "نساء وتوليد", "tpl_obgyn"),
        new("dermatology", "Dermatology", "جلدية", "tpl_dermatology"),
        new("dental", "Dental", "أسنان", "tpl_dental"),
        new("ophthalmology", "Ophthalmology", "عيون", "tpl_ophthalmology"),
        new("ent", "ENT", "أنف وأذن", "tpl_ent"),
        new("orthopedics", "Orthopedics", "عظام", "tpl_orthopedics"),
        new("cardiology", "Cardiology", "قلب", "tpl_cardiology"),
        new("neurology", "Neurology", "مخ وأعصاب", "tpl_neurology"),
        new("psychiatry", "Psychiatry", "نفسية", "tpl_psychiatry"),
        new("physiotherapy", "Physiotherapy", "علاج طبيعي", "tpl_physio"),
        new("nutrition", "Nutrition", "تغذية", "tpl_nutrition"),
        new("general_surgery", "General surgery", "جراحة عامة", "tpl_surgery")
    ];

    /// <summary>
    /// Only five keys get specialty-specific sections; every other key, including catalog keys such
    /// as tpl_internal or tpl_ent and unknown ones, falls back to the generic
    /// history/vitals/exam/assessment/plan layout.
    /// </summary>
    public static string DefaultTemplateJson(string templateKey) =>
        templateKey switch
        {
            "tpl_pediatrics" => """{"sections":["growth","vaccination","pediatric_exam"]}""",
            "tpl_obgyn" => """{"sections":["lmp","ob_history","gyn_history","gestational_age"]}""",
            "tpl_dermatology" => """{"sections":["lesion_site","morphology","distribution","images"]}""",
            "tpl_ophthalmology" => """{"sections":["visual_acuity","iop","refraction","fundus"]}""",
            "tpl_dental" => """{"sections":["tooth_chart","periodontal","findings","plan"]}""",
            _ => """{"sections":["history","vitals","exam","assessment","plan"]}"""
        };

    public static IReadOnlyList<PatientDuplicateCandidate> FindDuplicatePatients(
        IEnumerable<Patient> candidates,
        string? nationalId,
        string? phone,
        string? name,
        DateTimeOffset? birthDate)
    {
        var list = new List<PatientDuplicateCandidate>();
        foreach (var p in candidates)
        {
            var score = 0;
            var reasons = new List<string>();
            if (!string.IsNullOrWhiteSpace(nationalId) && string.Equals(p.NationalId, nationalId.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                score += 100;
                reasons.Add("national_id");
            }

            // Both sides go through NormalizePhone, so "+1 555 012 3456" (digits 15550123456) and
            // "555-012-3456" both reduce to 550123456 and match.
            if (!string.IsNullOrWhiteSpace(phone) && string.Equals(NormalizePhone(p.Phone), NormalizePhone(phone), StringComparison.Ordinal))
            {
                score += 40;
                reasons.Add("phone");
            }

            if (!string.IsNullOrWhiteSpace(name) && p.Name.Contains(name.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                score += 20;
                reasons.Add("name");
            }

            if (birthDate.HasValue && p.BirthDate.HasValue && p.BirthDate.Value.Date == birthDate.Value.Date)
            {
                score += 30;
                reasons.Add("birth_date");
            }

            // Weights are national ID 100, phone 40, birth date 30 and name 20, so a phone match
            // alone qualifies, but a name or birth date alone does not; the two together score 50
            // and are kept.
            if (score >= 40)
                list.Add(new PatientDuplicateCandidate(p.Id, p.FileNumber, p.Name, score, reasons));
        }

        // The sort is stable, so ties keep input order, and only the top 10 are returned.
        return list.OrderByDescending(x => x.Score).Take(10).ToList();
    }

    /// <summary>
    /// After the overbook bypass, returns the first failure among: no active row for the weekday,
    /// StartAt outside every row, or overlap with one of this practitioner's blocks.
    /// </summary>
    public static Result ValidateWithinSchedule(
        HealthAppointment appointment,
        HealthPractitioner practitioner,
        IReadOnlyList<HealthPractitionerSchedule> weekly,
        IReadOnlyList<HealthScheduleBlock> blocks)
    {
        if (appointment.AllowOverbook)
            return Result.Ok();

        var when = appointment.StartAt;
        var dow = (int)when.DayOfWeek;
        // weekly is filtered only by IsActive and weekday, not by practitioner, so callers pass
        // this practitioner's rows; weekday numbering is .NET's, with Sunday as 0.
        var daySchedules = weekly.Where(s => s.IsActive && s.DayOfWeek == dow).ToList();
        if (daySchedules.Count == 0)
            return Result.Fail("VALIDATION", "لا يوجد جدول عمل للطبيب في هذا اليوم.");
        // Clock time is read in StartAt's own offset, and the end bound is exclusive: with hours
        // 09:00–17:00, a 17:00 start fails.
        var time = TimeOnly.FromDateTime(when.DateTime);
        if (!daySchedules.Any(s => time >= s.StartTime && time < s.EndTime))
            return Result.Fail("VALIDATION", "الموعد خارج ساعات عمل الطبيب.");
        // The overlap test is half-open, so an 11:00–11:15 appointment next to a 10:00–11:00 block
        // is not blocked.
        var blocked = blocks.Any(b => b.PractitionerId == practitioner.Id &&
                                      appointment.StartAt < b.EndAt && appointment.EndAt > b.StartAt);
        if (blocked)
            return Result.Fail("CONFLICT", "الطبيب في إجازة/حظر في هذا الوقت.");
        _ = practitioner.MaxDailyAppointments;
        return Result.Ok();
    }

    public static int NextQueueNumber(IEnumerable<HealthWaitingQueueEntry> todayEntries, string priority)
    {
        // Existing numbers 3 and 7 give 8, and an empty day gives 1; gaps are not reused.
        var max = todayEntries.Select(e => e.QueueNumber).DefaultIfEmpty(0).Max();
        // Emergency, in any casing, also gets the next unused number, with a floor of 1.
        if (string.Equals(priority, "Emergency", StringComparison.OrdinalIgnoreCase))
            return Math.Max(1, max + 1);
        return max + 1;
    }

    private static string NormalizePhone(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";
        // char.IsDigit keeps any Unicode decimal digit; keeping the last nine drops country and
        // trunk prefixes, and shorter numbers are compared whole.
        var digits = new string(value.Where(char.IsDigit).ToArray());
        return digits.Length < 9 ? digits : digits[^9..];
    }
}

public readonly record struct HealthSpecialtyCatalogEntry(string Code, string NameEn, string NameAr, string TemplateKey);

public readonly record struct PatientDuplicateCandidate(
    Guid PatientId,
    string FileNumber,
    string Name,
    int Score,
    IReadOnlyList<string> Reasons);
