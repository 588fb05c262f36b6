/*
 * Builds an activity node's operational spec from fixed tables chosen by the profile's vertical
 * kind, the node's category and whether its code is in the construction family. BuildDefault first
 * settles the screen set through SignatureScreens and the private-cycle merge. It then fills KPIs,
 * reports, search entities, exception texts and a primary process label, with every generated id
 * prefixed "ops." plus the normalized code. Screen and report picks are ordered by StableOrder, a
 * salted 32-bit FNV-1a hash, so equal inputs give equal order on every run. Last, a uniqueness key
 * digests the code, the Arabic process text, the KPI ids and the cycle screens.
 */
using System.Security.Cryptography;
using System.Text;

namespace LanreRen.Core.Activity;

/// <summary>Table-driven operational spec builder.</summary>
internal static class ActivityOperationalSpecBuilder
{
    /// <summary>
    /// The merged cycle screens fill both screen arguments of the spec and also feed the uniqueness
    /// key, so the key follows exactly the screens the spec carries. The raw node.Code, not the
    /// normalized one, is passed on here and to the private-cycle merge.
    /// </summary>
    internal static ActivityOperationalSpec BuildDefault(ActivityNode node, ActivityProfile profile)
    {
        var vertical = ActivityOperationalBlueprint.VerticalKind(profile);
        var cycleScreens = ActivityPersonalityNavigation.MergePrivateCycle(
            node.Code,
            SignatureScreens(profile, node.Code));
        var kpis = BuildKpis(node, vertical);
        var reports = BuildReports(node, profile);
        var searches = BuildSearchEntities(node, vertical);
        var exceptions = BuildExceptions(node);
        var (primaryAr, primaryEn) = PrimaryProcess(node, vertical);
        // This runs last because it needs the KPI ids and the Arabic process text computed above.
        var uniqueness = ComputeUniquenessKey(node.Code, primaryAr, kpis.Select(k => k.Id), cycleScreens);
        return new ActivityOperationalSpec(
            node.Code, primaryAr, primaryEn,
            cycleScreens,
            kpis, reports, searches, exceptions,
            cycleScreens,
            uniqueness);
    }

    /// <summary>
    /// Both lists are sorted case-insensitively before joining, so caller order does not change the
    /// key. For example, ids "b","A" always join as "A,b". Casing is still kept in the joined text,
    /// so "a" and "A" give different keys. An empty list adds an empty segment between the '|'
    /// separators.
    /// </summary>
    internal static string ComputeUniquenessKey(string code, string primaryProcessAr,
        IEnumerable<string> kpiIds, IEnumerable<string> cycleScreens)
    {
        var raw = string.Join('|',
            code,
            primaryProcessAr,
            string.Join(',', kpiIds.OrderBy(x => x, StringComparer.OrdinalIgnoreCase)),
            string.Join(',', cycleScreens.OrderBy(x => x, StringComparer.OrdinalIgnoreCase)));
        // SHA-256 yields 32 bytes, which Convert.ToHexString writes as 64 uppercase hex
        // characters. Keeping the first 16 characters keeps the leading 8 bytes of the digest.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(hash)[..16];
    }

