namespace LanreRen.Core.Activity;

/// <summary>Subset of tenant books used to resolve industry and operating activity.</summary>
public sealed record OperatingBooks(
    Guid? CompanyId,
    Guid? BranchId,
    string? CompanyIndustry,
    string? BranchIndustry);
