/*
 * Suggests and validates local account codes by delegating directly to CoaNumberingEngine, passing
 * the parent, the siblings, the policy and the account kind through unchanged.
 */
using System.Collections.Generic;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>Facade for post-migration account code rules. Delegates to numbering engine.</summary>
public static class CoaNaturalAccountGenerator
{
    public static Result<string> SuggestPostingCode(
        Account parent,
        IReadOnlyCollection<Account> siblings,
        CoaNumberingPolicy policy)
    {
        _ = policy.EnforceNatural8Digits;
        return CoaNumberingEngine.SuggestNext(parent, siblings, policy);
    }

    public static Result ValidateForKind(string localCode, CoaNumberingPolicy policy, string accountKind)
        => CoaNumberingEngine.ValidateLocalFormat(localCode, policy, accountKind);
}
