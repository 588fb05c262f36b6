namespace LanreRen.Core.Activity;

/// <summary>
/// Rows carrying an activity code can be checked against the requested context; a null code means
/// the row is untagged.
/// </summary>
public interface IOperatingActivityScoped
{
    string? ActivityCode { get; set; }
}

/// <summary>
/// Rows of an activity setup list: category and industry-group headers group the Activity rows
/// beneath them.
/// </summary>
public enum ActivitySetupRowKind
{
    CategoryHeader,
    IndustryGroupHeader,
    Activity,

    /// <summary>Same row kinds under the names the setup picker and the display builder use.</summary>
    Category = CategoryHeader,
    IndustryHeader = IndustryGroupHeader,
    Subcategory = IndustryGroupHeader,
}