    /// <summary>
    /// Returns an Arabic label built from NameAr and an English label built from NameEn. The
    /// construction-family guard is reached only for vertical kinds not listed above it. A
    /// construction code whose vertical is, say, Commerce therefore gets the Commerce label, not
    /// the contracting one.
    /// </summary>
    private static (string Ar, string En) PrimaryProcess(ActivityNode node, OperationalVerticalKind vertical)
    {
        var ar = node.NameAr;
        return vertical switch
        {
            OperationalVerticalKind.Bakery => ("دورة إنتاج ومبيعات " + ar,
                node.NameEn + " production-to-sale cycle"),
            OperationalVerticalKind.Automotive => ("دورة معرض " + ar + " — مخزون مركبات وعقود",
                node.NameEn + " showroom stock & contracts"),
            OperationalVerticalKind.Health => ("دورة رعاية " + ar + " — زيارة وخدمة وتحصيل",
                node.NameEn + " care visit billing cycle"),
            OperationalVerticalKind.Hospitality => ("دورة ضيافة " + ar + " — حجز وإقامة وإيراد",
                node.NameEn + " reservation stay revenue"),
            OperationalVerticalKind.RealEstate => ("دورة " + ar + " — وحدة وحجز وتحصيل",
                node.NameEn + " unit reservation collection"),
            OperationalVerticalKind.PharmaWholesale => ("دورة جملة " + ar + " — دفعة وصلاحية وتوزيع",
                node.NameEn + " batch expiry distribution"),
            OperationalVerticalKind.Pos => ("دورة نقطة بيع " + ar, node.NameEn + " POS shift cycle"),
            OperationalVerticalKind.Commerce => ("دورة تجارة " + ar + " — شراء مخزون بيع تحصيل",
                node.NameEn + " buy-stock-sell-collect"),
            OperationalVerticalKind.Services => ("دورة خدمات " + ar + " — عرض تنفيذ فوترة",
                node.NameEn + " quote delivery billing"),
            _ when ActivityOperationalBlueprint.IsConstructionFamily(node.Code) => ("دورة مقاولات " + ar + " — مقايسة مستخلصات تكلفة",
                node.NameEn + " BOQ certificate costing"),
            _ => ("دورة تشغيل " + ar + " — طرف مستند ترحيل",
                node.NameEn + " party document posting")
        };
    }

    /// <summary>
    /// Every branch returns exactly five KPIs. Commerce and Services have no arm here, so they fall
    /// through to the construction check and then to the category-based fallback. Example id: if
    /// Normalize returns "auto-dealer", c becomes "auto_dealer" and the first Automotive KPI is
    /// "ops.auto_dealer.units_floor". The last K argument is a unit-kind tag such as "percent",
    /// "count" or "currency".
    /// </summary>
    private static IReadOnlyList<OperationalKpi> BuildKpis(ActivityNode node, OperationalVerticalKind vertical)
    {
        var c = NormalizeCode(node.Code);
        var ar = node.NameAr;
        return vertical switch
        {
            OperationalVerticalKind.Bakery => new[]
            {
                K(c, "batch_waste", "هدر إنتاج " + ar, ar + " production waste", "percent"),
                K(c, "orders_today", "طلبات " + ar + " اليوم", ar + " orders today", "count"),
                K(c, "oven_util", "استخدام أفران " + ar, ar + " oven utilization", "percent"),
                K(c, "delivery_sla", "التزام توصيل " + ar, ar + " delivery SLA", "percent"),
                K(c, "margin_sku", "هامش أصناف " + ar, ar + " SKU margin", "currency"),
            },
            OperationalVerticalKind.Automotive => new[]
            {
                K(c, "units_floor", "مركبات معرض " + ar, ar + " floor units", "count"),
                K(c, "contracts_open", "عقود " + ar + " المفتوحة", ar + " open contracts", "count"),
                K(c, "service_bays", "أ orders صيانة " + ar, ar + " service jobs", "count"),
                K(c, "aging_stock", "تقادم مخزون " + ar, ar + " stock aging", "days"),
                K(c, "gross_per_unit", "إجمالي هامش " + ar, ar + " gross per unit", "currency"),
            },
            OperationalVerticalKind.Health => new[]
            {
                K(c, "visits_today", "زيارات " + ar + " اليوم", ar + " visits today", "count"),
                K(c, "claims_pending", "مطالبات " + ar + " المعلقة", ar + " pending claims", "count"),
                K(c, "no_show", "عدم حضور " + ar, ar + " no-show rate", "percent"),
                K(c, "procedure_mix", "مزيج إجراءات " + ar, ar + " procedure mix", "ratio"),
                K(c, "collections", "تحصيل " + ar, ar + " collections", "currency"),
            },
            OperationalVerticalKind.Hospitality => new[]
            {
                K(c, "occupancy", "إشغال " + ar, ar + " occupancy", "percent"),
                K(c, "adr", "ADR " + ar, ar + " ADR", "currency"),
                K(c, "arrivals", "وصول " + ar + " اليوم", ar + " arrivals", "count"),
                K(c, "housekeeping", "غرف " + ar + " للتنظيف", ar + " rooms dirty", "count"),
                K(c, "revpar", "RevPAR " + ar, ar + " RevPAR", "currency"),
            },
            OperationalVerticalKind.RealEstate => new[]
            {
                K(c, "units_avail", "وحدات " + ar + " المتاحة", ar + " available units", "count"),
                K(c, "reservations", "حجوزات " + ar, ar + " reservations", "count"),
                K(c, "overdue_inst", "أقساط " + ar + " المتأخرة", ar + " overdue installments", "currency"),
                K(c, "visits_week", "زيارات " + ar + " الأسبوع", ar + " weekly visits", "count"),
                K(c, "sold_mtd", "مبيعات " + ar + " الشهر", ar + " MTD sales", "currency"),
            },
            OperationalVerticalKind.PharmaWholesale => new[]
            {
                K(c, "near_expiry", "قرب انتهاء " + ar, ar + " near expiry", "count"),
                K(c, "batch_recall", "سحب دفعات " + ar, ar + " batch recalls", "count"),
                K(c, "route_fill", "تعبئة مسارات " + ar, ar + " route fill rate", "percent"),
                K(c, "cold_chain", "سلسلة باردة " + ar, ar + " cold chain alerts", "count"),
                K(c, "credit_hold", "عملاء " + ar + " موقوفون", ar + " credit holds", "count"),
            },
            OperationalVerticalKind.Pos => new[]
            {
                K(c, "shift_sales", "مبيعات وردية " + ar, ar + " shift sales", "currency"),
                K(c, "basket", "متوسط سلة " + ar, ar + " basket size", "currency"),
                K(c, "voids", "إلغاءات " + ar, ar + " void count", "count"),
                K(c, "top_sku", "أكثر صنف " + ar, ar + " top SKU", "text"),
                K(c, "cash_diff", "فرق نقد " + ar, ar + " cash variance", "currency"),
            },
            _ when ActivityOperationalBlueprint.IsConstructionFamily(node.Code) => new[]
            {
                K(c, "active_projects", "مشاريع " + ar + " النشطة", ar + " active projects", "count"),
                K(c, "cert_pending", "مستخلصات " + ar + " المعلقة", ar + " pending certificates", "count"),
                K(c, "cost_var", "انحراف تكلفة " + ar, ar + " cost variance", "percent"),
                K(c, "subcontract", "باطن " + ar + " المفتوح", ar + " open subcontracts", "count"),
                K(c, "retention", "محتجز " + ar, ar + " retention held", "currency"),
            },
            _ => FallbackKpis(node, ar, c)
        };
    }

