/*
 * Declares an assistant that returns proposals for a person to approve, plus a fixed
 * implementation. NullAiAssistant makes no outside call: it puts the country and industry into a
 * summary and an anonymous draft with three default roles and two module codes.
 */
namespace LanreRen.Core.Ai;

/// <summary>
/// Drafts proposals for a person to review; an assistant never applies anything itself.
/// </summary>
public interface IAiAssistant
{
    AiProposal ProposeCompanySetup(string country, string industry);
}

public sealed class AiProposal
{
    public string Title { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    /// <summary>
    /// Draft is typed as object so each proposal can carry a payload of any shape.
    /// </summary>
    public object Draft { get; init; } = new();
    /// <summary>
    /// Proposals need approval unless the creator sets this to false.
    /// </summary>
    public bool RequiresApproval { get; init; } = true;
}

public sealed class NullAiAssistant : IAiAssistant
{
    public AiProposal ProposeCompanySetup(string country, string industry)
    {
        return new AiProposal
        {
            Title = "Company setup draft",
            Summary = $"Proposed {industry} configuration for {country}. Review before provision.",
            RequiresApproval = true,
            Draft = new
            {
                country,
                industry,
                roles = new[] { "Administrator", "Accountant", "Sales" },
                modules = new[] { "sales.invoice", "purchasing.invoice" }
            }
        };
    }
}
