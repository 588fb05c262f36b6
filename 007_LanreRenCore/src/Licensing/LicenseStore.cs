/*
 * Keeps this machine's license state in a JSON file and reports a status whose Allowed flag says
 * whether use may continue. Current reads the file, creating a trial record on first use. It
 * checks any stored code with LicenseSigner.Evaluate and otherwise measures the remaining trial.
 * Activate stores a code only after it evaluates as valid, and StartTrial writes a trial only when
 * nothing is stored yet; both end by calling Current. Each write creates the folder first.
 */
using System.Text.Json;

namespace LanreRen.Core.Licensing;

public sealed class LicenseStore
{
    /// <summary>
    /// Indented output applies only to writes. Reads use default options, so property names must
    /// match exactly.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public LicenseStore(string filePath) => FilePath = filePath;

    public string FilePath { get; }

    /// <summary>
    /// Machine-wide license.json under the common application data folder.
    /// </summary>
    public static string DefaultFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "TELRINIA",
        "license.json");

    public static LicenseStore Machine() => new(DefaultFilePath);

    /// <summary>
    /// May write the file: a missing or unreadable file, or one with neither a code nor a trial
    /// start, gets a trial record first.
    /// </summary>
    public LicenseStatus Current(DateTimeOffset now)
    {
        var stored = ReadOrCreateTrial(now);

        // A stored code takes precedence over the trial. If the code fails evaluation, the result
        // is locked or expired even when trial days remain.
        if (!string.IsNullOrWhiteSpace(stored.Code))
        {
            var status = LicenseSigner.Evaluate(stored.Code, now);
            if (status.Valid)
            {
                // Rounded up: 4.2 days left gives 5 and a warning, while 5.1 gives 6 and no
                // warning.
                var licensedDays = (int)Math.Ceiling((status.Document!.ExpiresAt - now).TotalDays);
                return new LicenseStatus
                {
                    Valid = true,
                    Allowed = true,
                    Warning = licensedDays <= 5,
                    DaysRemaining = Math.Max(0, licensedDays),
                    Mode = "licensed",
                    Message = licensedDays <= 5 ? $"الترخيص ساري — يتبقى {licensedDays} يوماً." : "الترخيص ساري.",
                    Document = status.Document
                };
            }

            return new LicenseStatus
            {
                Valid = false,
                Allowed = false,
                Expired = status.Expired,
                Invalid = status.Invalid,
                Missing = status.Missing,
                Mode = status.Expired ? "expired" : "locked",
                Message = status.Message,
                Document = status.Document
            };
        }

        var startedAt = stored.TrialStartedAt ?? now;
        // Stored days that are zero or negative fall back to 15.
        var trialDays = stored.TrialDays > 0 ? stored.TrialDays : 15;
        var trialEnd = startedAt.AddDays(trialDays);
        // Example: a 15-day trial started 10 days 2 hours ago leaves 4.92 days, shown as 5. At or
        // past the end, the trial is expired.
        var days = (int)Math.Ceiling((trialEnd - now).TotalDays);
        if (days > 0)
        {
            return new LicenseStatus
            {
                Valid = false,
                Allowed = true,
                IsTrial = true,
                Warning = true,
                DaysRemaining = days,
                TrialEndsAt = trialEnd,
                Mode = "trial",
                Message = $"نسخة تجريبية — أدخل كود الترخيص قبل انتهاء المدة. متبقي {days} من {trialDays} يوماً."
            };
        }

        return new LicenseStatus
        {
            Valid = false,
            Allowed = false,
            IsTrial = true,
            TrialExpired = true,
            DaysRemaining = 0,
            TrialEndsAt = trialEnd,
            Mode = "trial_expired",
            Message = "انتهت الفترة التجريبية (15 يوماً). أدخل كود الترخيص للمتابعة."
        };
    }

    /// <summary>
    /// A code that fails evaluation is returned as is, and the file is left untouched.
    /// </summary>
    public LicenseStatus Activate(string code, DateTimeOffset now)
    {
        var status = LicenseSigner.Evaluate(code, now);
        if (!status.Valid || status.Document is null) return status;

        EnsureDirectory();
        // Existing trial fields are carried over, so the trial start and length survive
        // activation.
        var existing = ReadRaw();
        var stored = new StoredLicense
        {
            Code = code.Trim(),
            ActivatedAt = now,
            CompanyName = status.Document.CompanyName,
            Phone = status.Document.Phone,
            RegistryNumber = status.Document.RegistryNumber,
            Activity = status.Document.Activity,
            ExpiresAt = status.Document.ExpiresAt,
            TrialStartedAt = existing?.TrialStartedAt,
            TrialDays = existing?.TrialDays > 0 ? existing!.TrialDays : 15
        };
        File.WriteAllText(FilePath, JsonSerializer.Serialize(stored, JsonOptions));
        return Current(now);
    }

    /// <summary>
    /// Only reports the status when a code or a trial start is already stored. Days that are zero
    /// or negative become 15.
    /// </summary>
    public LicenseStatus StartTrial(DateTimeOffset now, int days = 15)
    {
        EnsureDirectory();
        var existing = ReadRaw();
        if (existing is not null && (!string.IsNullOrWhiteSpace(existing.Code) || existing.TrialStartedAt is not null))
            return Current(now);

        var stored = new StoredLicense { TrialStartedAt = now, TrialDays = days > 0 ? days : 15 };
        File.WriteAllText(FilePath, JsonSerializer.Serialize(stored, JsonOptions));
        return Current(now);
    }

    /// <summary>
    /// Backfills a trial start into a file that has neither a code nor a trial, or writes a fresh
    /// 15-day trial when no file can be read.
    /// </summary>
    private StoredLicense ReadOrCreateTrial(DateTimeOffset now)
    {
        var existing = ReadRaw();
        if (existing is not null)
        {
            if (existing.TrialStartedAt is null && string.IsNullOrWhiteSpace(existing.Code))
            {
                existing.TrialStartedAt = now;
                existing.TrialDays = existing.TrialDays > 0 ? existing.TrialDays : 15;
                EnsureDirectory();
                File.WriteAllText(FilePath, JsonSerializer.Serialize(existing, JsonOptions));
            }
            return existing;
        }

        EnsureDirectory();
        var trial = new StoredLicense { TrialStartedAt = now, TrialDays = 15 };
        File.WriteAllText(FilePath, JsonSerializer.Serialize(trial, JsonOptions));
        return trial;
    }

    private StoredLicense? ReadRaw()
    {
        // A missing file and any read or parse error both yield null, which callers treat as no
        // license record.
        if (!File.Exists(FilePath)) return null;
        try
        {
            return JsonSerializer.Deserialize<StoredLicense>(File.ReadAllText(FilePath));
        }
        catch
        {
            return null;
        }
    }

    private void EnsureDirectory()
    {
        var dir = Path.GetDirectoryName(FilePath);
        // A bare file name has no directory part, so no folder is created.
        if (!string.IsNullOrWhiteSpace(dir)) Directory.CreateDirectory(dir);
    }

    /// <summary>
    /// The serialized file shape. TrialDays stays 15 when the property is absent from the JSON.
    /// </summary>
    private sealed class StoredLicense
    {
        public string Code { get; set; } = "";
        public DateTimeOffset ActivatedAt { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
        public string CompanyName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string RegistryNumber { get; set; } = "";
        public string Activity { get; set; } = "";
        public DateTimeOffset? TrialStartedAt { get; set; }
        public int TrialDays { get; set; } = 15;
    }
}
