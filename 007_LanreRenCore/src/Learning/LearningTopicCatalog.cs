/*
 * Holds a fixed, bilingual (Arabic and English) catalog of help topics and looks them up in three
 * ways: by free-text query, by navigation item, or by activity. Each topic ties a menu and
 * navigation item to an answer, steps, common errors and related navigation ids. The catalog is
 * built once when the type initializes and nothing in the class changes it afterwards, so the
 * lookups share no mutable state and can be called in any order. MatchByAlias runs the query and
 * every alias through the same Normalize step and returns the single topic whose longest matching
 * alias wins. ForNavItem and ForActivity only filter the list, keeping catalog order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Learning;

/// <summary>
/// Curated micro-course attached to a concrete screen (نافذة Desk حقيقية) — not a generic chapter from the book.
/// </summary>
public static class LearningTopicCatalog
{
    /// <summary>
    /// Each Ar/En field pair carries the same content in the two languages; the step and error
    /// arrays are paired the same way. ActivityScope "core" marks a topic that ForActivity returns
    /// for every activity code. SearchAliases is the only field MatchByAlias reads.
    /// RelatedNavItemIds are plain strings; several, such as "accounts" or "trial", are not the
    /// NavItemId of any topic here, so ForNavItem can return an empty list for them.
    /// </summary>
    public sealed record Topic(
        string Id,
        string ActivityScope,
        string MenuId,
        string NavItemId,
        string[] SearchAliases,
        string AnswerAr,
        string AnswerEn,
        string[] StepsAr,
        string[] StepsEn,
        string[] ErrorsAr,
        string[] ErrorsEn,
        string[] RelatedNavItemIds);

    /// <summary>
    /// Catalog order matters in two places: ties in MatchByAlias go to the earlier topic, and both
    /// filters return topics in this order. NavItemId is not unique: "sales-invoice" and
    /// "sales-return" both use "invoices", so ForNavItem("invoices") returns both of them.
    /// </summary>
    public static IReadOnlyList<Topic> All { get; } =
    [
        new Topic(
            Id: "gl-expense-electricity",
            ActivityScope: "core",
            MenuId: "finance",
            NavItemId: "journals",
            SearchAliases: new[] { "مصروف كهرباء", "قيد كهرباء", "قيد مصروف", "مصروف", "electricity expense", "record expense", "journal entry expense", "عاوز اسجل مصروف", "ازاي اعمل قيد" },
            AnswerAr: "لتسجيل مصروف (مثل الكهرباء) استخدم شاشة القيود اليومية، ثم حدّد حساب المصروف والحساب المقابل (بنك أو صندوق) وأدخل المبلغ والبيان.",
            AnswerEn: "To record an expense such as electricity, open Journals, choose the expense and offset (bank or cash) accounts, enter amount and memo, then post when ready.",
            StepsAr: new[] { "من قائمة المالية افتح «القيود».", "أنشئ قيداً جديداً.", "في السطر: حساب مصروف الكهرباء (مدين) والحساب المقابل (دائن) مثل البنك.", "أدخل المبلغ والبيان (مثال: فاتورة كهرباء شهر …).", "راجع التوازن واحفظ/رحّل حسب دورة اعتماد شركتك." },
            StepsEn: new[] { "Open Finance → Journals.", "Create a new journal.", "Debit electricity expense; credit bank or cash.", "Enter amount and memo (e.g. utility bill period).", "Balance, save, and post per your approval workflow." },
            ErrorsAr: new[] { "نسيان الحساب المقابل يمنع توازن القيد.", "حساب غير فعّال أو محظور على الفرع الحالي.", "الفترة المالية مغلقة." },
            ErrorsEn: new[] { "Missing offset account breaks balance.", "Inactive or branch-blocked account.", "Fiscal period closed." },
            RelatedNavItemIds: new[] { "accounts", "banks", "reconcile" }),

        new Topic(
            Id: "sales-invoice",
            ActivityScope: "core",
            MenuId: "sales",
            NavItemId: "invoices",
            SearchAliases: new[] { "فاتورة", "فاتورة بيع", "اعمل فاتورة", "sales invoice", "invoice", "ازاي اسجل فاتورة" },
            AnswerAr: "فاتورة البيع تُنشأ من شاشة فواتير المبيعات: اختر العميل، أضف الأصناف، ثم احفظ واتبع الاعتماد والترحيل حسب إعداد شركتك.",
            AnswerEn: "Create a sales invoice from Sales invoices: pick customer, add lines, save, then follow approval and posting.",
            StepsAr: new[] { "افتح المبيعات → فواتير المبيعات.", "جديد: اختر العميل وتاريخ الفاتورة.", "أضف الأصناف والكميات والأسعار.", "راجع الضريبة والإجمالي.", "احفظ ثم أرسل للاعتماد/الترحيل." },
            StepsEn: new[] { "Open Sales → Sales invoices.", "New: customer and invoice date.", "Add items, quantities, prices.", "Review tax and total.", "Save; submit for approval/post." },
            ErrorsAr: new[] { "عميل بدون حساب أو حد ائتمان.", "صنف غير متاح في المخزن أو بدون سعر.", "محاولة ترحيل قبل الاعتماد." },
            ErrorsEn: new[] { "Customer credit/limit issues.", "Item stock or price missing.", "Posting before approval." },
            RelatedNavItemIds: new[] { "quotes", "orders", "payments", "products" }),

        new Topic(
            Id: "sales-return",
            ActivityScope: "core",
            MenuId: "sales",
            NavItemId: "invoices",
            SearchAliases: new[] { "مرتجع", "مرتجع بيع", "return", "sales return", "ارجاع فاتورة" },
            AnswerAr: "مرتجع البيع يُسجّل كإشعار دائن/مرتجع من مسار المبيعات (نوع مستند Return) مرتبطاً بالعميل والأصناف المرتجعة.",
            AnswerEn: "Record a sales return as a return/credit document from Sales (Return type) with customer and returned items.",
            StepsAr: new[] { "من المبيعات اختر «مرتجع» أو إنشاء فاتورة نوع Return.", "حدّد العميل والفاتورة المرجعية إن وُجدت.", "أدخل الأصناف المرتجعة والكميات.", "راجع القيم والضريبة.", "احفظ واتبع الاعتماد والترحيل." },
            StepsEn: new[] { "From Sales choose Return or create invoice type Return.", "Select customer and reference invoice if any.", "Enter returned items and quantities.", "Review amounts and tax.", "Save; approval/post per workflow." },
            ErrorsAr: new[] { "كمية مرتجع أكبر من المباع.", "فاتورة أصل غير مرحّلة." },
            ErrorsEn: new[] { "Return qty exceeds sold.", "Original invoice not posted." },
            RelatedNavItemIds: new[] { "quotes", "orders" }),

        new Topic(
            Id: "inventory-add-item",
            ActivityScope: "core",
            MenuId: "home",
            NavItemId: "products",
            SearchAliases: new[] { "اضافة صنف", "أضف صنف", "صنف جديد", "add item", "new product", "sku" },
            AnswerAr: "الأصناف تُدار من شاشة الأصناف في الرئيسية/الأستاذ: عرّف الكود والاسم والوحدة والضريبة وربط المخزن.",
            AnswerEn: "Manage items from Home → Items: code, name, UoM, tax, warehouse links.",
            StepsAr: new[] { "افتح الرئيسية → الأصناف.", "جديد: الكود والاسم.", "حدّد الوحدة وفئة الصنف والضريبة.", "فعّل التتبع (دفعة/صلاحية) إن لزم.", "احفظ." },
            StepsEn: new[] { "Open Home → Items.", "New: code and name.", "Set UoM, category, tax.", "Enable batch/expiry if needed.", "Save." },
            ErrorsAr: new[] { "كود مكرر.", "وحدة غير معرّفة." },
            ErrorsEn: new[] { "Duplicate code.", "Missing UoM." },
            RelatedNavItemIds: new[] { "itemcategories", "units", "warehouses" }),

        new Topic(
            Id: "hotel-room-booking",
            ActivityScope: "hospitality",
            MenuId: "hospitality",
            NavItemId: "ht-reservations",
            SearchAliases: new[] { "حجز غرفة", "احجز غرفة", "hotel reservation", "book room", "ازاي احجز" },
            AnswerAr: "في نشاط الفندق: افتح الحجوزات، أنشئ حجزاً بالنزيل والتواريخ والغرفة/النوع، ثم أكمل تسجيل الوصول والتحصيل من حساب النزيل.",
            AnswerEn: "For hotel activity: open Reservations, create guest stay with dates and room type, then check-in and charge via guest folio.",
            StepsAr: new[] { "افتح الضيافة → الحجوزات.", "حجز جديد: بيانات النزيل وتواريخ الوصول والمغادرة.", "اختر نوع الغرفة/الغرفة المتاحة.", "أكد السعر والضمان إن وُجد.", "عند الوصول: تسجيل دخول وربط حساب النزيل." },
            StepsEn: new[] { "Open Hospitality → Reservations.", "New reservation: guest and stay dates.", "Pick room type/room.", "Confirm rate/deposit.", "On arrival: check-in and folio." },
            ErrorsAr: new[] { "لا توفر للغرفة في التاريخ.", "تعارض حجز." },
            ErrorsEn: new[] { "No availability.", "Double booking." },
            RelatedNavItemIds: new[] { "ht-rooms", "ht-folios", "ht-calendar" }),

        new Topic(
            Id: "health-prescription",
            ActivityScope: "health",
            MenuId: "health",
            NavItemId: "hl-prescriptions",
            SearchAliases: new[] { "وصفة", "وصفة طبية", "prescription", "rx", "ازاي اسجل وصفة" },
            AnswerAr: "سجّل الوصفة من شاشة الوصفات الطبية بعد ربطها بالزيارة/المريض، ثم استخدم صرف الأدوية إذا كان نشاط الصيدلة مفعّلاً.",
            AnswerEn: "Create prescriptions from Prescriptions linked to encounter/patient; use dispensing when pharmacy capability is on.",
            StepsAr: new[] { "افتح الصحة → الوصفات الطبية.", "اختر المريض والزيارة.", "أضف الأدوية والجرعات.", "احفظ واعتمد حسب السياسة.", "للصرف: شاشة صرف الأدوية." },
            StepsEn: new[] { "Open Health → Prescriptions.", "Select patient/encounter.", "Add drugs and doses.", "Save/approve per policy.", "Dispense via Pharmacy dispensing if enabled." },
            ErrorsAr: new[] { "دواء غير موجود في formulary.", "زيارة غير مغلقة." },
            ErrorsEn: new[] { "Drug not on formulary.", "Encounter not closed." },
            RelatedNavItemIds: new[] { "hl-encounters", "hl-dispense", "hl-patients" }),

        new Topic(
            Id: "bakery-production-order",
            ActivityScope: "bakery",
            MenuId: "bakery",
            NavItemId: "bk-production",
            SearchAliases: new[] { "امر انتاج", "أمر إنتاج", "production order", "bake", "انتاج مخبز" },
            AnswerAr: "من المخبز: أنشئ أمر إنتاج مرتبطاً بالوصفة/BOM، ثم نفّذ الاستهلاك والإنتاج والتسليم حسب لوحة التصنيع.",
            AnswerEn: "In Bakery: create a production order from recipe/BOM, execute consumption/output via manufacturing desk.",
            StepsAr: new[] { "افتح المخبز → أوامر الإنتاج.", "جديد: اختر المنتج/الوصفة.", "حدّد الكمية وتاريخ الإنتاج.", "راجع المواد من MRP/الوصفة.", "أكد التشغيل وأغلق أمر الإنتاج." },
            StepsEn: new[] { "Open Bakery → Production orders.", "New: product/recipe.", "Quantity and date.", "Review BOM materials.", "Execute and close order." },
            ErrorsAr: new[] { "نقص مكونات.", "وصفة غير معتمدة." },
            ErrorsEn: new[] { "Missing ingredients.", "Recipe not approved." },
            RelatedNavItemIds: new[] { "bk-recipes", "bk-mrp", "bk-dash-mfg" }),

        new Topic(
            Id: "report-profit-loss",
            ActivityScope: "core",
            MenuId: "reports",
            NavItemId: "profit-loss",
            SearchAliases: new[] { "تقرير الأرباح", "قائمة الدخل", "profit", "p&l", "profit and loss", "أرباح" },
            AnswerAr: "تقرير الأرباح (قائمة الدخل) من قائمة التقارير — يعرض الإيرادات والمصروفات وصافي الربح للفترة.",
            AnswerEn: "Profit and loss (income statement) under Reports for the selected period.",
            StepsAr: new[] { "افتح التقارير → قائمة الدخل.", "حدّد الفترة والفرع إن وُجد.", "راجع الإيرادات والمصروفات.", "صدّر أو اطبع حسب الحاجة." },
            StepsEn: new[] { "Open Reports → Profit and loss.", "Select period/branch.", "Review revenue and expenses.", "Export or print as needed." },
            ErrorsAr: new[] { "فترة مغلقة جزئياً.", "حسابات غير مرحّلة." },
            ErrorsEn: new[] { "Period closed.", "Unposted documents." },
            RelatedNavItemIds: new[] { "balance-sheet", "trial" }),

        new Topic(
            Id: "purchase-invoice",
            ActivityScope: "core",
            MenuId: "purchasing",
            NavItemId: "purchase-invoices",
            SearchAliases: new[] { "فاتورة شراء", "فاتورة مشتريات", "purchase invoice", "vendor bill", "مورد" },
            AnswerAr: "فاتورة الشراء من المشتريات: اختر المورد، أضف الأصناف/المصروفات، ثم احفظ واتبع الاعتماد والترحيل.",
            AnswerEn: "Create a purchase invoice: vendor, lines, save, approval and posting.",
            StepsAr: new[] { "افتح المشتريات → فواتير الشراء.", "جديد: المورد وتاريخ الفاتورة.", "أضف البنود والكميات والأسعار.", "راجع الضريبة والإجمالي.", "احفظ ثم رحّل حسب السياسة." },
            StepsEn: new[] { "Open Purchasing → Purchase invoices.", "New: vendor and date.", "Add lines, qty, price.", "Review tax and total.", "Save and post per policy." },
            ErrorsAr: new[] { "مورد غير معرّف.", "حساب مخزون غير مرتبط." },
            ErrorsEn: new[] { "Unknown vendor.", "Stock account missing." },
            RelatedNavItemIds: new[] { "payments", "products", "requests" }),

        new Topic(
            Id: "pos-sale",
            ActivityScope: "core",
            MenuId: "pos",
            NavItemId: "pos",
            SearchAliases: new[] { "نقطة بيع", "pos", "كاشير", "بيع سريع", "touch pos" },
            AnswerAr: "نقطة البيع: افتح الوردية إن لزم، اختر الأصناف، حدّد طريقة الدفع، وأغلق الوردية في نهاية اليوم.",
            AnswerEn: "POS: open shift if required, ring items, take payment, close shift at day end.",
            StepsAr: new[] { "افتح نقطة البيع / POS.", "تحقق من الوردية والصندوق.", "أضف الأصناف للسلة.", "اختر الدفع (نقد/بطاقة/آجل).", "اطبع الإيصال وأغلق الوردية." },
            StepsEn: new[] { "Open POS.", "Verify shift and drawer.", "Add items to cart.", "Select payment method.", "Print receipt; close shift." },
            ErrorsAr: new[] { "وردية مغلقة.", "صنف بدون سعر POS." },
            ErrorsEn: new[] { "Shift closed.", "Item missing POS price." },
            RelatedNavItemIds: new[] { "products", "payments" }),

        new Topic(
            Id: "inventory-transfer",
            ActivityScope: "core",
            MenuId: "inventory",
            NavItemId: "transfer",
            SearchAliases: new[] { "تحويل مخزون", "تحويل بين مخازن", "stock transfer", "warehouse transfer" },
            AnswerAr: "تحويل المخزون بين المخازن: حدّد من/إلى، الأصناف والكميات، ثم اعتمد الحركة.",
            AnswerEn: "Transfer stock between warehouses: from/to, items, quantities, submit movement.",
            StepsAr: new[] { "افتح المخزون → التحويلات.", "جديد: مخزن المصدر والوجهة.", "أضف الأصناف والكميات.", "راجع التوفر في المصدر.", "اعتمد/رحّل التحويل." },
            StepsEn: new[] { "Open Inventory → Transfers.", "New: source and destination warehouse.", "Add items and quantities.", "Check source availability.", "Submit/post transfer." },
            ErrorsAr: new[] { "كمية أكبر من الرصيد.", "مخزن غير نشط." },
            ErrorsEn: new[] { "Qty exceeds on-hand.", "Inactive warehouse." },
            RelatedNavItemIds: new[] { "warehouses", "products", "stock" }),

        new Topic(
            Id: "automotive-service-order",
            ActivityScope: "automotive",
            MenuId: "automotive",
            NavItemId: "am-workflow-sale",
            SearchAliases: new[] { "أمر صيانة", "work order", "service order", "صيانة سيارات", "ورشة" },
            AnswerAr: "في نشاط السيارات: أنشئ أمر صيانة للمركبة، أضف الأعمال وقطع الغيار، ثم الفوترة والتسليم.",
            AnswerEn: "Automotive: service order for vehicle, jobs and parts, then invoice and delivery.",
            StepsAr: new[] { "افتح السيارات → أوامر الصيانة.", "جديد: المركبة والعميل.", "أضف بنود العمل وقطع الغيار.", "حدّد الفني والموعد.", "أكمل الفوترة والتسليم." },
            StepsEn: new[] { "Open Automotive → Service orders.", "New: vehicle and customer.", "Add labor and parts lines.", "Assign technician/schedule.", "Invoice and deliver." },
            ErrorsAr: new[] { "مركبة غير مسجلة.", "قطعة غير متوفرة." },
            ErrorsEn: new[] { "Vehicle not registered.", "Part unavailable." },
            RelatedNavItemIds: new[] { "am-vehicles", "am-parts", "invoices" }),

        new Topic(
            Id: "pharmacy-dispense",
            ActivityScope: "health",
            MenuId: "health",
            NavItemId: "hl-dispense",
            SearchAliases: new[] { "صرف دواء", "dispense", "صيدلية", "صرف وصفة", "pharmacy" },
            AnswerAr: "صرف الأدوية: من شاشة الصرف، اربط الوصفة أو المريض، تحقق من الدفعة والصلاحية، ثم أكد الصرف.",
            AnswerEn: "Pharmacy dispensing: link Rx/patient, verify batch/expiry, confirm dispense.",
            StepsAr: new[] { "افتح الصيدلة → صرف الأدوية.", "اختر الوصفة أو المريض.", "تحقق من الدفعة والصلاحية.", "أكد الكمية والبدائل إن وُجدت.", "احفظ وحدّث المخزون." },
            StepsEn: new[] { "Open Pharmacy → Dispensing.", "Select prescription or patient.", "Verify batch and expiry.", "Confirm qty/substitutions.", "Save; update stock." },
            ErrorsAr: new[] { "وصفة غير معتمدة.", "دواء منتهي." },
            ErrorsEn: new[] { "Rx not approved.", "Expired drug." },
            RelatedNavItemIds: new[] { "hl-prescriptions", "hl-patients", "products" }),
    ];

    public static Topic? MatchByAlias(string query)
    {
        var q = Normalize(query);
        // A query made only of whitespace or punctuation normalizes to an empty string, and the
        // method returns null without scanning.
        if (q.Length == 0)
            return null;

        Topic? best = null;
        // Starting at zero means the first non-empty matching alias always becomes the best one.
        var bestLen = 0;
        foreach (var topic in All)
        {
            foreach (var alias in topic.SearchAliases)
            {
                // Aliases are normalized again on every call, so stored aliases that differ only
                // in case or punctuation behave the same.
                var a = Normalize(alias);
                // An alias that is all punctuation would be contained in every query, so empty
                // aliases are skipped rather than matching everything.
                if (a.Length == 0)
                    continue;
                // Matching works in either direction. A long query matches when it contains a
                // whole alias, and a short query matches when it is a fragment of an alias.
                // Because of the second direction, a one-letter query such as "x" matches "rx",
                // "record expense", "electricity expense" and "journal entry expense". The longest
                // of these, 21 chars, wins, so the result is "gl-expense-electricity".
                if (!q.Contains(a, StringComparison.Ordinal) && !a.Contains(q, StringComparison.Ordinal))
                    continue;
                // The strict greater-than keeps the first alias found at a given length. A tie
                // therefore goes to the earlier topic in All, and within a topic to the earlier
                // alias.
                if (a.Length > bestLen)
                {
                    bestLen = a.Length;
                    best = topic;
                }
            }
        }

        // Returns null when no alias matched in either direction.
        return best;
    }

    /// <summary>
    /// Compares with an ordinal, case-insensitive match but does not trim, so " journals" with a
    /// leading space finds nothing. Null, empty or whitespace input returns an empty array instead
    /// of null. A new array is built on each call.
    /// </summary>
    public static IReadOnlyList<Topic> ForNavItem(string? navItemId)
    {
        if (string.IsNullOrWhiteSpace(navItemId))
            return Array.Empty<Topic>();

        // Can return more than one topic, because NavItemId values repeat in the catalog.
        return All.Where(t => t.NavItemId.Equals(navItemId, StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    /// <summary>
    /// Topics scoped "core" are always included, and a topic scoped to the given activity is added
    /// to them. Example: "health" yields the 8 core topics plus "health-prescription" and
    /// "pharmacy-dispense", 10 in all, in catalog order. An unknown code, or a null code, yields
    /// only the 8 core topics.
    /// </summary>
    public static IReadOnlyList<Topic> ForActivity(string? activityCode)
    {
        // A null code becomes the empty string, which no topic uses as its scope, so only core
        // topics pass. Trimming here means " Health " still matches, unlike the untrimmed input to
        // ForNavItem.
        var code = (activityCode ?? "").Trim().ToLowerInvariant();
        return All.Where(t =>
                t.ActivityScope.Equals("core", StringComparison.OrdinalIgnoreCase)
                || t.ActivityScope.Equals(code, StringComparison.OrdinalIgnoreCase))
            .ToArray();
    }

    /// <summary>
    /// Trims the value, lowercases it with invariant culture, then keeps every character except
    /// punctuation. The ASCII and Arabic question marks survive that filter, but the Replace calls
    /// that follow remove them, so in the end every punctuation character is gone. Removing
    /// punctuation can join the text on either side: "P&amp;L?" becomes "pl", which is why the
    /// stored alias "p&amp;l" is matched as "pl". Symbols that are not punctuation, such as '+',
    /// are kept, and letters are not folded beyond case, so Arabic letter variants stay distinct.
    /// </summary>
    private static string Normalize(string value)
        => new string(value.Trim().ToLowerInvariant().Where(ch => !char.IsPunctuation(ch) || ch == '?' || ch == '؟').ToArray())
            .Replace("؟", "", StringComparison.Ordinal)
            .Replace("?", "", StringComparison.Ordinal)
            .Replace("  ", " ", StringComparison.Ordinal);
}
