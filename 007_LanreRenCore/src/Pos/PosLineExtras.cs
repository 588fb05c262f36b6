using System.Text.Json;

namespace LanreRen.Core.Pos;

/// <summary>
/// What a line's ModifiersJson holds: the picked modifiers and, for a combo sale, the product
/// chosen for each combo slot. Either an object {"modifiers": [...], "combo": {"selections":
/// [...]}} or, in its short form, just the modifier array.
/// </summary>
public sealed class PosLineExtras
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public List<PosModifierPick> Modifiers { get; set; } = new();
    public ComboPick? Combo { get; set; }

    /// <summary>
    /// The combo sold on the line; each selection is depleted in place of the line product.
    /// </summary>
    public sealed class ComboPick
    {
        public Guid ComboId { get; set; }
        public List<ComboSelection> Selections { get; set; } = new();
    }

    /// <summary>
    /// The product chosen for one slot of a combo.
    /// </summary>
    public sealed class ComboSelection
    {
        public string? Slot { get; set; }
        public Guid ProductId { get; set; }
    }

    /// <summary>
    /// Returns null for a null, blank or unreadable value, so a bad payload never fails a sale.
    /// Property names match case-insensitively.
    /// </summary>
    public static PosLineExtras? Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.ValueKind switch
            {
                JsonValueKind.Object => doc.RootElement.Deserialize<PosLineExtras>(Options),
                JsonValueKind.Array => new PosLineExtras
                {
                    Modifiers = doc.RootElement.Deserialize<List<PosModifierPick>>(Options) ?? new()
                },
                _ => null
            };
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
