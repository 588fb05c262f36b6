/*
 * FieldPolicyRules.Resolve picks the widest mode among rows for one field, with doc type, field
 * and mode compared in any case. The Phone row never counts, values Resolve does not recognise do
 * not win, and no matching row gives View.
 */
using LanreRen.Core.Security;

namespace LanreRen.Tests.Core;

public class FieldPolicyRulesTests
{
    [Theory]
    [InlineData("View")]
    [InlineData("Hidden", "HIDDEN")]
    [InlineData("ReadOnly", "hide", "read-only")]
    [InlineData("View", "Hidden", "ReadOnly", "visible")]
    public void The_widest_mode_among_the_roles_wins_and_no_row_means_View(string expected, params string[] modes)
    {
        var rows = modes
            .Select(m => new FieldPolicy { DocType = "PARTY", Field = "taxid", Mode = m })
            .Append(new FieldPolicy { DocType = "party", Field = "Phone", Mode = "View" })
            .ToList();

        Assert.Equal(expected, FieldPolicyRules.Resolve(rows, "party", "TaxId"));
    }
}
