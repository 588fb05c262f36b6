/*
 * Supplies the customer, product and supplier wording for each business activity in Arabic and
 * English. For maps an activity code, through ActivityTaxonomy.Resolve, to one of the fixed
 * lexicons declared here. Overlay turns a lexicon into UI text keys for one language. Apply writes
 * those keys into an existing dictionary, and Relabel retitles navigation items. Terms exposes
 * both languages at once.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// The supplier terms have defaults, but every lexicon in ActivityGlossary passes the same supplier
/// words explicitly.
/// </summary>
public sealed record ActivityLexicon(
    string CustomerAr, string CustomerEn,
    string CustomersAr, string CustomersEn,
    string ProductAr, string ProductEn,
    string ProductsAr, string ProductsEn,
    string SupplierAr = "مورد", string SupplierEn = "Supplier",
    string SuppliersAr = "الموردون", string SuppliersEn = "Suppliers");

public static class ActivityGlossary
{
    /// <summary>
    /// Commerce is the lexicon For falls back to when the resolved category matches no case below.
    /// </summary>
    public static readonly ActivityLexicon Commerce = new("عميل","Customer","العملاء","Customers","صنف","Item","الأصناف","Items","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Education = new("طالب","Student","الطلاب","Students","مقرر","Course","المقررات","Courses","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Clinic = new("مريض","Patient","المرضى","Patients","خدمة طبية","Procedure","الخدمات الطبية","Procedures","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Pharmacy = new("مريض","Patient","المرضى","Patients","دواء","Medicine","الأدوية","Medicines","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon MedicalTrade = new("عميل","Customer","العملاء","Customers","صنف طبي","Medical item","الأصناف الطبية","Medical items","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Restaurant = new("زبون","Guest","الزبائن","Guests","صنف قائمة","Menu item","أصناف القائمة","Menu items","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Hotel = new("نزيل","Guest","النزلاء","Guests","خدمة فندقية","Hotel service","الخدمات الفندقية","Hotel services","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon RealEstate = new("عميل","Client","العملاء","Clients","وحدة","Unit","الوحدات","Units","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Civic = new("عضو","Member","الأعضاء","Members","نشاط","Program","الأنشطة","Programs","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Digital = new("مشترك","Subscriber","المشتركون","Subscribers","باقة","Plan","الباقات","Plans","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Professional = new("عميل","Client","العملاء","Clients","خدمة","Service","الخدمات","Services","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Factory = new("عميل","Customer","العملاء","Customers","منتج","Product","المنتجات","Products","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Farm = new("عميل","Customer","العملاء","Customers","محصول","Crop","المحاصيل","Crops","مورد","Supplier","الموردون","Suppliers");
    public static readonly ActivityLexicon Workshop = new("عميل","Customer","العملاء","Customers","خدمة","Service","الخدمات","Services","مورد","Supplier","الموردون","Suppliers");

    public static ActivityLexicon For(string activityCode)
    {
        var activity = ActivityTaxonomy.Resolve(activityCode);
        // Education and health are checked before the general switch because they use a category
        // alone or a category combined with a capability pack.
        if (activity.Category == "education") return Education;
        // Health picks by capability pack: "retail" gives Pharmacy, "trading" gives MedicalTrade,
        // and any other pack gives Clinic.
        if (activity.Category == "health")
            return activity.CapabilityPack switch { "retail" => Pharmacy, "trading" => MedicalTrade, _ => Clinic };
        // Category strings are matched exactly and case-sensitively, so an unlisted or differently
        // cased category yields Commerce.
        return activity.Category switch
        {
            "food" => Restaurant,
            "hospitality" => Hotel,
            "realestate" => RealEstate,
            "civic" => Civic,
            "digital" => Digital,
            "agriculture" => Farm,
            "automotive" => Workshop,
            "industry" => Factory,
            "services" => Professional,
            _ => Commerce,
        };
    }

    public static IReadOnlyDictionary<string, string> Overlay(ActivityLexicon lexicon, string dictionary)
    {
        // Only "en", in any casing, selects English; every other value, such as "fr" or "",
        // selects the Arabic terms.
        var english = dictionary.Equals("en", StringComparison.OrdinalIgnoreCase);
        var customer = english ? lexicon.CustomerEn : lexicon.CustomerAr;
        var customers = english ? lexicon.CustomersEn : lexicon.CustomersAr;
        var product = english ? lexicon.ProductEn : lexicon.ProductAr;
        var products = english ? lexicon.ProductsEn : lexicon.ProductsAr;
        var supplier = english ? lexicon.SupplierEn : lexicon.SupplierAr;
        var suppliers = english ? lexicon.SuppliersEn : lexicon.SuppliersAr;
        // The returned keys compare case-insensitively, so a lookup of "Menu.Customers" finds
        // "menu.customers".
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["menu.customers"] = customers,
            ["masters.customers"] = customers,
            ["dash.perf.customers"] = english ? "Active " + lexicon.CustomersEn.ToLowerInvariant() : customers + " النشطون",
            ["dash.kpi.ar"] = english ? lexicon.CustomerEn + " dues" : "ذمم " + customers,
            ["menu.rpt.statement"] = english ? lexicon.CustomerEn + " statement" : "كشف حساب " + customer,
            ["rpt.customerStatement"] = english ? lexicon.CustomerEn + " statement" : "كشف حساب " + customer,
            ["menu.products"] = products,
            ["masters.products"] = products,
            ["menu.suppliers"] = suppliers,
            ["masters.suppliers"] = suppliers,
            ["party.role.customer"] = customer,
            ["party.role.supplier"] = supplier,
            ["party.role.both"] = english ? lexicon.CustomerEn + "/" + lexicon.SupplierEn : customer + "/" + supplier,
            ["party.role.product"] = product,
        };
    }

    public static Dictionary<string, string> Apply(Dictionary<string, string> dictionary, ActivityLexicon lexicon, string language)
    {
        // Each overlay entry adds a missing key or overwrites an existing one in the caller's
        // dictionary. The same instance is returned, so the caller's dictionary is changed in
        // place. Its own comparer decides whether keys that differ only in case collide.
        foreach (var pair in Overlay(lexicon, language))
            dictionary[pair.Key] = pair.Value;
        return dictionary;
    }

    /// <summary>
    /// Returns a modified copy for the "customers", "products" and "suppliers" ids, matched
    /// case-sensitively, and the original item unchanged for any other id. Keywords keep the old
    /// text and append the new terms. For Education, Keywords "x" becomes "x الطلاب Students طالب
    /// Student". Suppliers append only the plural forms.
    /// </summary>
    public static NavigationItem Relabel(NavigationItem item, ActivityLexicon lexicon) =>
        item.Id switch
        {
            "customers" => item with { LabelAr = lexicon.CustomersAr, LabelEn = lexicon.CustomersEn, Keywords = $"{item.Keywords} {lexicon.CustomersAr} {lexicon.CustomersEn} {lexicon.CustomerAr} {lexicon.CustomerEn}" },
            "products" => item with { LabelAr = lexicon.ProductsAr, LabelEn = lexicon.ProductsEn, Keywords = $"{item.Keywords} {lexicon.ProductsAr} {lexicon.ProductsEn} {lexicon.ProductAr} {lexicon.ProductEn}" },
            "suppliers" => item with { LabelAr = lexicon.SuppliersAr, LabelEn = lexicon.SuppliersEn, Keywords = $"{item.Keywords} {lexicon.SuppliersAr} {lexicon.SuppliersEn}" },
            _ => item,
        };

    /// <summary>
    /// Resolves the lexicon and returns an anonymous object holding both languages for each term.
    /// The plural supplier term is not included.
    /// </summary>
    public static object Terms(string activityCode)
    {
        var lexicon = For(activityCode);
        return new
        {
            customer = new { ar = lexicon.CustomerAr, en = lexicon.CustomerEn },
            customers = new { ar = lexicon.CustomersAr, en = lexicon.CustomersEn },
            product = new { ar = lexicon.ProductAr, en = lexicon.ProductEn },
            products = new { ar = lexicon.ProductsAr, en = lexicon.ProductsEn },
            supplier = new { ar = lexicon.SupplierAr, en = lexicon.SupplierEn },
        };
    }
}
