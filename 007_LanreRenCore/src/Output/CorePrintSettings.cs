/*
 * Print options with their defaults, and helpers that read and write them as JSON. Parse never
 * throws for a JsonException and always returns an instance.
 */
namespace LanreRen.Core.Output;

public sealed class CorePrintSettings
{
    public bool EnablePrinting { get; set; } = true;
    public bool PreviewFirst { get; set; } = true;
    public bool LogPrint { get; set; } = true;
    public bool LogPreview { get; set; } = true;
    public bool LogPdfDownload { get; set; } = true;
    public string DefaultPaperSize { get; set; } = "A4";
    public string DefaultOrientation { get; set; } = "Portrait";
    public string DefaultLocale { get; set; } = "ar-EG";
    public bool ShowPageNumbers { get; set; } = true;
}

public static class CorePrintSettingsStore
{
    /// <summary>
    /// Blank text, a JSON null literal and malformed JSON all yield default settings. Properties
    /// missing from the JSON keep their initializer values. Property names match case-sensitively
    /// under default serializer options.
    /// </summary>
    public static CorePrintSettings Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new CorePrintSettings();
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<CorePrintSettings>(json) ?? new CorePrintSettings();
        }
        catch (System.Text.Json.JsonException)
        {
            return new CorePrintSettings();
        }
    }

    public static string Serialize(CorePrintSettings settings) =>
        System.Text.Json.JsonSerializer.Serialize(settings);
}
