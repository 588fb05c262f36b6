/*
 * Positional record grouping four strings: activity code, document type, label and kind.
 */
using System.Collections.Concurrent;

namespace LanreRen.Core.Output;

public static partial class ActivityPrintDocTypeRegistry
{
    public sealed record ActivityPrintEntry(
        string ActivityCode,
        string DocType,
        string LabelAr,
        string Kind);
}
