/*
 * Holds a fixed, ordered table of module descriptors (the shared core plus the vertical modules)
 * and answers which of them a given activity profile may see or call. Each vertical carries its
 * own enablement predicate, mostly handing off to capability classes, so EnabledFor simply filters
 * the table by kind and predicate. AllowsApiAccess adds further grants on top of that predicate:
 * menu membership, the dedicated registry and commerce entitlements. Accounting firm and
 * automotive act as overrides within it. The table is built once at type initialization and shared
 * through All and Find.
 */
namespace LanreRen.Core.Activity;

public static class ActivityModuleCatalog
{
    /// <summary>
    /// These module ids are used as ModuleId values and compared in AllowsApiAccess. Services,
    /// AccountingFirm and ActivityDedicated also serve as navigation menu ids in the table below,
    /// and Health is compared against profile.Category.
    /// </summary>
    public const string Automotive = "automotive";
    public const string Bakery = "bakery";
    public const string Health = "health";
    public const string Commerce = "commerce";
    public const string Services = "services";
    public const string Hospitality = "hospitality";
    public const string RealEstate = "realestate";
    public const string Pos = "pos";
    public const string PharmaWholesale = "pharma_wholesale";
    public const string AccountingFirm = "accounting_firm";
    public const string ActivityDedicated = "activity_dedicated";
    public const string FinanceSuite = "finance_suite";