    /// <summary>
    /// Category is compared with ordinal, case-sensitive ==. A value such as "Food" therefore
    /// misses every branch and gets the general trading set at the end. The checks are exclusive,
    /// so only the first matching category applies.
    /// </summary>
    private static IReadOnlyList<OperationalKpi> FallbackKpis(ActivityNode node, string ar, string c)
    {
        if (node.Category == "agriculture")
        {
            return new[]
            {
                K(c, "harvest", "حصاد " + ar, ar + " harvest volume", "quantity"),
                K(c, "feed_stock", "مخزون علف " + ar, ar + " feed stock", "quantity"),
                K(c, "mortality", "نفوق " + ar, ar + " mortality", "percent"),
                K(c, "season_sales", "مبيعات موسم " + ar, ar + " season sales", "currency"),
                K(c, "input_cost", "تكلفة مدخلات " + ar, ar + " input cost", "currency"),
            };
        }
        if (node.Category == "food")
        {
            return new[]
            {
                K(c, "covers", "تغطية " + ar, ar + " covers today", "count"),
                K(c, "food_cost", "تكلفة طعام " + ar, ar + " food cost %", "percent"),
                K(c, "waste", "هدر " + ar, ar + " waste", "currency"),
                K(c, "prep_time", "زمن تحضير " + ar, ar + " prep SLA", "minutes"),
                K(c, "delivery", "توصيل " + ar, ar + " delivery orders", "count"),
            };
        }
        if (node.Category == "education")
        {
            return new[]
            {
                K(c, "enrollment", "تسجيل " + ar, ar + " enrollment", "count"),
                K(c, "attendance", "حضور " + ar, ar + " attendance", "percent"),
                K(c, "fees_due", "رسوم " + ar + " المستحقة", ar + " fees due", "currency"),
                K(c, "sections", "شعب " + ar, ar + " sections", "count"),
                K(c, "pass_rate", "نجاح " + ar, ar + " pass rate", "percent"),
            };
        }
        if (node.Category == "digital")
        {
            return new[]
            {
                K(c, "mrr", "MRR " + ar, ar + " MRR", "currency"),
                K(c, "churn", "تسرب " + ar, ar + " churn", "percent"),
                K(c, "active_subs", "مشتركون " + ar, ar + " active subs", "count"),
                K(c, "support_sla", "SLA دعم " + ar, ar + " support SLA", "percent"),
                K(c, "usage", "استخدام " + ar, ar + " usage", "ratio"),
            };
        }
        if (node.Category == "banking")
        {
            return new[]
            {
                K(c, "portfolio", "محفظة " + ar, ar + " portfolio outstanding", "currency"),
                K(c, "dpd30", "متأخر 30+ " + ar, ar + " DPD 30+", "currency"),
                K(c, "disburse_today", "صرف " + ar + " اليوم", ar + " disbursements today", "currency"),
                K(c, "approval_rate", "موافقات " + ar, ar + " approval rate", "percent"),
                K(c, "npl_ratio", "NPL " + ar, ar + " NPL ratio", "percent"),
            };
        }

        // This default set covers every node whose vertical, construction family and category
        // matched nothing above.
        return new[]
        {
            K(c, "sales_today", "مبيعات " + ar + " اليوم", ar + " sales today", "currency"),
            K(c, "stockouts", "نواقص " + ar, ar + " stockouts", "count"),
            K(c, "ar_overdue", "ذمم " + ar + " المتأخرة", ar + " overdue AR", "currency"),
            K(c, "margin", "هامش " + ar, ar + " margin", "percent"),
            K(c, "open_orders", "أوامر " + ar + " المفتوحة", ar + " open orders", "count"),
        };
    }

