/*
 * Holds one industry choice whose string form is just its label.
 */
namespace LanreRen.Setup;

internal sealed record IndustryItem(string Code, string Label, string Pack)
{
    public override string ToString() => Label;
}
