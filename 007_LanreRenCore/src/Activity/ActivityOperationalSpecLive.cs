/*
 * Picks a live operational spec for an activity node. The spec holds process text in Arabic and
 * English, a screen deck, dashboard KPIs, reports, search entities and exception checks. TryBuild
 * walks a fixed chain of code checks, and the first one that matches wins. Most branches hand a
 * written screen list and KPI set to WithScreens, which keeps only the screens the profile grants,
 * falls back to signature screens when fewer than four survive, and puts KPI ids under an ops
 * namespace. Codes with a DNA registry entry go through BuildFromDna, which applies the same
 * four-screen floor, while retail, trading and engineering consulting use their own builders with
 * fixed KPIs and reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LanreRen.Core.Activity;

/// Hand / vertical-pack live slices above T0 DNA + generic signature screens.
internal static class ActivityOperationalSpecLive
{
    /// Curated decks for these codes must not be overridden by dedicated templates.
    private static readonly HashSet<string> FullHorizontalCommercialCycleCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trading", "retail", "wholesale", "general_trading",
    };

    /// Curated hand-crafted live specs take priority over T0 DNA + dedicated templates.
    private static readonly HashSet<string> HandCraftedLiveSpecCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "pharmacy", "laboratory", "clinic", "hotel", "resort", "real_estate",
        "pharma_wholesale", "cloud_kitchen", "accounting_firm",
        "billing",
    };

    /// <summary>
    /// Tests the node's code against the branches in order and returns true with the first spec
    /// built, or false when nothing matches. Order matters. Codes in the horizontal-commercial set
    /// (trading, retail, wholesale, general_trading) and in the hand-crafted set are kept out of
    /// the dedicated-registry branch, so trading and retail reach their own builders further down.
    /// Hand-crafted codes are also kept out of the trading-commerce branch and the final DNA
    /// branch.
    /// </summary>
    internal static bool TryBuild(ActivityNode node, ActivityProfile profile, out ActivityOperationalSpec? spec)
    {
        // Cleared first so that every false return leaves the out value null.
        spec = null;
        var code = node.Code;

        if (string.Equals(code, "billing", StringComparison.OrdinalIgnoreCase))
        {
            // Ten candidate screens, of which WithScreens drops any the profile does not grant.
            // Bare KPI ids such as invoices_today become ops.billing.invoices_today.
            spec = WithScreens(node, profile,
                "دورة الفوترة — صنف، عميل، فاتورة، تحصيل، نقطة بيع",
                "Billing cycle — item, customer, invoice, collection, point of sale",
                ["SH-LAUNCH", "MA-PARTY-L/O", "SA-INV-L", "SA-PAY-L/O", "FI-JE-L/O", "RP-SINV", "RP-AR", "RP-GL", "POS-MAIN", "POS-SHIFT"],
                [
                    K("invoices_today", "فواتير اليوم", "Invoices today", "count"),
                    K("sales_value", "قيمة المبيعات", "Sales value", "currency"),
                    K("collections_due", "التحصيل المستحق", "Collections due", "currency"),
                    K("customers_active", "العملاء النشطون", "Active customers", "count"),
                    K("pos_shift_status", "حالة وردية نقطة البيع", "POS shift status", "status"),
                ]);
            return true;
        }

        if (string.Equals(code, "agricultural_supply", StringComparison.OrdinalIgnoreCase))
        {
            // Agricultural supply is matched by name before any registry lookup, so its FEFO and
            // pesticide-gate deck is never replaced by a DNA or descriptor spec.
            spec = WithScreens(node, profile, "مستلزمات زراعية — موسم، FEFO، بوابة مبيدات، شحن، تحصيل، إقفال",
                "Agri-input supply — season, FEFO, pesticide gate, ship, collect, close",
                ["AS-DASH", "AS-CLI-L/O", "AS-ORD-L/O", "AS-FEFO", "AS-SHIP", "AS-PAY-L/O", "AS-RP-SEASON"],
                [
                    K("open_orders", "أوامر مفتوحة", "Open orders", "count"),
                    K("fefo_allocated", "محجوز FEFO", "FEFO allocated", "count"),
                    K("credit_holds", "ائتمان معلّق", "Credit holds", "count"),
                    K("tech_gate_pending", "بوابة فنية", "Tech gate pending", "count"),
                    K("shipments_today", "شحن اليوم", "Shipments today", "count"),
                    K("recall_batches", "دفعات recall", "Recall batches", "count"),
                ]);
            return true;
        }

        // Dedicated sub-activity micro-spec built from its registry descriptor.
        if (ActivityDedicatedRegistry.TryGet(code, out var d) && !FullHorizontalCommercialCycleCodes.Contains(code)
            && !HandCraftedLiveSpecCodes.Contains(code)
            && !LanreRen.Core.Finance.FinanceGroupCapability.IsDedicated(code))
        {
            // Prefer the T0 DNA deck over the thin descriptor spec.
            if (ActivityOperationalDnaRegistry.TryGet(code, out var dnaDedicated))
            {
                // A code with both a dedicated descriptor and a DNA entry gets the DNA deck.
                // BuildFromDna itself swaps in the shell's screens when the registry marks the
                // code as a dedicated shell.
                spec = BuildFromDna(node, profile, dnaDedicated);
                return true;
            }
            // Without DNA, the descriptor supplies the screens and process text and the default
            // builder supplies the KPIs.
            var fallback = ActivityOperationalSpecBuilder.BuildDefault(node, profile);
            var defaultKpis = fallback.DashboardKpis.Take(5).ToArray();
            // Both arms of the condition yield at most the first five default KPIs: with five or
            // more, the first five are taken; with fewer, the whole shorter list is used.
            spec = WithScreens(node, profile, d.ProcessAr, d.ProcessAr, d.Screens.ToList(), defaultKpis.Length >= 5 ? defaultKpis : fallback.DashboardKpis.ToArray());
            return true;
        }

        // Industry enclaves.
        if (LanreRen.Core.Bakery.BakeryIsolationCapability.IsDedicated(code) || code is "food_factory" or "food_manufacturing" or "beverage")
        {
            // Reached for codes the bakery capability marks as dedicated and for three food codes.
            // Unlike the string.Equals checks elsewhere, the is-pattern matches those three codes
            // exactly, letter case included.
            spec = WithScreens(node, profile, "دورة مخبز — تخطيط إنتاج، أفران، توزيع، POS", "Bakery — plan, ovens, dispatch, POS",
                ["BK-DASH-MFG", "BK-DASH-ORD", "BK-REC-L/O", "BK-DSP-L/O", "BK-WH-CTL", "SA-INV-L/O", "ST-BAL"],
                [
                    K("batch_waste", "هدر الدفعات", "Batch waste", "percent"),
                    K("oven_schedule", "التزام جدول الأفران", "Oven schedule adherence", "percent"),
                    K("route_otd", "التسليم في الموعد", "On-time delivery", "percent"),
                    K("sku_margin", "هامش SKU", "SKU margin", "currency"),
                    K("returns", "مرتجعات اليوم", "Today's returns", "count"),
                ]);
            return true;
        }

        if (LanreRen.Core.Automotive.AutomotiveIsolationCapability.IsDedicated(code))
        {
            // Showroom deck for codes the automotive capability claims. As with every WithScreens
            // call, screens outside the profile are dropped before the four-screen floor is
            // checked.
            spec = WithScreens(node, profile, "دورة معرض — استلام مركبة، عرض، عقد، تقسيط، تسليم", "Showroom — intake, display, contract, finance, delivery",
                ["AM-DASH-SHW", "AM-VH-L/O", "AM-EVT-L/O", "AM-WF-SALE", "AM-COL-DESK", "SA-INV-L/O", "RP-AR"],
                [
                    K("floor_units", "مركبات الأرضية", "Floor units", "count"),
                    K("pipeline_deals", "صفقات قيد الإغلاق", "Pipeline deals", "count"),
                    K("funding_pending", "تمويل معلق", "Pending funding", "count"),
                    K("service_backlog", "أ orders صيانة", "Service backlog", "count"),
                    K("unit_gm", "هامش المركبة", "Unit gross margin", "currency"),
                ]);
            return true;
        }

        if (string.Equals(code, "trading", StringComparison.OrdinalIgnoreCase))
        {
            // Trading is in the horizontal set, so it skipped the dedicated branch above and is
            // built here from the wholesale sidebar and DNA cycle steps.
            spec = BuildTradingWholesaleSpec(node, profile);
            return true;
        }

        if (string.Equals(code, "retail", StringComparison.OrdinalIgnoreCase))
        {
            // Retail takes the store builder, whose screens come from the retail sidebar without
            // profile filtering.
            spec = BuildRetailStoreSpec(node, profile);
            return true;
        }

        if (string.Equals(code, "engineering_consulting", StringComparison.OrdinalIgnoreCase))
        {
            // Engineering consulting uses the RIBA builder, whose screens come from the
            // construction fleet's desks for this code.
            spec = BuildEngineeringConsultingRibaSpec(node, profile);
            return true;
        }

        // Wholesale and general_trading skip the dedicated branch, so they may land here if the
        // trading-commerce capability claims them. Hand-crafted codes are excluded.
        if (LanreRen.Core.Commerce.TradingCommerceCapability.IsDedicated(code)
            && !HandCraftedLiveSpecCodes.Contains(code))
        {
            // Prefer the T0 DNA deck over the thin signature spec.
            if (ActivityOperationalDnaRegistry.TryGet(code, out var dnaTrade))
            {
                // As in the dedicated branch, a DNA deck takes precedence over the signature deck
                // below.
                spec = BuildFromDna(node, profile, dnaTrade);
                return true;
            }
            // The fallback deck interpolates the node's Arabic name and its code into the process
            // text.
            spec = WithScreens(node, profile, $"دورة تجارة {node.NameAr} — شراء، مخزون، بيع، تحصيل",
                $"Commerce — buy, stock, sell, collect ({node.Code})",
                ["SA-INV-L/O", "PU-PO-L/O", "SA-SO-L/O", "ST-BAL", "SA-PAY-L/O", "RP-AR", "RP-MARGIN"],
                [
                    K("stock_turns", "دوران المخزون", "Stock turns", "ratio"),
                    K("gm_percent", "هامش إجمالي", "Gross margin %", "percent"),
                    K("open_orders", "طلبات مفتوحة", "Open orders", "count"),
                    K("ar_overdue", "ذمم متأخرة", "Overdue AR", "currency"),
                    K("sku_count", "أصناف نشطة", "Active SKUs", "count"),
                ]);
            return true;
        }

        if (LanreRen.Core.Commerce.LogisticsCommerceIsolationCapability.IsDedicated(code))
        {
            // Process text embeds the node's names and code; the deck includes CRM lead lists
            // alongside order and delivery screens.
            spec = WithScreens(node, profile, $"دورة لوجستيات {node.NameAr} — طلب، dispatch، تسليم، تحصيل", $"Logistics — order, dispatch, delivery, collect ({node.Code})",
                ["SA-ORD-L/O", "ST-BAL", "SA-DEL-L/O", "SA-PAY-L/O", "RP-AR", "CRM-LEAD-L/O"],
                [
                    K("active_routes", "مسارات نشطة", "Active routes", "count"),
                    K("otd", "تسليم في الموعد", "On-time delivery", "percent"),
                    K("pod_pending", "POD معلق", "Pending POD", "count"),
                    K("fuel_cost", "تكلفة وقود", "Fuel cost", "currency"),
                    K("utilization", "استخدام الأسطول", "Fleet utilization", "percent"),
                ]);
            return true;
        }

        // This branch and the laboratory, clinic, hotel, resort, real estate, pharma wholesale,
        // cloud kitchen and accounting firm branches below handle hand-crafted codes. The registry
        // branches skip those codes, so they reach these fixed decks unless an earlier capability
        // check claims them.
        if (string.Equals(code, "pharmacy", StringComparison.OrdinalIgnoreCase))
        {
            spec = WithScreens(node, profile, "دورة صيدلية — وصفة، صرف، دفعة، تأمين، SFDA", "Pharmacy — Rx, dispense, batch, insurance, SFDA",
                ["HL-DASH-CLN", "HL-RX-L/O", "HL-DSP-L/O", "HL-EXP-L", "ST-BAL", "SA-INV-L/O", "RP-AR"],
                [
                    K("rx_queue", "وصفات معلقة", "Rx queue", "count"),
                    K("near_expiry", "قرب انتهاء", "Near expiry lines", "count"),
                    K("insurance_reject", "رفض تأمين", "Insurance rejects", "count"),
                    K("controlled", "أدوية مراقبة", "Controlled stock", "count"),
                    K("sfda_hold", "إيقاف SFDA", "SFDA holds", "count"),
                ]);
            return true;
        }

        // The laboratory deck uses only LB- screens, so the profile must grant at least four of
        // them to avoid the signature fallback.
        if (string.Equals(code, "laboratory", StringComparison.OrdinalIgnoreCase))
        {
            // Micro spec: REQUEST → COLLECTION → PROCESSING → RESULT ENTRY → VERIFICATION
            spec = WithScreens(node, profile, "دورة معمل — طلب، عينة، تشغيل، نتيجة، اعتماد", "Lab — order, sample, processing, result, verification",
                ["LB-DASH", "LB-ORD-L/O", "LB-PAT-L/O", "LB-SVC-L/O", "LB-RP-TAT", "LB-RP-VOL"],
                [
                    K("pending_collection", "بانتظار السحب", "Pending collection", "count"),
                    K("in_processing", "قيد التشغيل", "In processing", "count"),
                    K("await_verify", "بانتظار الاعتماد", "Awaiting verification", "count"),
                    K("tat_hours", "متوسط TAT (س)", "Avg TAT (h)", "hours"),
                    K("tests_today", "تحاليل اليوم", "Tests today", "count"),
                ]);
            return true;
        }

        // The clinic deck mixes health screens with sales invoice and payment lists, and its
        // wait-time KPI is measured in minutes.
        if (string.Equals(code, "clinic", StringComparison.OrdinalIgnoreCase))
        {
            // Micro spec: APPOINTMENT → VISIT → PROCEDURE → BILLING → COLLECTION
            spec = WithScreens(node, profile, "دورة عيادة — موعد، زيارة، إجراء، فاتورة، تحصيل", "Clinic — appointment, visit, procedure, invoice, collection",
                ["HL-DASH-CLN", "HL-APT-L/O", "HL-ENC-L/O", "HL-SVC-L/O", "SA-INV-L/O", "SA-PAY-L/O"],
                [
                    K("appointments", "مواعيد اليوم", "Today's appointments", "count"),
                    K("wait_time", "زمن انتظار", "Wait time", "minutes"),
                    K("procedures", "إجراءات منفذة", "Procedures done", "count"),
                    K("claims", "مطالبات معلقة", "Pending claims", "count"),
                    K("collections", "تحصيل اليوم", "Collections today", "currency"),
                ]);
            return true;
        }

        // Hotel and resort share one ten-screen deck, which includes the night audit and
        // housekeeping board.
        if (string.Equals(code, "hotel", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "resort", StringComparison.OrdinalIgnoreCase))
        {
            // Micro spec: RESERVATION → STAY → FOLIO → HK TASK → NIGHT AUDIT → AR COLLECTION
            spec = WithScreens(node, profile, "دورة فندق — إعداد، حجز، إقامة، folio، HK، تدقيق ليلي، تحصيل", "Hotel — setup, reservation, stay, folio, HK, night audit, AR",
                [
                    "HT-PROP", "HT-RSV-L/O", "HT-CAL", "HT-ROOM-L/O", "HT-FOL-L/O", "HT-HK-BOARD",
                    "HT-NIGHT-AUDIT", "SA-INV-L/O", "SA-PAY-L/O", "RP-AR",
                ],
                [
                    K("occupancy", "الإشغال", "Occupancy", "percent"),
                    K("adr", "ADR", "ADR", "currency"),
                    K("dirty_rooms", "غرف للتنظيف", "Dirty rooms", "count"),
                    K("no_shows", "عدم حضور", "No-shows", "count"),
                    K("revpar", "RevPAR", "RevPAR", "currency"),
                ]);
            return true;
        }

        if (string.Equals(code, "real_estate", StringComparison.OrdinalIgnoreCase))
        {
            // All eight real-estate marketing screens carry the RE- prefix, so profiles without
            // those screens drop to signature screens.
            spec = WithScreens(node, profile, "تسويق عقاري — lead، زيارة، حجز وحدة، عقد، أقساط، تحصيل", "RE marketing — lead, visit, unit hold, contract, installments, collection",
                ["RE-MKT-DASH", "RE-MKT-LEAD", "RE-MKT-OPP", "RE-MKT-PRJ", "RE-UNIT-L/O", "RE-MKT-RSV", "RE-RP-PIPE", "RE-RP-COLL"],
                [
                    K("available", "وحدات متاحة", "Available units", "count"),
                    K("reserved", "محجوز", "Reserved", "count"),
                    K("overdue", "أقساط متأخرة", "Overdue installments", "currency"),
                    K("visits", "زيارات الأسبوع", "Weekly visits", "count"),
                    K("broker_perf", "pipeline مفتوح", "Open pipeline", "currency"),
                ]);
            return true;
        }

        if (string.Equals(code, "pharma_wholesale", StringComparison.OrdinalIgnoreCase))
        {
            // Reuses the health expiry and dispensing lists and purchase goods receipts next to
            // the pharma wholesale hub screens.
            spec = WithScreens(node, profile, "دورة جملة أدوية — شراء، دفعة، مسار، تسليم، مرتجع", "Pharma wholesale — PO, batch, route, delivery, return",
                ["PWH-HUB", "PWH-DASH-STK", "HL-EXP-L", "HL-DSP-L/O", "PU-GRN-L/O", "ST-LED"],
                [
                    K("cold_alerts", "تنبيهات سلسلة باردة", "Cold chain alerts", "count"),
                    K("expiry_30", "انتهاء 30 يوم", "Expiry ≤30d", "count"),
                    K("route_util", "استخدام المسارات", "Route utilization", "percent"),
                    K("credit_block", "عملاء موقوفون", "Credit blocks", "count"),
                    K("fill_rate", "نسبة التعبئة", "Fill rate", "percent"),
                ]);
            return true;
        }

        if (string.Equals(code, "cloud_kitchen", StringComparison.OrdinalIgnoreCase))
        {
            // Only five candidates, so if the profile lacks two of them, three remain and the
            // signature fallback applies.
            spec = WithScreens(node, profile, "دورة مطبخ سحابي — قنوات، تحضير، تجميع، تسليم", "Cloud kitchen — channels, prep, assembly, dispatch",
                ["POS-MAIN", "POS-SHIFT", "BK-DASH-PRD", "BK-DSP-L/O", "SA-INV-L/O"],
                [
                    K("channel_mix", "مزيج القنوات", "Channel mix", "ratio"),
                    K("prep_sla", "SLA تحضير", "Prep SLA", "percent"),
                    K("aggregator_cancel", "إلغاء منصات", "Aggregator cancels", "count"),
                    K("food_cost", "تكلفة طعام", "Food cost", "percent"),
                    K("orders_hour", "طلبات/ساعة", "Orders per hour", "count"),
                ]);
            return true;
        }

        // Eleven AF- screens, of which only those the profile grants remain.
        if (string.Equals(code, "accounting_firm", StringComparison.OrdinalIgnoreCase))
        {
            // Micro spec: ENGAGEMENT → TIMESHEET → WIP → BILLING → COLLECTION
            spec = WithScreens(node, profile, "دورة مكتب محاسبة — ارتباط، ساعات، WIP، فوترة، تحصيل", "Accounting firm — engagement, timesheet, WIP, billing, collection",
                [
                    "AF-DASH", "AF-IN-L/O", "AF-SCH-L/O", "AF-EX-L/O", "AF-ENG-L/O", "AF-TS-L/O",
                    "AF-INV-L/O", "AF-CLI-L/O", "AF-CLS-L/O", "AF-RP-WIP", "AF-RP-BILL",
                ],
                [
                    K("active_engagements", "ارتباطات نشطة", "Active engagements", "count"),
                    K("billable_hours", "ساعات قابلة للفوترة", "Billable hours (week)", "hours"),
                    K("draft_invoices", "مسودات فواتير", "Draft invoices", "count"),
                    K("sales_today", "فوترة اليوم", "Billing today", "currency"),
                    K("ar_overdue", "ذمم متأخرة", "Overdue AR", "currency"),
                ]);
            return true;
        }

        // Finance-group codes were kept out of the dedicated branch, so they arrive here.
        if (LanreRen.Core.Finance.FinanceGroupCapability.IsDedicated(code))
        {
            // The deck is drawn from the profile's own screens in profile order. It takes any id
            // starting with RTL-, BF- or FCE-, or containing -DASH or FI- anywhere, up to the
            // first eight matches. Since these already come from the profile, WithScreens only
            // removes duplicates and applies the four-screen floor.
            spec = WithScreens(node, profile,
                $"دورة {node.NameAr} — طلب، قرار، عقد، صرف، تحصيل", $"Lending cycle — apply, decide, contract, disburse, collect ({node.Code})",
                profile.Screens.Where(s => s.StartsWith("RTL-", StringComparison.Ordinal)
                    || s.Contains("-DASH", StringComparison.Ordinal)
                    || s.StartsWith("BF-", StringComparison.Ordinal)
                    || s.StartsWith("FCE-", StringComparison.Ordinal)
                    || s.Contains("FI-", StringComparison.Ordinal)).Take(8).ToList(),
                [
                    K("portfolio", "المحفظة القائمة", "Portfolio outstanding", "currency"),
                    K("dpd30", "متأخر 30+", "DPD 30+", "currency"),
                    K("disburse_today", "صرف اليوم", "Disbursements today", "currency"),
                    K("approval_rate", "نسبة الموافقة", "Approval rate", "percent"),
                    K("npl_ratio", "NPL", "NPL ratio", "percent"),
                ]);
            return true;
        }

        // Covers construction activities and fleet activities. The fleet binding may be null, in
        // which case the sector and specialty codes are null too.
        if (Masters.ConstructionOps.IsConstructionActivity(code) || Construction.ConstructionActivityFleet.IsFleetActivity(code))
        {
            var fleetBinding = Construction.ConstructionActivityFleet.TryResolve(code);
            var sectorCode = fleetBinding?.SectorCode;
            var specialtyCode = fleetBinding?.SpecialtyCode;
            // Depth is looked up even when the sector code is null; its SectorCode appears only in
            // the sector-level process text.
            var depth = Construction.ConstructionSectorOperationalDepth.For(sectorCode);
            // Screens come from the construction platform's required list for this code and are
            // still filtered by the profile inside WithScreens.
            var screens = Construction.ConstructionPlatformCapability.RequiredScreensForActivity(code).ToList();
            var nameAr = node.NameAr;
            var nameEn = node.NameEn;
            // Four process texts, picked in this order. Whole-fleet wording applies when the
            // binding covers all specialties or the code spans the whole fleet. Next comes
            // specialty wording when a specialty code is set, then generic wording when there is
            // no sector, and otherwise sector wording with the depth's sector code.
            var constructionProcAr = fleetBinding?.EncompassesAllSpecialties == true || Construction.ConstructionActivityFleet.EncompassesEntireFleet(code)
                ? $"دورة مقاولات عامة ({nameAr}) — كل القطاعات والتخصصات، BOQ، قياس، مستخلصات، تكلفة، إغلاق"
                : !string.IsNullOrWhiteSpace(specialtyCode)
                    ? $"دورة تخصص مقاولات ({nameAr}) — BOQ تخصص، قياس، مستخلصات، تكلفة، إغلاق"
                    : sectorCode is null
                    ? $"دورة مقاولات ({nameAr}) — مشاريع، عقود، BOQ، موقع، مستخلصات، إغلاق"
                    : $"دورة قطاع مقاولات ({nameAr} / {depth.SectorCode}) — قالب BOQ قطاع، قياس، مستخلصات، تكلفة، إغلاق";
            // The English text follows the same four-way choice, so both languages describe the
            // same scope.
            var constructionProcEn = fleetBinding?.EncompassesAllSpecialties == true || Construction.ConstructionActivityFleet.EncompassesEntireFleet(code)
                ? $"General contracting ({nameEn}) — all sectors/specialties, BOQ, measure, IPC, cost, closeout"
                : !string.IsNullOrWhiteSpace(specialtyCode)
                    ? $"Construction specialty ({nameEn}) — specialty BOQ, measure, IPC, cost, closeout"
                    : sectorCode is null
                    ? $"Construction ({nameEn}) — projects, contracts, BOQ, site, IPC, closeout"
                    : $"Construction sector ({nameEn} / {depth.SectorCode}) — sector BOQ, measure, IPC, cost, closeout";
            // KPI labels carry the node's names, while the ids stay fixed and are namespaced
            // later, for example ops. plus the code with hyphens turned to underscores, then
            // .active_projects.
            spec = WithScreens(node, profile, constructionProcAr, constructionProcEn, screens,
                [
                    K("active_projects", $"مشاريع {nameAr} النشطة", $"{nameEn} active projects", "count"),
                    K("boq_progress", $"تقدم BOQ {nameAr}", $"{nameEn} BOQ progress", "percent"),
                    K("open_ipc", $"مستخلصات {nameAr} المفتوحة", $"{nameEn} open IPCs", "count"),
                    K("open_claims", $"مطالبات {nameAr} المفتوحة", $"{nameEn} open claims", "count"),
                    K("cost_variance", $"انحراف تكلفة {nameAr}", $"{nameEn} cost variance", "currency"),
                ]);
            return true;
        }

        // T0 generic backbone (remaining codes) — DNA screen decks for long-tail operational activities.
        if (ActivityOperationalDnaRegistry.TryGet(code, out var dna) && !HandCraftedLiveSpecCodes.Contains(code))
        {
            // Last resort for remaining codes with a DNA entry, hand-crafted codes excepted.
            spec = BuildFromDna(node, profile, dna);
            return true;
        }

        // No branch matched, so the spec stays null.
        return false;
    }

    /// <summary>
    /// Turns a DNA entry into a spec. Cycle steps become the screen deck, and DNA KPIs and report
    /// labels become namespaced KPIs and reports. The default builder fills any part that comes up
    /// short.
    /// </summary>
    private static ActivityOperationalSpec BuildFromDna(ActivityNode node, ActivityProfile profile, ActivityOperationalDnaEntry dna)
    {
        // Namespace for KPI and report ids; a code such as cold-store gives ops.cold_store.
        var codeNorm = "ops." + node.Code.Replace('-', '_');
        // Cycle steps are used directly as screen ids. Blank steps are dropped and duplicates are
        // removed by exact comparison.
        var screens = dna.DocumentCycleStepsAr.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.Ordinal).ToList();
        // A dedicated sub-activity shell owns its own screen deck.
        if (ActivityDedicatedRegistry.IsDedicatedShell(node.Code) && ActivityDedicatedRegistry.TryGet(node.Code, out var shell))
        {
            // A dedicated shell's own deck replaces the DNA steps entirely.
            screens = shell.Screens.ToList();
        }
        if (screens.Count < 4)
        {
            // A short deck gets a closing step named after the node; it survives the next filter
            // only if the profile lists that exact id.
            screens.Add("إقفال " + node.NameAr);
        }

        var allowed = profile.Screens.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Only screens the profile grants remain, compared case-insensitively.
        screens = screens.Where(allowed.Contains).ToList();
        if (screens.Count < 4)
        {
            // Below four screens, the whole deck is replaced by signature screens rather than
            // topped up.
            screens = ActivityOperationalSpecBuilder.SignatureScreens(profile, node.Code).ToList();
        }

        // Each DNA KPI is a pair. Its id gets the namespace unless it already starts with ops.,
        // its one label fills both languages, and every kind is ratio. Ids that collide
        // case-insensitively keep the first as is and number the rest, so two margin entries
        // become ops.x.margin and ops.x.margin.2. GroupBy moves each duplicate right after its
        // first occurrence.
        var kpis = dna.Kpis.Select(k => new OperationalKpi(
            k.Item1.StartsWith("ops.", StringComparison.Ordinal) ? k.Item1 : $"{codeNorm}.{k.Item1}",
            k.Item2,
            k.Item2,
            "ratio"))
            .ToArray()
            .GroupBy(k => k.Id, StringComparer.OrdinalIgnoreCase)
            .SelectMany(group => group.Select((k, index) => index == 0 ? k : k with { Id = $"{k.Id}.{index + 1}" }))
            .ToArray();
        // The default spec supplies any missing reports, KPIs, search entities and exception
        // checks.
        var draft = ActivityOperationalSpecBuilder.BuildDefault(node, profile);
        // Report i gets the id rpt.{i+1} and borrows the screen of the draft report at the same
        // index, or null when the draft has fewer reports.
        var reports = dna.ReportLabelsAr.Select((label, i) => new OperationalReport(
            $"{codeNorm}.rpt.{i + 1}",
            label,
            label,
            draft.Reports.ElementAtOrDefault(i)?.ScreenId))
            .ToArray();
        if (reports.Length < 3)
        {
            // With fewer than three DNA reports, the DNA ones are discarded in favour of the first
            // three draft reports.
            reports = draft.Reports.Take(3).ToArray();
        }

        // The English identity text is capped at 240 characters by slicing. KPIs fall back to the
        // first five draft KPIs when the DNA gives fewer than five. DNA exception checks win
        // whenever there is at least one.
        return new ActivityOperationalSpec(
            node.Code,
            dna.IdentityAr,
            $"{node.NameEn} — {dna.IdentityAr}".Length <= 240 ? $"{node.NameEn} — {dna.IdentityAr}" : $"{node.NameEn} — {dna.IdentityAr}"[..240],
            screens,
            kpis.Length >= 5 ? kpis : draft.DashboardKpis.Take(5).ToArray(),
            reports,
            draft.SearchEntities,
            dna.ExceptionChecksAr.Count > 0 ? dna.ExceptionChecksAr : draft.ExceptionChecks,
            screens,
            ActivityOperationalSpecBuilder.ComputeUniquenessKey(node.Code, dna.IdentityAr, kpis.Select(k => k.Id), screens));
    }

    /// <summary>
    /// Shared finisher for the hand-written decks. It filters candidate screens against the
    /// profile, merges the private cycle, normalizes KPI ids and repairs mis-decoded Arabic labels.
    /// Reports, search entities and exception checks come from the default spec.
    /// </summary>
    private static ActivityOperationalSpec WithScreens(
        ActivityNode node,
        ActivityProfile profile,
        string procAr,
        string procEn,
        IReadOnlyList<string> cycleScreens,
        IReadOnlyList<OperationalKpi> kpis)
    {
        var allowed = profile.Screens.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Removes duplicates case-insensitively and keeps only profile-granted screens, in the
        // candidate order and with the first spelling of each id.
        var filtered = cycleScreens.Distinct(StringComparer.OrdinalIgnoreCase).Where(allowed.Contains).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (filtered.Count < 4)
        {
            // Fewer than four survivors means the whole list is discarded for the signature
            // screens. With the billing deck, a profile granting only three of its ten ids gets
            // the signature deck.
            filtered = ActivityOperationalSpecBuilder.SignatureScreens(profile, node.Code).ToList();
        }

        // The private-cycle merge runs after the floor check, on whichever list was chosen.
        filtered = ActivityPersonalityNavigation.MergePrivateCycle(node.Code, filtered).ToList();

        ActivityOperationalBlueprint.VerticalKind(profile);
        var draft = ActivityOperationalSpecBuilder.BuildDefault(node, profile);
        // Same namespace rule as BuildFromDna, so both paths produce ids of one shape.
        var codeNorm = "ops." + node.Code.Replace('-', '_');
        // Bare ids get the namespace and Arabic labels are repaired. Colliding ids then get .2, .3
        // suffixes in order, exactly as in BuildFromDna.
        var normalizedKpis = kpis.Select((k, index) => k with
        {
            Id = k.Id.StartsWith("ops.", StringComparison.Ordinal) ? k.Id : $"{codeNorm}.{k.Id}",
            LabelAr = FixMojibake(k.LabelAr),
        }).GroupBy(k => k.Id, StringComparer.OrdinalIgnoreCase)
            .SelectMany(group => group.Select((k, index) => index == 0 ? k : k with { Id = $"{k.Id}.{index + 1}" }))
            .ToArray();
        // Only the Arabic process text is repaired for display. The raw text seeds the uniqueness
        // key, together with the KPI ids and the filtered screens.
        return new ActivityOperationalSpec(
            node.Code,
            FixMojibake(procAr),
            procEn,
            filtered,
            normalizedKpis,
            draft.Reports.Select(r => r with { LabelAr = FixMojibake(r.LabelAr) }).ToArray(),
            draft.SearchEntities.Select(e => e with { LabelAr = FixMojibake(e.LabelAr) }).ToArray(),
            draft.ExceptionChecks.Select(FixMojibake).ToArray(),
            filtered,
            ActivityOperationalSpecBuilder.ComputeUniquenessKey(node.Code, procAr, normalizedKpis.Select(k => k.Id), filtered));
    }

    /// <summary>
    /// Undoes UTF-8 text that was read as Latin-1. Arabic letters encode in UTF-8 with lead bytes
    /// D8 to DB, which appear as Ø, Ù, Ú or Û in Latin-1; strings containing neither Ø nor Ù are
    /// left alone. Re-encoding as Latin-1 recovers the original bytes, which are then decoded as
    /// UTF-8, so Ø§ becomes bytes D8 A7, the letter alef.
    /// </summary>
    private static string FixMojibake(string value)
    {
        // Null, empty, or no marker character: the value is returned unchanged.
        if (string.IsNullOrEmpty(value) || (!value.Contains('Ø') && !value.Contains('Ù')))
        {
            return value;
        }

        try
        {
            return Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
        }
        catch (Exception)
        {
            // Any exception during the round trip leaves the value unchanged.
            return value;
        }
    }

    /// <summary>
    /// Builds the RIBA spec without WithScreens. Screens come straight from the fleet's operational
    /// desks, deduplicated, with no profile filter, no four-screen floor and no private-cycle
    /// merge, so an empty desk list leaves the deck empty.
    /// </summary>
    private static ActivityOperationalSpec BuildEngineeringConsultingRibaSpec(ActivityNode node, ActivityProfile profile)
    {
        var screens = new List<string>();
        foreach (var desk in Construction.ConstructionActivityFleet.OperationalDesksFor(node.Code))
        {
            screens.Add(desk.ScreenId);
        }

        screens = screens.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Seven KPIs whose ids already carry the ops.engineering_consulting namespace, so no
        // renaming step is needed.
        var kpis = new[]
        {
            K("ops.engineering_consulting.active_projects", "مشاريع RIBA النشطة", "Active RIBA projects", "count"),
            K("ops.engineering_consulting.pending_gates", "بوابات معلّقة", "Pending stage gates", "count"),
            K("ops.engineering_consulting.forms_draft", "نماذج مسودة", "Draft stage forms", "count"),
            K("ops.engineering_consulting.fee_claims", "مطالبات رسوم", "Open fee claims", "count"),
            K("ops.engineering_consulting.stage_progress", "تقدم المراحل", "Stage progress", "percent"),
            K("ops.engineering_consulting.open_rfi", "RFI مفتوحة", "Open RFIs", "count"),
            K("ops.engineering_consulting.open_ncr", "NCR مفتوحة", "Open NCRs", "count"),
        };

        // Seventeen reports bound to fixed screen ids; RP-PRJ and RP-PRJ-GL are each shared by two
        // reports.
        var reports = new[]
        {
            new OperationalReport("eng.weekly.project", "التقرير الأسبوعي للمشروع", "Weekly Project Report", "SCREEN-075"),
            new OperationalReport("eng.project.checklist", "قائمة تحقق المشروع", "Project Checklist", "SCREEN-076"),
            new OperationalReport("eng.project.checklist-id", "قائمة تحقق التصميم الداخلي", "Project Checklist-ID", "SCREEN-077"),
            new OperationalReport("eng.stage.progress", "تقدم المراحل 0–7", "Stage progress 0–7", "RP-ENG-STG-01"),
            new OperationalReport("eng.gate.pending", "بوابات RIBA معلّقة", "Pending RIBA gates", "RP-ENG-GATE-01"),
            new OperationalReport("eng.fee.claims", "مطالبات المعالم / AR", "Milestone fee claims / AR", "RP-AR"),
            new OperationalReport("eng.form.register", "سجل النماذج REG", "Form register REG", "RP-ENG-FRM-01"),
            new OperationalReport("eng.site.supervision", "إشراف موقع (مرحلة 5)", "Site supervision (stage 5)", "RP-ENG-SITE-01"),
            new OperationalReport("eng.portfolio.status", "حالة محفظة المشاريع", "Project portfolio status", "RP-PRJ"),
            new OperationalReport("eng.design.progress", "تقدم التصميم والتنفيذ", "Design and delivery progress", "RP-PRJ-EVM"),
            new OperationalReport("eng.project.cost", "تكلفة المشروع ودفتر الأستاذ", "Project cost and general ledger", "RP-PRJ-GL"),
            new OperationalReport("eng.budget.actual", "الميزانية مقابل الفعلي", "Budget versus actual", "RP-PRJ-BUD"),
            new OperationalReport("eng.project.profitability", "ربحية المشروع", "Project profitability", "RP-PRJ"),
            new OperationalReport("eng.invoice.aging", "أعمار فواتير العملاء", "Invoice ageing", "RP-ARAGE"),
            new OperationalReport("eng.cash.flow", "التدفق النقدي", "Cash flow", "RP-CF"),
            new OperationalReport("eng.staff.roster", "كشف فريق المشروع", "Project staff roster", "RP-EMP"),
            new OperationalReport("eng.project.ledger", "دفتر الأستاذ حسب المشروع", "Project ledger", "RP-PRJ-GL"),
        };

        var draft = ActivityOperationalSpecBuilder.BuildDefault(node, profile);
        // Only search entities and exception checks come from the default spec. The uniqueness key
        // is seeded with a fixed plan name instead of the process text.
        return new ActivityOperationalSpec(
            node.Code,
            "دورة استشارات هندسية RIBA — مراحل 0–7، بوابات، سجل نماذج، رسوم، Core AR",
            "Engineering consulting RIBA — stages 0–7, gates, form register, fees, Core AR",
            screens,
            kpis,
            reports,
            draft.SearchEntities,
            draft.ExceptionChecks,
            screens,
            ActivityOperationalSpecBuilder.ComputeUniquenessKey(node.Code, "riba-plan-of-work-2020", kpis.Select(k => k.Id), screens));
    }

    /// <summary>
    /// Retail store spec. Screens are the retail sidebar's required ids, deduplicated but not
    /// filtered by the profile, and the deck has no minimum size.
    /// </summary>
    private static ActivityOperationalSpec BuildRetailStoreSpec(ActivityNode node, ActivityProfile profile)
    {
        var screens = LanreRen.Core.Commerce.RetailOperationalSidebar.RequiredScreenIds()
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // KPI ids already carry the ops.retail namespace. The four reports point at the sales
        // register, margin, POS shift and stock balance screens.
        var kpis = new[]
        {
            K("ops.retail.day_sales", "مبيعات اليوم", "Today's store sales", "currency"),
            K("ops.retail.basket", "متوسط السلة", "Average basket", "currency"),
            K("ops.retail.returns", "معدل المرتجعات", "Return rate", "percent"),
            K("ops.retail.shrink", "فروقات / اهتلاك", "Shrink variance", "currency"),
            K("ops.retail.pos_tx", "معاملات POS", "POS transactions", "count"),
        };
        var reports = new[]
        {
            new OperationalReport("retail.store-sales", "مبيعات المتجر", "Store sales", "RP-SREG"),
            new OperationalReport("retail.basket-margin", "هامش التجزئة", "Retail margin", "RP-MARGIN"),
            new OperationalReport("retail.z-close", "إقفال يوم / Z", "Z close", "POS-SHIFT"),
            new OperationalReport("retail.stock-by-store", "مخزون المتجر", "Stock by store", "ST-BAL"),
        };
        var draft = ActivityOperationalSpecBuilder.BuildDefault(node, profile);
        // The key seed retail-store-omni is constant, so the key varies only with the code, the
        // KPI ids and the screens.
        return new ActivityOperationalSpec(
            node.Code,
            "دورة متجر تجزئة — افتتاح، POS، مخزون فرع، BOPIS، مرتجع، Z، Core GL/AR",
            "Retail store — open day, POS, branch stock, BOPIS, returns, Z, Core GL/AR",
            screens,
            kpis,
            reports,
            draft.SearchEntities,
            draft.ExceptionChecks,
            screens,
            ActivityOperationalSpecBuilder.ComputeUniquenessKey(node.Code, "retail-store-omni", kpis.Select(k => k.Id), screens));
    }

    /// <summary>
    /// Wholesale B2B spec with a layered screen choice. It uses the DNA cycle steps when the code
    /// has a DNA entry, otherwise the wholesale sidebar's ids, and either list is then filtered by
    /// the profile.
    /// </summary>
    private static ActivityOperationalSpec BuildTradingWholesaleSpec(ActivityNode node, ActivityProfile profile)
    {
        var cited = LanreRen.Core.Commerce.WholesaleTradingOperationalSidebar.RequiredScreenIds()
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        List<string> screens;
        if (ActivityOperationalDnaRegistry.TryGet(node.Code, out var dna))
        {
            screens = dna.DocumentCycleStepsAr.Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.Ordinal).ToList();
        }
        else
        {
            screens = cited;
        }

        var profileScreens = profile.Screens.ToHashSet(StringComparer.OrdinalIgnoreCase);
        screens = screens.Where(profileScreens.Contains).ToList();
        // Fewer than four profile-granted DNA screens: fall back to the sidebar ids the profile
        // grants.
        if (screens.Count < 4)
        {
            screens = cited.Where(profileScreens.Contains).ToList();
        }

        if (screens.Count < 4)
        {
            // Still fewer than four: use the signature screens.
            screens = ActivityOperationalSpecBuilder.SignatureScreens(profile, node.Code).ToList();
        }
        var kpis = new[]
        {
            K("ops.trading.open_sales", "أوامر بيع مفتوحة", "Open wholesale sales orders", "count"),
            K("ops.trading.over_limit", "عملاء متجاوزي حد", "Over credit limit customers", "count"),
            K("ops.trading.in_picking", "تحت الانتقاء", "In picking", "count"),
            K("ops.trading.trips_today", "رحلات اليوم", "Trips today", "count"),
            K("ops.trading.collections_today", "تحصيل اليوم", "Collections today", "currency"),
        };
        var reports = new[]
        {
            new OperationalReport("wholesale.daily-sales", "مبيعات الجملة اليومية", "Wholesale daily sales", "RP-SREG"),
            new OperationalReport("wholesale.customer-aging", "أعمار ديون الجملة", "Wholesale AR ageing", "RP-ARAGE"),
            new OperationalReport("wholesale.stock-available", "مخزون الجملة المتاح", "Wholesale stock available", "ST-LED"),
            new OperationalReport("wholesale.delivery-performance", "أداء توزيع الجملة", "Wholesale delivery performance", "SA-DL-L/O"),
        };
        var draft = ActivityOperationalSpecBuilder.BuildDefault(node, profile);
        // The unfiltered sidebar ids go in the slot where the other builders repeat the screen
        // deck, while the uniqueness key uses the chosen screens.
        return new ActivityOperationalSpec(
            node.Code,
            "دورة تجارة جملة B2B — ائتمان، تسعير، تجهيز، توزيع، POD، تحصيل، Core GL/AR",
            "Wholesale B2B — credit, pricing, fulfillment, distribution, POD, collection, Core GL/AR",
            screens,
            kpis,
            reports,
            draft.SearchEntities,
            draft.ExceptionChecks,
            cited,
            ActivityOperationalSpecBuilder.ComputeUniquenessKey(node.Code, "wholesale-b2b-trading", kpis.Select(k => k.Id), screens));
    }

    /// <summary>
    /// Shorthand for a KPI record holding the id, Arabic label, English label and a kind such as
    /// count, currency or percent.
    /// </summary>
    private static OperationalKpi K(string id, string ar, string en, string kind) => new(id, ar, en, kind);
}