    /// <summary>
    /// Registry screens starting with "RP-" (any case) are ordered with the raw node code as salt,
    /// and at most three are kept. When fewer than three exist, ElementAtOrDefault returns null, so
    /// the later standard reports get no linked screen. For example, with two RP screens the
    /// compliance report's link is null.
    /// </summary>
    private static IReadOnlyList<OperationalReport> BuildReports(ActivityNode node, ActivityProfile profile)
    {
        var c = NormalizeCode(node.Code);
        var ar = node.NameAr;
        var rpFromRegistry = StableOrder(
                profile.Screens.Where(s => s.StartsWith("RP-", StringComparison.OrdinalIgnoreCase)).ToList(), node.Code)
            .Take(3).ToArray();
        var reports = new List<OperationalReport>
        {
            new("ops." + c + ".rpt.performance", "أداء تشغيل " + ar, ar + " operational performance",
                rpFromRegistry.ElementAtOrDefault(0)),
            new("ops." + c + ".rpt.exceptions", "استثناءات " + ar, ar + " exception report",
                rpFromRegistry.ElementAtOrDefault(1)),
            new("ops." + c + ".rpt.compliance", "امتثال " + ar, ar + " compliance snapshot",
                rpFromRegistry.ElementAtOrDefault(2)),
        };
        // Construction-family nodes get a fourth report bound to the fixed "RP-PRJ" screen, not to
        // one taken from the registry.
        if (ActivityOperationalBlueprint.IsConstructionFamily(node.Code))
            reports.Add(new OperationalReport("ops." + c + ".rpt.cert", "مستخلصات " + ar, ar + " certificates", "RP-PRJ"));
        return reports;
    }

    /// <summary>
    /// Each branch yields two search entities with ids "ops.{c}.search.{entity}". Only five
    /// verticals have their own pair. PharmaWholesale, Pos, Commerce, Services, construction and
    /// all other nodes share the document/party pair.
    /// </summary>
    private static IReadOnlyList<OperationalSearchEntity> BuildSearchEntities(ActivityNode node, OperationalVerticalKind vertical)
    {
        var c = NormalizeCode(node.Code);
        var ar = node.NameAr;
        return vertical switch
        {
            OperationalVerticalKind.Automotive => new[]
            {
                S(c, "vehicle", "مركبة " + ar, ar + " vehicle"),
                S(c, "contract", "عقد " + ar, ar + " contract"),
            },
            OperationalVerticalKind.Health => new[]
            {
                S(c, "patient", "مريض " + ar, ar + " patient"),
                S(c, "visit", "زيارة " + ar, ar + " visit"),
            },
            OperationalVerticalKind.Hospitality => new[]
            {
                S(c, "room", "غرفة " + ar, ar + " room"),
                S(c, "reservation", "حجز " + ar, ar + " reservation"),
            },
            OperationalVerticalKind.RealEstate => new[]
            {
                S(c, "unit", "وحدة " + ar, ar + " unit"),
                S(c, "lead", "عميل محتمل " + ar, ar + " lead"),
            },
            OperationalVerticalKind.Bakery => new[]
            {
                S(c, "batch", "دفعة " + ar, ar + " batch"),
                S(c, "order", "طلب " + ar, ar + " order"),
            },
            _ => new[]
            {
                S(c, "document", "مستند " + ar, ar + " document"),
                S(c, "party", "طرف " + ar, ar + " party"),
            },
        };
    }