    /// <summary>
    /// Order matters because Find returns the first id match and EnabledFor keeps this order. Route
    /// prefix and menu id need not match the module id: FinanceSuite navigates under
    /// 'finance_group', and PharmaWholesale uses 'pharma' with no API route. The Services predicate
    /// excludes codes that AccountingFirmCapability treats as dedicated, which is exactly when the
    /// AccountingFirm vertical turns on, so one profile does not get both.
    /// </summary>
    private static readonly ActivityModuleDescriptor[] Modules =
    [
        CoreModule(),
        Vertical(Automotive, "/v1/automotive", LanreRen.Core.Automotive.AutomotiveCapability.MenuId, "معرض وورش السيارات", "Automotive", ["backend/core/Automotive", "backend/host/Endpoints/AutomotiveEndpoints.cs", "apps/web/src/automotive"], ["AM-"], LanreRen.Core.Automotive.AutomotiveCapability.IsLive),
        Vertical(Bakery, "/v1/bakery", LanreRen.Core.Bakery.BakeryCapability.MenuId, "المخبز والتصنيع الغذائي", "Bakery & food production", ["backend/core/Bakery", "backend/host/Endpoints/BakeryEndpoints.cs", "apps/web/src/bakery"], ["BK-"], LanreRen.Core.Bakery.BakeryCapability.IsLive),
        Vertical(Commerce, "/v1/commerce", "commerce", "التجارة والتوزيع", "Commerce & distribution", ["backend/core/Commerce", "backend/host/Endpoints/CommerceEndpoints.cs", "apps/web/src/commerce"], ["CM-"], LanreRen.Core.Commerce.DistributionCapability.ShowsCommerceNavigation),
        Vertical(Services, "/v1/services", Services, "الخدمات المهنية", "Professional services", ["backend/core/Services", "backend/host/Endpoints/ServicesEndpoints.cs", "apps/web/src/services"], ["SV-"], profile => LanreRen.Core.Services.ServicesCapability.IsLive(ActivityTaxonomy.Resolve(profile.Code), profile) && !LanreRen.Core.Services.AccountingFirmCapability.IsDedicated(profile.Code)),
        Vertical(AccountingFirm, "/v1/accounting-firm", AccountingFirm, "مكتب محاسبة", "Accounting firm", ["backend/core/Services", "backend/host/Endpoints/AccountingFirmEndpoints.cs", "apps/web/src/accounting-firm.tsx"], ["AF-"], profile => LanreRen.Core.Services.AccountingFirmCapability.IsDedicated(profile.Code)),
        Vertical(ActivityDedicated, "/v1/activity-dedicated", ActivityDedicated, "تشغيل النشاط", "Activity dedicated shell", ["backend/core/Activity/ActivityDedicatedRegistry.generated.cs", "backend/host/Endpoints/ActivityDedicatedEndpoints.cs", "apps/web/src/activity-dedicated-area.tsx"], ["AC-", "AG-", "AD-"], profile => ActivityDedicatedRegistry.AllowsDedicatedModuleApi(profile.Code)),
        Vertical(FinanceSuite, "/v1/finance-suite", "finance_group", "مجموعة التمويل البنكي", "Banking finance suite", ["backend/core/Finance", "backend/host/Endpoints/FinanceSuiteEndpoints.cs", "apps/web/src/activities/finance-suite"], ["FG-", "FCE-", "RTL-", "BF-"], profile => Finance.FinanceGroupCapability.IsDedicated(profile.Code)),
        Vertical(Health, "/v1/clinic", LanreRen.Core.Health.HealthCapability.MenuId, "الصحة والعيادات", "Health & clinic", ["backend/core/Health", "backend/host/Endpoints/HealthEndpoints.cs", "apps/web/src/health"], ["HL-"], ClinicApiEnabled),
        Vertical(Hospitality, "/v1/hospitality", "hospitality", "الضيافة والفنادق", "Hospitality", ["backend/core/Hospitality", "backend/host/Endpoints/HospitalityEndpoints.cs", "apps/web/src/hospitality"], ["HT-"], LanreRen.Core.Hospitality.HospitalityCapability.IsLive),
        Vertical(RealEstate, "/v1/realestate", "realestate", "العقار", "Real estate", ["backend/core/RealEstate", "backend/host/Endpoints/RealEstateEndpoints.cs", "apps/web/src/realestate.tsx"], ["RE-"], LanreRen.Core.RealEstate.RealEstateCapability.IsLive),
        Vertical(Pos, "/v1/pos", "pos", "نقطة البيع", "Point of sale", ["backend/core/Pos", "backend/host/Endpoints/PosEndpoints.cs", "apps/web/src/pos"], ["POS-"], LanreRen.Core.Pos.PosCapability.IsLive),
        Vertical(PharmaWholesale, null, "pharma", "جملة الأدوية", "Pharma wholesale", ["backend/core/Health/PharmaWholesaleCapability.cs", "apps/web/src/pharma"], ["PWH-"], profile => LanreRen.Core.Health.PharmaWholesaleCapability.IsLive(profile.Code, profile.Capabilities)),
    ];

    /// <summary>
    /// Returns the shared table without copying it, with the core module included.
    /// </summary>
    public static IReadOnlyList<ActivityModuleDescriptor> All() => Modules;

    /// <summary>
    /// The lookup by module id ignores case and returns null when no descriptor matches, so callers
    /// must handle an unknown id.
    /// </summary>
    public static ActivityModuleDescriptor? Find(string moduleId) =>
        Modules.FirstOrDefault(m => m.ModuleId.Equals(moduleId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Only vertical modules are returned, so the core module is left out even though its predicate
    /// always returns true. A new array is built on each call.
    /// </summary>
    public static IReadOnlyList<ActivityModuleDescriptor> EnabledFor(ActivityProfile profile) =>
        Modules
            .Where(m => m.Kind == ActivityModuleKind.Vertical && m.IsEnabled(profile))
            .ToArray();

    /// <summary>
    /// Grants are checked in order and the first that applies wins. A profile passes if the
    /// module's predicate is true, if its menus contain the module's navigation menu id (ignoring
    /// case), or through one of the module-specific rules below; otherwise access is denied.
    /// </summary>
    public static bool AllowsApiAccess(ActivityProfile profile, ActivityModuleDescriptor module)
    {
        // Accounting firm overrides every other rule: no menu or other grant can open it unless
        // the profile code is a dedicated accounting-firm code.
        if (module.ModuleId == AccountingFirm)
            return LanreRen.Core.Services.AccountingFirmCapability.IsDedicated(profile.Code);

        if (module.IsEnabled(profile))
            return true;

        if (profile.Menus.Contains(module.NavigationMenuId, StringComparer.OrdinalIgnoreCase))
            return true;

        if (module.ModuleId == ActivityDedicated &&
            ActivityDedicatedRegistry.AllowsDedicatedModuleApi(profile.Code))
            return true;

        // The commerce grants run only after the generic checks above have failed. A live
        // automotive profile is then refused outright, so inventory or sales entitlements cannot
        // open commerce for it. Otherwise a dedicated trading code, commerce navigation, or an
        // inventory or sales menu entitlement is enough.
        if (module.ModuleId == ActivityModuleCatalog.Commerce)
        {
            if (LanreRen.Core.Automotive.AutomotiveCapability.IsLive(profile.Code, profile.Capabilities))
                return false;
            if (LanreRen.Core.Commerce.TradingCommerceCapability.IsDedicated(profile.Code))
                return true;
            if (LanreRen.Core.Commerce.DistributionCapability.ShowsCommerceNavigation(profile))
                return true;
            if (OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, "inventory")
                || OperationalShellApiEntitlements.EntitlesCommercialMenu(profile.Menus, "sales"))
                return true;
        }

        if (module.ModuleId == ActivityModuleCatalog.Services &&
            profile.Menus.Contains(ActivityModuleCatalog.Services, StringComparer.OrdinalIgnoreCase))
            return true;

        return false;
    }

    /// <summary>
    /// The core module is always enabled, has no API route prefix and navigates under 'home'. The
    /// 'AD-' screen prefix is also listed on the activity-dedicated vertical, so a prefix alone
    /// does not identify a single module.
    /// </summary>
    private static ActivityModuleDescriptor CoreModule() =>
        new(
            "core",
            ActivityModuleKind.Core,
            ApiRoutePrefix: null,
            NavigationMenuId: "home",
            NameAr: "النواة المشتركة",
            NameEn: "Shared ERP core",
            MaintenanceRoots:
            [
                "backend/core/Activity",
                "backend/core/Commercial",
                "backend/core/Accounting",
                "backend/host/Endpoints/OperatingEndpoints.cs",
                "apps/web/src/App.tsx",
            ],
            ScreenIdPrefixes:
            [
                "SA-",
                "FI-",
                "PU-",
                "ST-",
                "MA-",
                "HR-",
                "RP-",
                "AD-",
                "SH-",
            ],
            IsEnabled: _ => true);

    /// <summary>
    /// The clinic API is on when the category is 'health' in any case, when pharma wholesale is
    /// live, or when the capabilities include 'package.health'. Any one of these is enough.
    /// </summary>
    private static bool ClinicApiEnabled(ActivityProfile profile) =>
        string.Equals(profile.Category, ActivityModuleCatalog.Health, StringComparison.OrdinalIgnoreCase)
        || LanreRen.Core.Health.PharmaWholesaleCapability.IsLive(profile.Code, profile.Capabilities)
        || profile.Capabilities.Contains("package.health", StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Builds a descriptor with its kind fixed to Vertical; EnabledFor considers only descriptors
    /// of this kind.
    /// </summary>
    private static ActivityModuleDescriptor Vertical(
        string moduleId,
        string? apiPrefix,
        string menuId,
        string nameAr,
        string nameEn,
        IReadOnlyList<string> roots,
        IReadOnlyList<string> screenPrefixes,
        Func<ActivityProfile, bool> isEnabled) =>
        new(moduleId, ActivityModuleKind.Vertical, apiPrefix, menuId, nameAr, nameEn, roots, screenPrefixes, isEnabled);
}