    /// <summary>
    /// These five Arabic exception texts are the same for every node apart from the NameAr prefix.
    /// No vertical or category changes them.
    /// </summary>
    private static IReadOnlyList<string> BuildExceptions(ActivityNode node) =>
        new[]
        {
            node.NameAr + ": كمية سالبة أو صفر في مستند نشط",
            node.NameAr + ": ترحيل في فترة مغلقة",
            node.NameAr + ": طرف غير مصرح له بالفرع/النشاط",
            node.NameAr + ": سعر خارج سياسة الهامش",
            node.NameAr + ": مستند ناقص بنود أو ضريبة",
        };

    /// <summary>
    /// Vertical screens come first, then core screens, then any registry screen containing a
    /// hyphen. Distinct with OrdinalIgnoreCase keeps the first casing seen. After that, StableOrder
    /// sorts the whole list by hash, so vertical screens have no priority when the list is cut to
    /// twelve. Example: 15 merged screens give 12, and 5 give all 5.
    /// </summary>
    internal static IReadOnlyList<string> SignatureScreens(ActivityProfile profile, string code)
    {
        var verticalScreens = ActivityOperationalBlueprint.RequiredVerticalScreens(profile);
        var coreScreens = ActivityOperationalBlueprint.RequiredCoreScreens(profile);
        var fromRegistry = profile.Screens.Where(s => s.Contains('-', StringComparison.Ordinal)).ToList();
        var merged = verticalScreens.Concat(coreScreens).Concat(fromRegistry).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        return StableOrder(merged, code).Take(Math.Min(12, merged.Count)).ToArray();
    }

    /// <summary>
    /// Each item is uppercased before hashing, so case variants of a screen land at the same
    /// position. The salt is appended unchanged. OrderBy is a stable sort, so items with equal
    /// hashes keep their input order. A new list is returned and the input list is left unchanged.
    /// </summary>
    internal static List<string> StableOrder(List<string> items, string salt) =>
        items.OrderBy(s => StableHash(s.ToUpperInvariant() + "|" + salt)).ToList();

    /// <summary>
    /// This hash runs over UTF-16 chars, not over encoded bytes. Unlike string.GetHashCode, which
    /// is randomized per process in .NET Core, it gives the same value across runs, and that is
    /// what StableOrder relies on.
    /// </summary>
    private static uint StableHash(string value)
    {
        uint hash = 2166136261;
        foreach (var ch in value)
        {
            hash ^= ch;
            // The uint multiply wraps modulo 2^32 in the default unchecked context, so long
            // strings cannot overflow into an exception.
            hash *= 16777619;
        }
        return hash;
    }

    /// <summary>
    /// Builds a KPI id as "ops.{code}.{metric}". The code passed in must already be normalized by
    /// NormalizeCode, so it carries no dashes.
    /// </summary>
    private static OperationalKpi K(string code, string metric, string ar, string en, string kind) =>
        new("ops." + code + "." + metric, ar, en, kind);

    private static OperationalSearchEntity S(string code, string entity, string ar, string en) =>
        new("ops." + code + ".search." + entity, ar, en);

    /// <summary>
    /// Dashes become underscores after taxonomy normalization, so dashes left by Normalize never
    /// reach the dotted ids. Elsewhere the raw node.Code is still used for salts, the construction
    /// check and the uniqueness key.
    /// </summary>
    private static string NormalizeCode(string code) => ActivityTaxonomy.Normalize(code).Replace('-', '_');
}
