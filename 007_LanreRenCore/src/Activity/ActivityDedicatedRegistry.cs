/*
 * Holds a fixed table of activity entries and answers questions about it. Each entry pairs an
 * activity code with a short prefix, a descriptive text and eight screen ids. TryGet is the lookup
 * that every public check goes through: it trims the code and ignores case, so every other method
 * returns false for an unknown or blank code. Screen membership is tested either across all
 * entries, through a set built on first use, or within one entry, and both tests fall back to
 * comparing ids with every "/O" removed. IsDedicatedShell, AllowsDedicatedModuleApi and
 * UsesGeneratedDedicatedCycleBlueprint combine that lookup with five capability checks and the
 * taxonomy's resolved code, and EnrichProfile uses IsDedicatedShell to decide whether to add the
 * menu id and the entry's screens to lists the caller owns.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// تسجيل مركزي للأنشطة ذات الدورة المخصصة — لا يتطلب تعديل ملفات متعددة عند الإضافة.
/// </summary>
public static class ActivityDedicatedRegistry
{
    /// <summary>
    /// Menu id that EnrichProfile inserts into a profile's menu list. The presence check there
    /// ignores case, so an existing entry spelled in a different case counts as already present and
    /// is not added a second time.
    /// </summary>
    public const string MenuId = "activity_dedicated";

    /// <summary>
    /// Source table for every lookup in this class. Each element is built from the activity code
    /// that TryGet matches, a short prefix, a descriptive text and an array of eight screen ids,
    /// and every screen id begins with its entry's prefix and a dash. Most entries follow one
    /// eight-id pattern ending in -RP-WIP and -RP-BILL, while the entries from banking_finance
    /// onward use a second pattern ending in -RP-PORT and -RP-DPD. The ids ending in "L/O" are the
    /// ones the normalized comparisons below can also match without that suffix. Array order is the
    /// order that Entries exposes and that TryGet scans.
    /// </summary>
    private static readonly ActivityDedicatedDescriptor[] All =
    {
        new("services", "SE",
            "دورة خدمات خدمات مهنية — عرض تنفيذ فوترة",
            new[] { "SE-DASH", "SE-DASH-UTIL", "SE-CLI-L/O", "SE-ENG-L/O", "SE-TS-L/O", "SE-INV-L/O", "SE-RP-WIP", "SE-RP-BILL" }),
        new("trading", "TR",
            "دورة تجارة تجارة جملة — شراء مخزون بيع تحصيل",
            new[] { "TR-DASH", "TR-DASH-UTIL", "TR-CLI-L/O", "TR-ENG-L/O", "TR-TS-L/O", "TR-INV-L/O", "TR-RP-WIP", "TR-RP-BILL" }),
        new("retail", "RE",
            "دورة تجارة تجارة تجزئة — شراء مخزون بيع تحصيل",
            new[] { "RE-DASH", "RE-DASH-UTIL", "RE-CLI-L/O", "RE-ENG-L/O", "RE-TS-L/O", "RE-INV-L/O", "RE-RP-WIP", "RE-RP-BILL" }),
        new("wholesale", "WH",
            "دورة تجارة جملة — شراء مخزون بيع تحصيل",
            new[] { "WH-DASH", "WH-DASH-UTIL", "WH-CLI-L/O", "WH-ENG-L/O", "WH-TS-L/O", "WH-INV-L/O", "WH-RP-WIP", "WH-RP-BILL" }),
        new("general_trading", "GT",
            "دورة تجارة تجارة عامة — شراء مخزون بيع تحصيل",
            new[] { "GT-DASH", "GT-DASH-UTIL", "GT-CLI-L/O", "GT-ENG-L/O", "GT-TS-L/O", "GT-INV-L/O", "GT-RP-WIP", "GT-RP-BILL" }),
        new("industrial_trading", "IT",
            "دورة تجارة تجارة صناعية — شراء مخزون بيع تحصيل",
            new[] { "IT-DASH", "IT-DASH-UTIL", "IT-CLI-L/O", "IT-ENG-L/O", "IT-TS-L/O", "IT-INV-L/O", "IT-RP-WIP", "IT-RP-BILL" }),
        new("distribution", "DI",
            "دورة تجارة توزيع — شراء مخزون بيع تحصيل",
            new[] { "DI-DASH", "DI-DASH-UTIL", "DI-CLI-L/O", "DI-ENG-L/O", "DI-TS-L/O", "DI-INV-L/O", "DI-RP-WIP", "DI-RP-BILL" }),
        new("import", "IM",
            "دورة تجارة استيراد وتصدير — شراء مخزون بيع تحصيل",
            new[] { "IM-DASH", "IM-DASH-UTIL", "IM-CLI-L/O", "IM-ENG-L/O", "IM-TS-L/O", "IM-INV-L/O", "IM-RP-WIP", "IM-RP-BILL" }),
        new("import_export", "IE",
            "دورة تجارة تجارة استيراد وتصدير — شراء مخزون بيع تحصيل",
            new[] { "IE-DASH", "IE-DASH-UTIL", "IE-CLI-L/O", "IE-ENG-L/O", "IE-TS-L/O", "IE-INV-L/O", "IE-RP-WIP", "IE-RP-BILL" }),
        new("supermarket", "SU",
            "دورة تجارة سوبرماركت — شراء مخزون بيع تحصيل",
            new[] { "SU-DASH", "SU-DASH-UTIL", "SU-CLI-L/O", "SU-ENG-L/O", "SU-TS-L/O", "SU-INV-L/O", "SU-RP-WIP", "SU-RP-BILL" }),
        new("hypermarket", "HY",
            "دورة تجارة هايبرماركت — شراء مخزون بيع تحصيل",
            new[] { "HY-DASH", "HY-DASH-UTIL", "HY-CLI-L/O", "HY-ENG-L/O", "HY-TS-L/O", "HY-INV-L/O", "HY-RP-WIP", "HY-RP-BILL" }),
        new("minimarket", "MI",
            "دورة تجارة ميني ماركت — شراء مخزون بيع تحصيل",
            new[] { "MI-DASH", "MI-DASH-UTIL", "MI-CLI-L/O", "MI-ENG-L/O", "MI-TS-L/O", "MI-INV-L/O", "MI-RP-WIP", "MI-RP-BILL" }),
        new("grocery", "GR",
            "دورة تجارة بقالة — شراء مخزون بيع تحصيل",
            new[] { "GR-DASH", "GR-DASH-UTIL", "GR-CLI-L/O", "GR-ENG-L/O", "GR-TS-L/O", "GR-INV-L/O", "GR-RP-WIP", "GR-RP-BILL" }),
        new("ecommerce", "EC",
            "دورة تجارة تجارة إلكترونية — شراء مخزون بيع تحصيل",
            new[] { "EC-DASH", "EC-DASH-UTIL", "EC-CLI-L/O", "EC-ENG-L/O", "EC-TS-L/O", "EC-INV-L/O", "EC-RP-WIP", "EC-RP-BILL" }),
        new("marketplace", "MA",
            "دورة تجارة سوق إلكتروني — شراء مخزون بيع تحصيل",
            new[] { "MA-DASH", "MA-DASH-UTIL", "MA-CLI-L/O", "MA-ENG-L/O", "MA-TS-L/O", "MA-INV-L/O", "MA-RP-WIP", "MA-RP-BILL" }),
        new("b2b_commerce", "BC",
            "دورة تجارة تجارة أعمال — شراء مخزون بيع تحصيل",
            new[] { "BC-DASH", "BC-DASH-UTIL", "BC-CLI-L/O", "BC-ENG-L/O", "BC-TS-L/O", "BC-INV-L/O", "BC-RP-WIP", "BC-RP-BILL" }),
        new("d2c", "D2",
            "دورة تجارة بيع مباشر للمستهلك — شراء مخزون بيع تحصيل",
            new[] { "D2-DASH", "D2-DASH-UTIL", "D2-CLI-L/O", "D2-ENG-L/O", "D2-TS-L/O", "D2-INV-L/O", "D2-RP-WIP", "D2-RP-BILL" }),
        new("subscription", "SU2",
            "دورة خدمات اشتراك — عرض تنفيذ فوترة",
            new[] { "SU2-DASH", "SU2-DASH-UTIL", "SU2-CLI-L/O", "SU2-ENG-L/O", "SU2-TS-L/O", "SU2-INV-L/O", "SU2-RP-WIP", "SU2-RP-BILL" }),
        new("agent_distribution", "AD",
            "دورة تجارة توزيع وكلاء — شراء مخزون بيع تحصيل",
            new[] { "AD-DASH", "AD-DASH-UTIL", "AD-CLI-L/O", "AD-ENG-L/O", "AD-TS-L/O", "AD-INV-L/O", "AD-RP-WIP", "AD-RP-BILL" }),
        new("agent_wholesale", "AW",
            "دورة تجارة جملة وكلاء — شراء مخزون بيع تحصيل",
            new[] { "AW-DASH", "AW-DASH-UTIL", "AW-CLI-L/O", "AW-ENG-L/O", "AW-TS-L/O", "AW-INV-L/O", "AW-RP-WIP", "AW-RP-BILL" }),
        new("veg_distribution", "VD",
            "دورة تجارة توزيع خضار — شراء مخزون بيع تحصيل",
            new[] { "VD-DASH", "VD-DASH-UTIL", "VD-CLI-L/O", "VD-ENG-L/O", "VD-TS-L/O", "VD-INV-L/O", "VD-RP-WIP", "VD-RP-BILL" }),
        new("produce_distribution", "PD",
            "دورة تجارة توزيع خضار وفاكهة — شراء مخزون بيع تحصيل",
            new[] { "PD-DASH", "PD-DASH-UTIL", "PD-CLI-L/O", "PD-ENG-L/O", "PD-TS-L/O", "PD-INV-L/O", "PD-RP-WIP", "PD-RP-BILL" }),
        new("agricultural_distribution", "AD2",
            "دورة تجارة توزيع زراعي — شراء مخزون بيع تحصيل",
            new[] { "AD2-DASH", "AD2-DASH-UTIL", "AD2-CLI-L/O", "AD2-ENG-L/O", "AD2-TS-L/O", "AD2-INV-L/O", "AD2-RP-WIP", "AD2-RP-BILL" }),
        new("steel_trading", "ST",
            "دورة تجارة تجارة صلب — شراء مخزون بيع تحصيل",
            new[] { "ST-DASH", "ST-DASH-UTIL", "ST-CLI-L/O", "ST-ENG-L/O", "ST-TS-L/O", "ST-INV-L/O", "ST-RP-WIP", "ST-RP-BILL" }),
        new("building_materials", "BM",
            "دورة تجارة مواد بناء — شراء مخزون بيع تحصيل",
            new[] { "BM-DASH", "BM-DASH-UTIL", "BM-CLI-L/O", "BM-ENG-L/O", "BM-TS-L/O", "BM-INV-L/O", "BM-RP-WIP", "BM-RP-BILL" }),
        new("electronics", "EL",
            "دورة تجارة إلكترونيات — شراء مخزون بيع تحصيل",
            new[] { "EL-DASH", "EL-DASH-UTIL", "EL-CLI-L/O", "EL-ENG-L/O", "EL-TS-L/O", "EL-INV-L/O", "EL-RP-WIP", "EL-RP-BILL" }),
        new("mobile", "MO",
            "دورة تجارة محمول — شراء مخزون بيع تحصيل",
            new[] { "MO-DASH", "MO-DASH-UTIL", "MO-CLI-L/O", "MO-ENG-L/O", "MO-TS-L/O", "MO-INV-L/O", "MO-RP-WIP", "MO-RP-BILL" }),
        new("hardware", "HA",
            "دورة تجارة أدوات ومعدات — شراء مخزون بيع تحصيل",
            new[] { "HA-DASH", "HA-DASH-UTIL", "HA-CLI-L/O", "HA-ENG-L/O", "HA-TS-L/O", "HA-INV-L/O", "HA-RP-WIP", "HA-RP-BILL" }),
        new("clothing", "CL",
            "دورة تجارة ملابس — شراء مخزون بيع تحصيل",
            new[] { "CL-DASH", "CL-DASH-UTIL", "CL-CLI-L/O", "CL-ENG-L/O", "CL-TS-L/O", "CL-INV-L/O", "CL-RP-WIP", "CL-RP-BILL" }),
        new("apparel_consignment", "AC",
            "دورة تجارة ملابس أمانة — شراء مخزون بيع تحصيل",
            new[] { "AC-DASH", "AC-DASH-UTIL", "AC-CLI-L/O", "AC-ENG-L/O", "AC-TS-L/O", "AC-INV-L/O", "AC-RP-WIP", "AC-RP-BILL" }),
        new("shoes", "SH",
            "دورة تجارة أحذية — شراء مخزون بيع تحصيل",
            new[] { "SH-DASH", "SH-DASH-UTIL", "SH-CLI-L/O", "SH-ENG-L/O", "SH-TS-L/O", "SH-INV-L/O", "SH-RP-WIP", "SH-RP-BILL" }),
        new("furniture", "FU",
            "دورة تجارة أثاث — شراء مخزون بيع تحصيل",
            new[] { "FU-DASH", "FU-DASH-UTIL", "FU-CLI-L/O", "FU-ENG-L/O", "FU-TS-L/O", "FU-INV-L/O", "FU-RP-WIP", "FU-RP-BILL" }),
        new("cosmetics", "CO",
            "دورة تجارة مستحضرات تجميل — شراء مخزون بيع تحصيل",
            new[] { "CO-DASH", "CO-DASH-UTIL", "CO-CLI-L/O", "CO-ENG-L/O", "CO-TS-L/O", "CO-INV-L/O", "CO-RP-WIP", "CO-RP-BILL" }),
        new("jewelry", "JE",
            "دورة تجارة مجوهرات — شراء مخزون بيع تحصيل",
            new[] { "JE-DASH", "JE-DASH-UTIL", "JE-CLI-L/O", "JE-ENG-L/O", "JE-TS-L/O", "JE-INV-L/O", "JE-RP-WIP", "JE-RP-BILL" }),
        new("bookstore", "BO",
            "دورة تجارة مكتبة — شراء مخزون بيع تحصيل",
            new[] { "BO-DASH", "BO-DASH-UTIL", "BO-CLI-L/O", "BO-ENG-L/O", "BO-TS-L/O", "BO-INV-L/O", "BO-RP-WIP", "BO-RP-BILL" }),
        new("pet_shop", "PS",
            "دورة تجارة مستلزمات حيوانات — شراء مخزون بيع تحصيل",
            new[] { "PS-DASH", "PS-DASH-UTIL", "PS-CLI-L/O", "PS-ENG-L/O", "PS-TS-L/O", "PS-INV-L/O", "PS-RP-WIP", "PS-RP-BILL" }),
        new("flower_shop", "FS",
            "دورة تجارة محل ورد — شراء مخزون بيع تحصيل",
            new[] { "FS-DASH", "FS-DASH-UTIL", "FS-CLI-L/O", "FS-ENG-L/O", "FS-TS-L/O", "FS-INV-L/O", "FS-RP-WIP", "FS-RP-BILL" }),
        new("gift_shop", "GS",
            "دورة تجارة هدايا — شراء مخزون بيع تحصيل",
            new[] { "GS-DASH", "GS-DASH-UTIL", "GS-CLI-L/O", "GS-ENG-L/O", "GS-TS-L/O", "GS-INV-L/O", "GS-RP-WIP", "GS-RP-BILL" }),
        new("fuel_station", "FS2",
            "دورة تجارة محطة وقود — شراء مخزون بيع تحصيل",
            new[] { "FS2-DASH", "FS2-DASH-UTIL", "FS2-CLI-L/O", "FS2-ENG-L/O", "FS2-TS-L/O", "FS2-INV-L/O", "FS2-RP-WIP", "FS2-RP-BILL" }),
        new("butchery", "BU",
            "دورة تجارة جزارة — شراء مخزون بيع تحصيل",
            new[] { "BU-DASH", "BU-DASH-UTIL", "BU-CLI-L/O", "BU-ENG-L/O", "BU-TS-L/O", "BU-INV-L/O", "BU-RP-WIP", "BU-RP-BILL" }),
        new("fish_market", "FM",
            "دورة تجارة سوق سمك — شراء مخزون بيع تحصيل",
            new[] { "FM-DASH", "FM-DASH-UTIL", "FM-CLI-L/O", "FM-ENG-L/O", "FM-TS-L/O", "FM-INV-L/O", "FM-RP-WIP", "FM-RP-BILL" }),
        new("fruit_vegetable", "FV",
            "دورة تجارة خضار وفاكهة — شراء مخزون بيع تحصيل",
            new[] { "FV-DASH", "FV-DASH-UTIL", "FV-CLI-L/O", "FV-ENG-L/O", "FV-TS-L/O", "FV-INV-L/O", "FV-RP-WIP", "FV-RP-BILL" }),
        new("restaurant", "RE2",
            "دورة نقطة بيع مطعم",
            new[] { "RE2-DASH", "RE2-DASH-UTIL", "RE2-CLI-L/O", "RE2-ENG-L/O", "RE2-TS-L/O", "RE2-INV-L/O", "RE2-RP-WIP", "RE2-RP-BILL" }),
        new("fast_food", "FF",
            "دورة نقطة بيع وجبات سريعة",
            new[] { "FF-DASH", "FF-DASH-UTIL", "FF-CLI-L/O", "FF-ENG-L/O", "FF-TS-L/O", "FF-INV-L/O", "FF-RP-WIP", "FF-RP-BILL" }),
        new("cafe", "CA",
            "دورة نقطة بيع مقهى",
            new[] { "CA-DASH", "CA-DASH-UTIL", "CA-CLI-L/O", "CA-ENG-L/O", "CA-TS-L/O", "CA-INV-L/O", "CA-RP-WIP", "CA-RP-BILL" }),
        new("catering", "CA2",
            "دورة نقطة بيع تموين",
            new[] { "CA2-DASH", "CA2-DASH-UTIL", "CA2-CLI-L/O", "CA2-ENG-L/O", "CA2-TS-L/O", "CA2-INV-L/O", "CA2-RP-WIP", "CA2-RP-BILL" }),
        new("cloud_kitchen", "CK",
            "دورة مطبخ سحابي — قنوات، تحضير، تجميع، تسليم",
            new[] { "CK-DASH", "CK-DASH-UTIL", "CK-CLI-L/O", "CK-ENG-L/O", "CK-TS-L/O", "CK-INV-L/O", "CK-RP-WIP", "CK-RP-BILL" }),
        new("pharmacy", "PH",
            "دورة صيدلية — وصفة، صرف، دفعة، تأمين، SFDA",
            new[] { "PH-DASH", "PH-DASH-UTIL", "PH-CLI-L/O", "PH-ENG-L/O", "PH-TS-L/O", "PH-INV-L/O", "PH-RP-WIP", "PH-RP-BILL" }),
        new("pharma_wholesale", "PW",
            "دورة جملة أدوية — شراء، دفعة، مسار، تسليم، مرتجع",
            new[] { "PW-DASH", "PW-DASH-UTIL", "PW-CLI-L/O", "PW-ENG-L/O", "PW-TS-L/O", "PW-INV-L/O", "PW-RP-WIP", "PW-RP-BILL" }),
        new("clinic", "CL2",
            "دورة عيادة — موعد، زيارة، إجراء، فاتورة، تحصيل",
            new[] { "CL2-DASH", "CL2-DASH-UTIL", "CL2-CLI-L/O", "CL2-ENG-L/O", "CL2-TS-L/O", "CL2-INV-L/O", "CL2-RP-WIP", "CL2-RP-BILL" }),
        new("medical_center", "MC",
            "دورة رعاية مركز طبي — زيارة وخدمة وتحصيل",
            new[] { "MC-DASH", "MC-DASH-UTIL", "MC-CLI-L/O", "MC-ENG-L/O", "MC-TS-L/O", "MC-INV-L/O", "MC-RP-WIP", "MC-RP-BILL" }),
        new("hospital", "HO",
            "دورة رعاية مستشفى — زيارة وخدمة وتحصيل",
            new[] { "HO-DASH", "HO-DASH-UTIL", "HO-CLI-L/O", "HO-ENG-L/O", "HO-TS-L/O", "HO-INV-L/O", "HO-RP-WIP", "HO-RP-BILL" }),
        new("dental", "DE",
            "دورة رعاية أسنان — زيارة وخدمة وتحصيل",
            new[] { "DE-DASH", "DE-DASH-UTIL", "DE-CLI-L/O", "DE-ENG-L/O", "DE-TS-L/O", "DE-INV-L/O", "DE-RP-WIP", "DE-RP-BILL" }),
        new("physiotherapy", "PH2",
            "دورة رعاية علاج طبيعي — زيارة وخدمة وتحصيل",
            new[] { "PH2-DASH", "PH2-DASH-UTIL", "PH2-CLI-L/O", "PH2-ENG-L/O", "PH2-TS-L/O", "PH2-INV-L/O", "PH2-RP-WIP", "PH2-RP-BILL" }),
        new("veterinary", "VE",
            "دورة رعاية بيطرة — زيارة وخدمة وتحصيل",
            new[] { "VE-DASH", "VE-DASH-UTIL", "VE-CLI-L/O", "VE-ENG-L/O", "VE-TS-L/O", "VE-INV-L/O", "VE-RP-WIP", "VE-RP-BILL" }),
        new("radiology", "RA",
            "دورة رعاية أشعة — زيارة وخدمة وتحصيل",
            new[] { "RA-DASH", "RA-DASH-UTIL", "RA-CLI-L/O", "RA-ENG-L/O", "RA-TS-L/O", "RA-INV-L/O", "RA-RP-WIP", "RA-RP-BILL" }),
        new("optical", "OP",
            "دورة رعاية بصريات — زيارة وخدمة وتحصيل",
            new[] { "OP-DASH", "OP-DASH-UTIL", "OP-CLI-L/O", "OP-ENG-L/O", "OP-TS-L/O", "OP-INV-L/O", "OP-RP-WIP", "OP-RP-BILL" }),
        new("dental_lab", "DL",
            "دورة رعاية معمل أسنان — زيارة وخدمة وتحصيل",
            new[] { "DL-DASH", "DL-DASH-UTIL", "DL-CLI-L/O", "DL-ENG-L/O", "DL-TS-L/O", "DL-INV-L/O", "DL-RP-WIP", "DL-RP-BILL" }),
        new("home_healthcare", "HH",
            "دورة رعاية رعاية منزلية — زيارة وخدمة وتحصيل",
            new[] { "HH-DASH", "HH-DASH-UTIL", "HH-CLI-L/O", "HH-ENG-L/O", "HH-TS-L/O", "HH-INV-L/O", "HH-RP-WIP", "HH-RP-BILL" }),
        new("medical_supplies", "MS",
            "دورة جملة مستلزمات طبية — دفعة وصلاحية وتوزيع",
            new[] { "MS-DASH", "MS-DASH-UTIL", "MS-CLI-L/O", "MS-ENG-L/O", "MS-TS-L/O", "MS-INV-L/O", "MS-RP-WIP", "MS-RP-BILL" }),
        new("medical_equipment", "ME",
            "دورة جملة أجهزة طبية — دفعة وصلاحية وتوزيع",
            new[] { "ME-DASH", "ME-DASH-UTIL", "ME-CLI-L/O", "ME-ENG-L/O", "ME-TS-L/O", "ME-INV-L/O", "ME-RP-WIP", "ME-RP-BILL" }),
        new("medical_distribution", "MD",
            "دورة جملة توزيع طبي — دفعة وصلاحية وتوزيع",
            new[] { "MD-DASH", "MD-DASH-UTIL", "MD-CLI-L/O", "MD-ENG-L/O", "MD-TS-L/O", "MD-INV-L/O", "MD-RP-WIP", "MD-RP-BILL" }),
        new("pharmaceutical", "PH3",
            "دورة رعاية تصنيع دوائي — زيارة وخدمة وتحصيل",
            new[] { "PH3-DASH", "PH3-DASH-UTIL", "PH3-CLI-L/O", "PH3-ENG-L/O", "PH3-TS-L/O", "PH3-INV-L/O", "PH3-RP-WIP", "PH3-RP-BILL" }),
        new("medical_devices", "MD2",
            "دورة رعاية أجهزة طبية مصنعة — زيارة وخدمة وتحصيل",
            new[] { "MD2-DASH", "MD2-DASH-UTIL", "MD2-CLI-L/O", "MD2-ENG-L/O", "MD2-TS-L/O", "MD2-INV-L/O", "MD2-RP-WIP", "MD2-RP-BILL" }),
        new("wellness", "WE",
            "دورة رعاية عافية — زيارة وخدمة وتحصيل",
            new[] { "WE-DASH", "WE-DASH-UTIL", "WE-CLI-L/O", "WE-ENG-L/O", "WE-TS-L/O", "WE-INV-L/O", "WE-RP-WIP", "WE-RP-BILL" }),
        new("hotel", "HO2",
            "دورة فندق — حجز، check-in، housekeeping، charges، night audit",
            new[] { "HO2-DASH", "HO2-DASH-UTIL", "HO2-CLI-L/O", "HO2-ENG-L/O", "HO2-TS-L/O", "HO2-INV-L/O", "HO2-RP-WIP", "HO2-RP-BILL" }),
        new("resort", "RE3",
            "دورة فندق — حجز، check-in، housekeeping، charges، night audit",
            new[] { "RE3-DASH", "RE3-DASH-UTIL", "RE3-CLI-L/O", "RE3-ENG-L/O", "RE3-TS-L/O", "RE3-INV-L/O", "RE3-RP-WIP", "RE3-RP-BILL" }),
        new("travel_agency", "TA",
            "دورة ضيافة وكالة سفر — حجز وإقامة وإيراد",
            new[] { "TA-DASH", "TA-DASH-UTIL", "TA-CLI-L/O", "TA-ENG-L/O", "TA-TS-L/O", "TA-INV-L/O", "TA-RP-WIP", "TA-RP-BILL" }),
        new("tour_operator", "TO",
            "دورة ضيافة منظم رحلات — حجز وإقامة وإيراد",
            new[] { "TO-DASH", "TO-DASH-UTIL", "TO-CLI-L/O", "TO-ENG-L/O", "TO-TS-L/O", "TO-INV-L/O", "TO-RP-WIP", "TO-RP-BILL" }),
        new("event_management", "EM",
            "دورة ضيافة تنظيم فعاليات — حجز وإقامة وإيراد",
            new[] { "EM-DASH", "EM-DASH-UTIL", "EM-CLI-L/O", "EM-ENG-L/O", "EM-TS-L/O", "EM-INV-L/O", "EM-RP-WIP", "EM-RP-BILL" }),
        new("school", "SC",
            "دورة خدمات مدرسة — عرض تنفيذ فوترة",
            new[] { "SC-DASH", "SC-DASH-UTIL", "SC-CLI-L/O", "SC-ENG-L/O", "SC-TS-L/O", "SC-INV-L/O", "SC-RP-WIP", "SC-RP-BILL" }),
        new("university", "UN",
            "دورة خدمات جامعة — عرض تنفيذ فوترة",
            new[] { "UN-DASH", "UN-DASH-UTIL", "UN-CLI-L/O", "UN-ENG-L/O", "UN-TS-L/O", "UN-INV-L/O", "UN-RP-WIP", "UN-RP-BILL" }),
        new("college", "CO2",
            "دورة خدمات كلية — عرض تنفيذ فوترة",
            new[] { "CO2-DASH", "CO2-DASH-UTIL", "CO2-CLI-L/O", "CO2-ENG-L/O", "CO2-TS-L/O", "CO2-INV-L/O", "CO2-RP-WIP", "CO2-RP-BILL" }),
        new("nursery", "NU",
            "دورة خدمات حضانة — عرض تنفيذ فوترة",
            new[] { "NU-DASH", "NU-DASH-UTIL", "NU-CLI-L/O", "NU-ENG-L/O", "NU-TS-L/O", "NU-INV-L/O", "NU-RP-WIP", "NU-RP-BILL" }),
        new("institute", "IN",
            "دورة خدمات معهد — عرض تنفيذ فوترة",
            new[] { "IN-DASH", "IN-DASH-UTIL", "IN-CLI-L/O", "IN-ENG-L/O", "IN-TS-L/O", "IN-INV-L/O", "IN-RP-WIP", "IN-RP-BILL" }),
        new("education_center", "EC2",
            "دورة خدمات مركز تعليمي — عرض تنفيذ فوترة",
            new[] { "EC2-DASH", "EC2-DASH-UTIL", "EC2-CLI-L/O", "EC2-ENG-L/O", "EC2-TS-L/O", "EC2-INV-L/O", "EC2-RP-WIP", "EC2-RP-BILL" }),
        new("training_center", "TC",
            "دورة خدمات مركز تدريب — عرض تنفيذ فوترة",
            new[] { "TC-DASH", "TC-DASH-UTIL", "TC-CLI-L/O", "TC-ENG-L/O", "TC-TS-L/O", "TC-INV-L/O", "TC-RP-WIP", "TC-RP-BILL" }),
        new("language_center", "LC",
            "دورة خدمات مركز لغات — عرض تنفيذ فوترة",
            new[] { "LC-DASH", "LC-DASH-UTIL", "LC-CLI-L/O", "LC-ENG-L/O", "LC-TS-L/O", "LC-INV-L/O", "LC-RP-WIP", "LC-RP-BILL" }),
        new("tutoring", "TU",
            "دورة خدمات دروس خصوصية — عرض تنفيذ فوترة",
            new[] { "TU-DASH", "TU-DASH-UTIL", "TU-CLI-L/O", "TU-ENG-L/O", "TU-TS-L/O", "TU-INV-L/O", "TU-RP-WIP", "TU-RP-BILL" }),
        new("online_education", "OE",
            "دورة خدمات تعليم عن بعد — عرض تنفيذ فوترة",
            new[] { "OE-DASH", "OE-DASH-UTIL", "OE-CLI-L/O", "OE-ENG-L/O", "OE-TS-L/O", "OE-INV-L/O", "OE-RP-WIP", "OE-RP-BILL" }),
        new("training", "TR2",
            "دورة خدمات تدريب — عرض تنفيذ فوترة",
            new[] { "TR2-DASH", "TR2-DASH-UTIL", "TR2-CLI-L/O", "TR2-ENG-L/O", "TR2-TS-L/O", "TR2-INV-L/O", "TR2-RP-WIP", "TR2-RP-BILL" }),
        new("manufacturing", "MA2",
            "دورة تجارة تصنيع — شراء مخزون بيع تحصيل",
            new[] { "MA2-DASH", "MA2-DASH-UTIL", "MA2-CLI-L/O", "MA2-ENG-L/O", "MA2-TS-L/O", "MA2-INV-L/O", "MA2-RP-WIP", "MA2-RP-BILL" }),
        new("textile", "TE",
            "دورة تجارة نسيج — شراء مخزون بيع تحصيل",
            new[] { "TE-DASH", "TE-DASH-UTIL", "TE-CLI-L/O", "TE-ENG-L/O", "TE-TS-L/O", "TE-INV-L/O", "TE-RP-WIP", "TE-RP-BILL" }),
        new("garments", "GA",
            "دورة تجارة ملابس جاهزة — شراء مخزون بيع تحصيل",
            new[] { "GA-DASH", "GA-DASH-UTIL", "GA-CLI-L/O", "GA-ENG-L/O", "GA-TS-L/O", "GA-INV-L/O", "GA-RP-WIP", "GA-RP-BILL" }),
        new("plastic", "PL",
            "دورة تجارة بلاستيك — شراء مخزون بيع تحصيل",
            new[] { "PL-DASH", "PL-DASH-UTIL", "PL-CLI-L/O", "PL-ENG-L/O", "PL-TS-L/O", "PL-INV-L/O", "PL-RP-WIP", "PL-RP-BILL" }),
        new("chemical", "CH",
            "دورة تجارة كيماويات — شراء مخزون بيع تحصيل",
            new[] { "CH-DASH", "CH-DASH-UTIL", "CH-CLI-L/O", "CH-ENG-L/O", "CH-TS-L/O", "CH-INV-L/O", "CH-RP-WIP", "CH-RP-BILL" }),
        new("metal", "ME2",
            "دورة تجارة معادن — شراء مخزون بيع تحصيل",
            new[] { "ME2-DASH", "ME2-DASH-UTIL", "ME2-CLI-L/O", "ME2-ENG-L/O", "ME2-TS-L/O", "ME2-INV-L/O", "ME2-RP-WIP", "ME2-RP-BILL" }),
        new("paper", "PA",
            "دورة تجارة ورق — شراء مخزون بيع تحصيل",
            new[] { "PA-DASH", "PA-DASH-UTIL", "PA-CLI-L/O", "PA-ENG-L/O", "PA-TS-L/O", "PA-INV-L/O", "PA-RP-WIP", "PA-RP-BILL" }),
        new("packaging", "PA2",
            "دورة تجارة تعبئة وتغليف — شراء مخزون بيع تحصيل",
            new[] { "PA2-DASH", "PA2-DASH-UTIL", "PA2-CLI-L/O", "PA2-ENG-L/O", "PA2-TS-L/O", "PA2-INV-L/O", "PA2-RP-WIP", "PA2-RP-BILL" }),
        new("automotive", "AU",
            "دورة تجارة سيارات مصنعة — شراء مخزون بيع تحصيل",
            new[] { "AU-DASH", "AU-DASH-UTIL", "AU-CLI-L/O", "AU-ENG-L/O", "AU-TS-L/O", "AU-INV-L/O", "AU-RP-WIP", "AU-RP-BILL" }),
        new("auto_components", "AC2",
            "دورة تجارة مكونات سيارات — شراء مخزون بيع تحصيل",
            new[] { "AC2-DASH", "AC2-DASH-UTIL", "AC2-CLI-L/O", "AC2-ENG-L/O", "AC2-TS-L/O", "AC2-INV-L/O", "AC2-RP-WIP", "AC2-RP-BILL" }),
        new("agriculture", "AG",
            "دورة تجارة زراعة — شراء مخزون بيع تحصيل",
            new[] { "AG-DASH", "AG-DASH-UTIL", "AG-CLI-L/O", "AG-ENG-L/O", "AG-TS-L/O", "AG-INV-L/O", "AG-RP-WIP", "AG-RP-BILL" }),
        new("farm", "FA",
            "دورة تجارة مزرعة — شراء مخزون بيع تحصيل",
            new[] { "FA-DASH", "FA-DASH-UTIL", "FA-CLI-L/O", "FA-ENG-L/O", "FA-TS-L/O", "FA-INV-L/O", "FA-RP-WIP", "FA-RP-BILL" }),
        new("greenhouse", "GR2",
            "دورة تجارة صوبة — شراء مخزون بيع تحصيل",
            new[] { "GR2-DASH", "GR2-DASH-UTIL", "GR2-CLI-L/O", "GR2-ENG-L/O", "GR2-TS-L/O", "GR2-INV-L/O", "GR2-RP-WIP", "GR2-RP-BILL" }),
        new("poultry", "PO",
            "دورة تجارة دواجن — شراء مخزون بيع تحصيل",
            new[] { "PO-DASH", "PO-DASH-UTIL", "PO-CLI-L/O", "PO-ENG-L/O", "PO-TS-L/O", "PO-INV-L/O", "PO-RP-WIP", "PO-RP-BILL" }),
        new("livestock", "LI",
            "دورة تجارة ماشية — شراء مخزون بيع تحصيل",
            new[] { "LI-DASH", "LI-DASH-UTIL", "LI-CLI-L/O", "LI-ENG-L/O", "LI-TS-L/O", "LI-INV-L/O", "LI-RP-WIP", "LI-RP-BILL" }),
        new("fish_farm", "FF2",
            "دورة تجارة مزرعة سمك — شراء مخزون بيع تحصيل",
            new[] { "FF2-DASH", "FF2-DASH-UTIL", "FF2-CLI-L/O", "FF2-ENG-L/O", "FF2-TS-L/O", "FF2-INV-L/O", "FF2-RP-WIP", "FF2-RP-BILL" }),
        new("dairy", "DA",
            "دورة تجارة ألبان — شراء مخزون بيع تحصيل",
            new[] { "DA-DASH", "DA-DASH-UTIL", "DA-CLI-L/O", "DA-ENG-L/O", "DA-TS-L/O", "DA-INV-L/O", "DA-RP-WIP", "DA-RP-BILL" }),
        new("apiary", "AP",
            "دورة تجارة مناحل — شراء مخزون بيع تحصيل",
            new[] { "AP-DASH", "AP-DASH-UTIL", "AP-CLI-L/O", "AP-ENG-L/O", "AP-TS-L/O", "AP-INV-L/O", "AP-RP-WIP", "AP-RP-BILL" }),
        new("agricultural_supply", "AS",
            "دورة تجارة مستلزمات زراعية — شراء مخزون بيع تحصيل",
            new[] { "AS-DASH", "AS-DASH-UTIL", "AS-CLI-L/O", "AS-ENG-L/O", "AS-TS-L/O", "AS-INV-L/O", "AS-RP-WIP", "AS-RP-BILL" }),
        new("consulting", "CO3",
            "دورة خدمات استشارات — عرض تنفيذ فوترة",
            new[] { "CO3-DASH", "CO3-DASH-UTIL", "CO3-CLI-L/O", "CO3-ENG-L/O", "CO3-TS-L/O", "CO3-INV-L/O", "CO3-RP-WIP", "CO3-RP-BILL" }),
        new("law_firm", "LF",
            "دورة خدمات مكتب محاماة — عرض تنفيذ فوترة",
            new[] { "LF-DASH", "LF-DASH-UTIL", "LF-CLI-L/O", "LF-ENG-L/O", "LF-TS-L/O", "LF-INV-L/O", "LF-RP-WIP", "LF-RP-BILL" }),
        new("marketing_agency", "MA3",
            "دورة خدمات وكالة تسويق — عرض تنفيذ فوترة",
            new[] { "MA3-DASH", "MA3-DASH-UTIL", "MA3-CLI-L/O", "MA3-ENG-L/O", "MA3-TS-L/O", "MA3-INV-L/O", "MA3-RP-WIP", "MA3-RP-BILL" }),
        new("software_company", "SC2",
            "دورة خدمات شركة برمجيات — عرض تنفيذ فوترة",
            new[] { "SC2-DASH", "SC2-DASH-UTIL", "SC2-CLI-L/O", "SC2-ENG-L/O", "SC2-TS-L/O", "SC2-INV-L/O", "SC2-RP-WIP", "SC2-RP-BILL" }),
        new("it_services", "IS",
            "دورة خدمات خدمات تقنية — عرض تنفيذ فوترة",
            new[] { "IS-DASH", "IS-DASH-UTIL", "IS-CLI-L/O", "IS-ENG-L/O", "IS-TS-L/O", "IS-INV-L/O", "IS-RP-WIP", "IS-RP-BILL" }),
        new("design_agency", "DA2",
            "دورة خدمات وكالة تصميم — عرض تنفيذ فوترة",
            new[] { "DA2-DASH", "DA2-DASH-UTIL", "DA2-CLI-L/O", "DA2-ENG-L/O", "DA2-TS-L/O", "DA2-INV-L/O", "DA2-RP-WIP", "DA2-RP-BILL" }),
        new("advertising", "AD3",
            "دورة خدمات إعلان — عرض تنفيذ فوترة",
            new[] { "AD3-DASH", "AD3-DASH-UTIL", "AD3-CLI-L/O", "AD3-ENG-L/O", "AD3-TS-L/O", "AD3-INV-L/O", "AD3-RP-WIP", "AD3-RP-BILL" }),
        new("translation", "TR3",
            "دورة خدمات ترجمة — عرض تنفيذ فوترة",
            new[] { "TR3-DASH", "TR3-DASH-UTIL", "TR3-CLI-L/O", "TR3-ENG-L/O", "TR3-TS-L/O", "TR3-INV-L/O", "TR3-RP-WIP", "TR3-RP-BILL" }),
        new("mobile_repair", "MR",
            "دورة خدمات صيانة محمول — عرض تنفيذ فوترة",
            new[] { "MR-DASH", "MR-DASH-UTIL", "MR-CLI-L/O", "MR-ENG-L/O", "MR-TS-L/O", "MR-INV-L/O", "MR-RP-WIP", "MR-RP-BILL" }),
        new("phone_service", "PS2",
            "دورة خدمات خدمة هاتف — عرض تنفيذ فوترة",
            new[] { "PS2-DASH", "PS2-DASH-UTIL", "PS2-CLI-L/O", "PS2-ENG-L/O", "PS2-TS-L/O", "PS2-INV-L/O", "PS2-RP-WIP", "PS2-RP-BILL" }),
        new("electronics_repair", "ER",
            "دورة خدمات صيانة إلكترونيات — عرض تنفيذ فوترة",
            new[] { "ER-DASH", "ER-DASH-UTIL", "ER-CLI-L/O", "ER-ENG-L/O", "ER-TS-L/O", "ER-INV-L/O", "ER-RP-WIP", "ER-RP-BILL" }),
        new("appliance_repair", "AR",
            "دورة خدمات صيانة أجهزة — عرض تنفيذ فوترة",
            new[] { "AR-DASH", "AR-DASH-UTIL", "AR-CLI-L/O", "AR-ENG-L/O", "AR-TS-L/O", "AR-INV-L/O", "AR-RP-WIP", "AR-RP-BILL" }),
        new("hvac_maintenance", "HM",
            "دورة خدمات صيانة تكييف — عرض تنفيذ فوترة",
            new[] { "HM-DASH", "HM-DASH-UTIL", "HM-CLI-L/O", "HM-ENG-L/O", "HM-TS-L/O", "HM-INV-L/O", "HM-RP-WIP", "HM-RP-BILL" }),
        new("elevator_maintenance", "EM2",
            "دورة خدمات صيانة مصاعد — عرض تنفيذ فوترة",
            new[] { "EM2-DASH", "EM2-DASH-UTIL", "EM2-CLI-L/O", "EM2-ENG-L/O", "EM2-TS-L/O", "EM2-INV-L/O", "EM2-RP-WIP", "EM2-RP-BILL" }),
        new("industrial_maintenance", "IM2",
            "دورة خدمات صيانة صناعية — عرض تنفيذ فوترة",
            new[] { "IM2-DASH", "IM2-DASH-UTIL", "IM2-CLI-L/O", "IM2-ENG-L/O", "IM2-TS-L/O", "IM2-INV-L/O", "IM2-RP-WIP", "IM2-RP-BILL" }),
        new("it_maintenance", "IM3",
            "دورة خدمات صيانة تقنية — عرض تنفيذ فوترة",
            new[] { "IM3-DASH", "IM3-DASH-UTIL", "IM3-CLI-L/O", "IM3-ENG-L/O", "IM3-TS-L/O", "IM3-INV-L/O", "IM3-RP-WIP", "IM3-RP-BILL" }),
        new("building_maintenance", "BM2",
            "دورة خدمات صيانة مباني — عرض تنفيذ فوترة",
            new[] { "BM2-DASH", "BM2-DASH-UTIL", "BM2-CLI-L/O", "BM2-ENG-L/O", "BM2-TS-L/O", "BM2-INV-L/O", "BM2-RP-WIP", "BM2-RP-BILL" }),
        new("general_maintenance", "GM",
            "دورة خدمات صيانة عامة — عرض تنفيذ فوترة",
            new[] { "GM-DASH", "GM-DASH-UTIL", "GM-CLI-L/O", "GM-ENG-L/O", "GM-TS-L/O", "GM-INV-L/O", "GM-RP-WIP", "GM-RP-BILL" }),
        new("beauty_salon", "BS",
            "دورة خدمات صالون تجميل — عرض تنفيذ فوترة",
            new[] { "BS-DASH", "BS-DASH-UTIL", "BS-CLI-L/O", "BS-ENG-L/O", "BS-TS-L/O", "BS-INV-L/O", "BS-RP-WIP", "BS-RP-BILL" }),
        new("barbershop", "BA",
            "دورة خدمات حلاقة — عرض تنفيذ فوترة",
            new[] { "BA-DASH", "BA-DASH-UTIL", "BA-CLI-L/O", "BA-ENG-L/O", "BA-TS-L/O", "BA-INV-L/O", "BA-RP-WIP", "BA-RP-BILL" }),
        new("spa", "SP",
            "دورة خدمات سبا — عرض تنفيذ فوترة",
            new[] { "SP-DASH", "SP-DASH-UTIL", "SP-CLI-L/O", "SP-ENG-L/O", "SP-TS-L/O", "SP-INV-L/O", "SP-RP-WIP", "SP-RP-BILL" }),
        new("gym", "GY",
            "دورة خدمات نادي رياضي — عرض تنفيذ فوترة",
            new[] { "GY-DASH", "GY-DASH-UTIL", "GY-CLI-L/O", "GY-ENG-L/O", "GY-TS-L/O", "GY-INV-L/O", "GY-RP-WIP", "GY-RP-BILL" }),
        new("fitness_center", "FC",
            "دورة خدمات مركز لياقة — عرض تنفيذ فوترة",
            new[] { "FC-DASH", "FC-DASH-UTIL", "FC-CLI-L/O", "FC-ENG-L/O", "FC-TS-L/O", "FC-INV-L/O", "FC-RP-WIP", "FC-RP-BILL" }),
        new("laundry", "LA",
            "دورة خدمات مغسلة — عرض تنفيذ فوترة",
            new[] { "LA-DASH", "LA-DASH-UTIL", "LA-CLI-L/O", "LA-ENG-L/O", "LA-TS-L/O", "LA-INV-L/O", "LA-RP-WIP", "LA-RP-BILL" }),
        new("cleaning", "CL3",
            "دورة خدمات نظافة — عرض تنفيذ فوترة",
            new[] { "CL3-DASH", "CL3-DASH-UTIL", "CL3-CLI-L/O", "CL3-ENG-L/O", "CL3-TS-L/O", "CL3-INV-L/O", "CL3-RP-WIP", "CL3-RP-BILL" }),
        new("printing", "PR",
            "دورة خدمات طباعة — عرض تنفيذ فوترة",
            new[] { "PR-DASH", "PR-DASH-UTIL", "PR-CLI-L/O", "PR-ENG-L/O", "PR-TS-L/O", "PR-INV-L/O", "PR-RP-WIP", "PR-RP-BILL" }),
        new("photography", "PH4",
            "دورة خدمات تصوير — عرض تنفيذ فوترة",
            new[] { "PH4-DASH", "PH4-DASH-UTIL", "PH4-CLI-L/O", "PH4-ENG-L/O", "PH4-TS-L/O", "PH4-INV-L/O", "PH4-RP-WIP", "PH4-RP-BILL" }),
        new("media", "ME3",
            "دورة خدمات إعلام — عرض تنفيذ فوترة",
            new[] { "ME3-DASH", "ME3-DASH-UTIL", "ME3-CLI-L/O", "ME3-ENG-L/O", "ME3-TS-L/O", "ME3-INV-L/O", "ME3-RP-WIP", "ME3-RP-BILL" }),
        new("publishing", "PU",
            "دورة خدمات نشر — عرض تنفيذ فوترة",
            new[] { "PU-DASH", "PU-DASH-UTIL", "PU-CLI-L/O", "PU-ENG-L/O", "PU-TS-L/O", "PU-INV-L/O", "PU-RP-WIP", "PU-RP-BILL" }),
        new("coworking", "CO4",
            "دورة خدمات مساحات عمل — عرض تنفيذ فوترة",
            new[] { "CO4-DASH", "CO4-DASH-UTIL", "CO4-CLI-L/O", "CO4-ENG-L/O", "CO4-TS-L/O", "CO4-INV-L/O", "CO4-RP-WIP", "CO4-RP-BILL" }),
        new("property_management", "PM",
            "دورة إدارة أملاك — وحدة وحجز وتحصيل",
            new[] { "PM-DASH", "PM-DASH-UTIL", "PM-CLI-L/O", "PM-ENG-L/O", "PM-TS-L/O", "PM-INV-L/O", "PM-RP-WIP", "PM-RP-BILL" }),
        new("rental", "RE4",
            "دورة تأجير — وحدة وحجز وتحصيل",
            new[] { "RE4-DASH", "RE4-DASH-UTIL", "RE4-CLI-L/O", "RE4-ENG-L/O", "RE4-TS-L/O", "RE4-INV-L/O", "RE4-RP-WIP", "RE4-RP-BILL" }),
        new("real_estate_broker", "RE5",
            "دورة وساطة عقارية — وحدة وحجز وتحصيل",
            new[] { "RE5-DASH", "RE5-DASH-UTIL", "RE5-CLI-L/O", "RE5-ENG-L/O", "RE5-TS-L/O", "RE5-INV-L/O", "RE5-RP-WIP", "RE5-RP-BILL" }),
        new("construction", "CO5",
            "دورة مقاولات مقاولات — مقايسة مستخلصات تكلفة",
            new[] { "CO5-DASH", "CO5-DASH-UTIL", "CO5-CLI-L/O", "CO5-ENG-L/O", "CO5-TS-L/O", "CO5-INV-L/O", "CO5-RP-WIP", "CO5-RP-BILL" }),
        new("contractor", "CO6",
            "دورة مقاولات مقاول — مقايسة مستخلصات تكلفة",
            new[] { "CO6-DASH", "CO6-DASH-UTIL", "CO6-CLI-L/O", "CO6-ENG-L/O", "CO6-TS-L/O", "CO6-INV-L/O", "CO6-RP-WIP", "CO6-RP-BILL" }),
        new("engineering", "EN",
            "دورة مقاولات هندسة — مقايسة مستخلصات تكلفة",
            new[] { "EN-DASH", "EN-DASH-UTIL", "EN-CLI-L/O", "EN-ENG-L/O", "EN-TS-L/O", "EN-INV-L/O", "EN-RP-WIP", "EN-RP-BILL" }),
        new("architecture", "AR2",
            "دورة مقاولات عمارة — مقايسة مستخلصات تكلفة",
            new[] { "AR2-DASH", "AR2-DASH-UTIL", "AR2-CLI-L/O", "AR2-ENG-L/O", "AR2-TS-L/O", "AR2-INV-L/O", "AR2-RP-WIP", "AR2-RP-BILL" }),
        new("facility_management", "FM2",
            "دورة إدارة منشآت — وحدة وحجز وتحصيل",
            new[] { "FM2-DASH", "FM2-DASH-UTIL", "FM2-CLI-L/O", "FM2-ENG-L/O", "FM2-TS-L/O", "FM2-INV-L/O", "FM2-RP-WIP", "FM2-RP-BILL" }),
        new("logistics", "LO",
            "دورة تجارة خدمات لوجستية — شراء مخزون بيع تحصيل",
            new[] { "LO-DASH", "LO-DASH-UTIL", "LO-CLI-L/O", "LO-ENG-L/O", "LO-TS-L/O", "LO-INV-L/O", "LO-RP-WIP", "LO-RP-BILL" }),
        new("transport", "TR4",
            "دورة تجارة نقل — شراء مخزون بيع تحصيل",
            new[] { "TR4-DASH", "TR4-DASH-UTIL", "TR4-CLI-L/O", "TR4-ENG-L/O", "TR4-TS-L/O", "TR4-INV-L/O", "TR4-RP-WIP", "TR4-RP-BILL" }),
        new("courier", "CO7",
            "دورة تجارة بريد سريع — شراء مخزون بيع تحصيل",
            new[] { "CO7-DASH", "CO7-DASH-UTIL", "CO7-CLI-L/O", "CO7-ENG-L/O", "CO7-TS-L/O", "CO7-INV-L/O", "CO7-RP-WIP", "CO7-RP-BILL" }),
        new("delivery", "DE2",
            "دورة تجارة توصيل — شراء مخزون بيع تحصيل",
            new[] { "DE2-DASH", "DE2-DASH-UTIL", "DE2-CLI-L/O", "DE2-ENG-L/O", "DE2-TS-L/O", "DE2-INV-L/O", "DE2-RP-WIP", "DE2-RP-BILL" }),
        new("freight", "FR",
            "دورة تجارة شحن — شراء مخزون بيع تحصيل",
            new[] { "FR-DASH", "FR-DASH-UTIL", "FR-CLI-L/O", "FR-ENG-L/O", "FR-TS-L/O", "FR-INV-L/O", "FR-RP-WIP", "FR-RP-BILL" }),
        new("warehousing", "WA",
            "دورة تجارة تخزين — شراء مخزون بيع تحصيل",
            new[] { "WA-DASH", "WA-DASH-UTIL", "WA-CLI-L/O", "WA-ENG-L/O", "WA-TS-L/O", "WA-INV-L/O", "WA-RP-WIP", "WA-RP-BILL" }),
        new("cold_chain", "CC2",
            "دورة تجارة سلسلة تبريد — شراء مخزون بيع تحصيل",
            new[] { "CC2-DASH", "CC2-DASH-UTIL", "CC2-CLI-L/O", "CC2-ENG-L/O", "CC2-TS-L/O", "CC2-INV-L/O", "CC2-RP-WIP", "CC2-RP-BILL" }),
        new("telecom", "TE2",
            "دورة خدمات اتصالات — عرض تنفيذ فوترة",
            new[] { "TE2-DASH", "TE2-DASH-UTIL", "TE2-CLI-L/O", "TE2-ENG-L/O", "TE2-TS-L/O", "TE2-INV-L/O", "TE2-RP-WIP", "TE2-RP-BILL" }),
        new("isp", "IS2",
            "دورة خدمات مزود إنترنت — عرض تنفيذ فوترة",
            new[] { "IS2-DASH", "IS2-DASH-UTIL", "IS2-CLI-L/O", "IS2-ENG-L/O", "IS2-TS-L/O", "IS2-INV-L/O", "IS2-RP-WIP", "IS2-RP-BILL" }),
        new("saas", "SA",
            "دورة خدمات برمجيات خدمة — عرض تنفيذ فوترة",
            new[] { "SA-DASH", "SA-DASH-UTIL", "SA-CLI-L/O", "SA-ENG-L/O", "SA-TS-L/O", "SA-INV-L/O", "SA-RP-WIP", "SA-RP-BILL" }),
        new("hosting", "HO3",
            "دورة خدمات استضافة — عرض تنفيذ فوترة",
            new[] { "HO3-DASH", "HO3-DASH-UTIL", "HO3-CLI-L/O", "HO3-ENG-L/O", "HO3-TS-L/O", "HO3-INV-L/O", "HO3-RP-WIP", "HO3-RP-BILL" }),
        new("data_center", "DC",
            "دورة خدمات مركز بيانات — عرض تنفيذ فوترة",
            new[] { "DC-DASH", "DC-DASH-UTIL", "DC-CLI-L/O", "DC-ENG-L/O", "DC-TS-L/O", "DC-INV-L/O", "DC-RP-WIP", "DC-RP-BILL" }),
        new("cybersecurity", "CY",
            "دورة خدمات أمن سيبراني — عرض تنفيذ فوترة",
            new[] { "CY-DASH", "CY-DASH-UTIL", "CY-CLI-L/O", "CY-ENG-L/O", "CY-TS-L/O", "CY-INV-L/O", "CY-RP-WIP", "CY-RP-BILL" }),
        new("ngo", "NG",
            "دورة خدمات منظمة غير ربحية — عرض تنفيذ فوترة",
            new[] { "NG-DASH", "NG-DASH-UTIL", "NG-CLI-L/O", "NG-ENG-L/O", "NG-TS-L/O", "NG-INV-L/O", "NG-RP-WIP", "NG-RP-BILL" }),
        new("foundation", "FO",
            "دورة خدمات مؤسسة — عرض تنفيذ فوترة",
            new[] { "FO-DASH", "FO-DASH-UTIL", "FO-CLI-L/O", "FO-ENG-L/O", "FO-TS-L/O", "FO-INV-L/O", "FO-RP-WIP", "FO-RP-BILL" }),
        new("association", "AS2",
            "دورة خدمات جمعية — عرض تنفيذ فوترة",
            new[] { "AS2-DASH", "AS2-DASH-UTIL", "AS2-CLI-L/O", "AS2-ENG-L/O", "AS2-TS-L/O", "AS2-INV-L/O", "AS2-RP-WIP", "AS2-RP-BILL" }),
        new("club", "CL4",
            "دورة خدمات نادي — عرض تنفيذ فوترة",
            new[] { "CL4-DASH", "CL4-DASH-UTIL", "CL4-CLI-L/O", "CL4-ENG-L/O", "CL4-TS-L/O", "CL4-INV-L/O", "CL4-RP-WIP", "CL4-RP-BILL" }),
        new("sports_club", "SC3",
            "دورة خدمات نادي رياضي أهلي — عرض تنفيذ فوترة",
            new[] { "SC3-DASH", "SC3-DASH-UTIL", "SC3-CLI-L/O", "SC3-ENG-L/O", "SC3-TS-L/O", "SC3-INV-L/O", "SC3-RP-WIP", "SC3-RP-BILL" }),
        new("recycling", "RE6",
            "دورة خدمات تدوير — عرض تنفيذ فوترة",
            new[] { "RE6-DASH", "RE6-DASH-UTIL", "RE6-CLI-L/O", "RE6-ENG-L/O", "RE6-TS-L/O", "RE6-INV-L/O", "RE6-RP-WIP", "RE6-RP-BILL" }),
        new("banking_finance", "BF",
            "دورة مجموعة التمويل البنكي — منتجات عقود قرار تحصيل",
            new[] { "BF-DASH", "BF-DASH-UTIL", "BF-CUS-L/O", "BF-APP-L/O", "BF-CON-L/O", "BF-COL-L/O", "BF-RP-PORT", "BF-RP-DPD" }),
        new("finance_engine", "FCE",
            "دورة FinanceCore — منتجات وعقود وترحيل",
            new[] { "FCE-DASH", "FCE-DASH-UTIL", "FCE-CUS-L/O", "FCE-APP-L/O", "FCE-CON-L/O", "FCE-COL-L/O", "FCE-RP-PORT", "FCE-RP-DPD" }),
        new("credit_engine", "CRP",
            "دورة CreditPulse — قرار ائتمان واستراتيجية",
            new[] { "CRP-DASH", "CRP-DASH-UTIL", "CRP-CUS-L/O", "CRP-APP-L/O", "CRP-CON-L/O", "CRP-COL-L/O", "CRP-RP-PORT", "CRP-RP-DPD" }),
        new("credit_risk", "RGD",
            "دورة RiskGuard — ECL وضغط محفظة IFRS 9",
            new[] { "RGD-DASH", "RGD-DASH-UTIL", "RGD-CUS-L/O", "RGD-APP-L/O", "RGD-CON-L/O", "RGD-COL-L/O", "RGD-RP-PORT", "RGD-RP-DPD" }),
        new("treasury_alm", "ALM",
            "دورة TreasuryALM — أصول خصوم IRRBB FTP",
            new[] { "ALM-DASH", "ALM-DASH-UTIL", "ALM-CUS-L/O", "ALM-APP-L/O", "ALM-CON-L/O", "ALM-COL-L/O", "ALM-RP-PORT", "ALM-RP-DPD" }),
        new("operational_risk", "OPR",
            "دورة OpRisk — حوادث مخاطر تشغيلية GRC",
            new[] { "OPR-DASH", "OPR-DASH-UTIL", "OPR-CUS-L/O", "OPR-APP-L/O", "OPR-CON-L/O", "OPR-COL-L/O", "OPR-RP-PORT", "OPR-RP-DPD" }),
        new("fin_truth", "FTR",
            "دورة FinTruth — دفتر مجموعة وGL",
            new[] { "FTR-DASH", "FTR-DASH-UTIL", "FTR-CUS-L/O", "FTR-APP-L/O", "FTR-CON-L/O", "FTR-COL-L/O", "FTR-RP-PORT", "FTR-RP-DPD" }),
        new("consumer_finance", "RTL",
            "دورة RetailLend — تمويل أفراد",
            new[] { "RTL-DASH", "RTL-DASH-UTIL", "RTL-CUS-L/O", "RTL-APP-L/O", "RTL-CON-L/O", "RTL-COL-L/O", "RTL-RP-PORT", "RTL-RP-DPD" }),
        new("vehicle_finance", "AUT",
            "دورة AutoLend — تمويل مركبات",
            new[] { "AUT-DASH", "AUT-DASH-UTIL", "AUT-CUS-L/O", "AUT-APP-L/O", "AUT-CON-L/O", "AUT-COL-L/O", "AUT-RP-PORT", "AUT-RP-DPD" }),
        new("mortgage_finance", "HML",
            "دورة HomeLend — تمويل عقاري",
            new[] { "HML-DASH", "HML-DASH-UTIL", "HML-CUS-L/O", "HML-APP-L/O", "HML-CON-L/O", "HML-COL-L/O", "HML-RP-PORT", "HML-RP-DPD" }),
        new("factoring", "FFC",
            "دورة FactorFlow — تخصيم فواتير",
            new[] { "FFC-DASH", "FFC-DASH-UTIL", "FFC-CUS-L/O", "FFC-APP-L/O", "FFC-CON-L/O", "FFC-COL-L/O", "FFC-RP-PORT", "FFC-RP-DPD" }),
        new("sme_retail_finance", "SME",
            "دورة SMECapital — تمويل منشآت",
            new[] { "SME-DASH", "SME-DASH-UTIL", "SME-CUS-L/O", "SME-APP-L/O", "SME-CON-L/O", "SME-COL-L/O", "SME-RP-PORT", "SME-RP-DPD" }),
        new("sme_microfinance", "MIC",
            "دورة MicroCapital — تمويل أصغر",
            new[] { "MIC-DASH", "MIC-DASH-UTIL", "MIC-CUS-L/O", "MIC-APP-L/O", "MIC-CON-L/O", "MIC-COL-L/O", "MIC-RP-PORT", "MIC-RP-DPD" }),
        new("leasing_finance", "LSE",
            "دورة LeaseMaster — تأجير تمويلي IFRS 16",
            new[] { "LSE-DASH", "LSE-DASH-UTIL", "LSE-CUS-L/O", "LSE-APP-L/O", "LSE-CON-L/O", "LSE-COL-L/O", "LSE-RP-PORT", "LSE-RP-DPD" }),
    };

    /// <summary>
    /// Returns the table itself in declaration order rather than a copy. The read-only interface
    /// offers callers no Add, Insert or indexer setter, and the membership and enrichment methods
    /// below read this same array.
    /// </summary>
    public static IReadOnlyList<ActivityDedicatedDescriptor> Entries => All;

    /// <summary>
    /// Looks up one entry by activity code. On a blank code or no match it returns false and sets
    /// entry to null. Whenever the result is true, entry is the matching element, so callers can
    /// rely on a non-null entry after a successful call.
    /// </summary>
    public static bool TryGet(string? code, out ActivityDedicatedDescriptor? entry)
    {
        // An out parameter must be assigned on every path, including the early return for blank
        // input just below.
        entry = null;
        // Null, empty and whitespace-only codes are rejected here. This also keeps code.Trim() on
        // the next line from ever running on null.
        if (string.IsNullOrWhiteSpace(code)) return false;
        // Linear scan in array order; if two entries ever shared a code, only the earlier one
        // could be found. The input is trimmed, stored codes are compared as written, and case is
        // ignored. For example, " Pharmacy " trims to "Pharmacy" and matches the entry whose code
        // is "pharmacy". Trim runs once for each element compared, giving the same string each
        // time.
        entry = All.FirstOrDefault(x => x.Code.Equals(code.Trim(), StringComparison.OrdinalIgnoreCase));
        // FirstOrDefault yields null when nothing matches, so the success flag is derived from the
        // same value the caller receives through entry.
        return entry != null;
    }

    /// <summary>
    /// Backing field for CycleScreenIds. It stays null until the first membership check across all
    /// activities asks for the set.
    /// </summary>
    private static HashSet<string>? _cycleScreenIds;

    /// <summary>
    /// Flattens the screen ids of every entry into one set that ignores case. The set is built on
    /// first use and then reused, since nothing in this class changes the table afterwards. It
    /// holds exact ids only, including their "/O" suffixes, and stores no normalized forms, which
    /// is why KnowsCycleScreen needs a second, slower pass. If two entries ever listed the same id,
    /// the set would hold it once.
    /// </summary>
    private static HashSet<string> CycleScreenIds =>
        _cycleScreenIds ??= new HashSet<string>(
            All.SelectMany(static e => e.Screens),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>أي شاشة تنتمي لدورة.</summary>
    public static bool KnowsCycleScreen(string? screenId)
    {
        // Blank or null input is reported as unknown instead of being compared with anything, and
        // this also guards the Trim call below.
        if (string.IsNullOrWhiteSpace(screenId)) return false;
        // Surrounding whitespace is dropped, so " SE-DASH " is looked up as "SE-DASH". Both the
        // fast path and the normalized fallback use this trimmed value.
        var id = screenId.Trim();
        // Fast path: a hash lookup that ignores case, so "se-dash" also finds "SE-DASH". Most
        // well-formed ids are answered here without the scan below.
        if (CycleScreenIds.Contains(id)) return true;
        // Normalization uppercases the id and removes every "/O". An id typed without the suffix,
        // such as "se-cli-l", therefore becomes "SE-CLI-L".
        var norm = NormalizeCycleScreenKey(id);
        // Fallback that normalizes each stored id again on every call and compares the result.
        // "SE-CLI-L/O" normalizes to "SE-CLI-L" and so matches the input above. This walks the
        // whole set instead of hashing, so it costs far more than the fast path, and it runs only
        // when that path misses, including for every id that belongs to no activity.
        return CycleScreenIds.Any(sid =>
            NormalizeCycleScreenKey(sid).Equals(norm, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>شاشة ضمن دورة نشاط معين.</summary>
    public static bool OwnsCycleScreen(string? activityCode, string? screenId)
    {
        // Resolves the activity first, so an unknown or blank activity code ends the check before
        // the screen id is looked at. The entry == null test repeats what a true TryGet already
        // guarantees, and it lets nullable flow analysis treat entry as non-null below.
        if (!TryGet(activityCode, out var entry) || entry == null)
            return false;
        // A blank screen id belongs to no activity, even a known one.
        if (string.IsNullOrWhiteSpace(screenId)) return false;
        // Trimmed the same way as in KnowsCycleScreen, so the two methods agree on padded input
        // for screens of this activity.
        var id = screenId.Trim();
        // Exact match that ignores case, against this entry's eight ids only. A screen that
        // belongs to a different activity, such as "SE-DASH" asked of "pharmacy", fails here and
        // also in the fallback below.
        if (entry.Screens.Contains(id, StringComparer.OrdinalIgnoreCase))
            return true;
        // Same normalization as KnowsCycleScreen. With the pair ("pharmacy", "ph-ts-l"), the
        // screen id becomes "PH-TS-L".
        var norm = NormalizeCycleScreenKey(id);
        // Fallback over this entry's ids alone, so it normalizes at most eight strings per call.
        // "PH-TS-L/O" normalizes to "PH-TS-L", so the example pair above returns true.
        return entry.Screens.Any(sid =>
            NormalizeCycleScreenKey(sid).Equals(norm, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds the comparison key for both membership fallbacks: uppercase with the invariant
    /// culture, then remove every ordinal occurrence of "/O". Uppercasing has to come first because
    /// the removal is case-sensitive; "se-cli-l/o" becomes "SE-CLI-L", while "SE-DASH" comes out
    /// unchanged. Since both keys end up uppercase, the OrdinalIgnoreCase comparisons that use them
    /// behave like plain ordinal ones.
    /// </summary>
    private static string NormalizeCycleScreenKey(string screenId) =>
        screenId.ToUpperInvariant().Replace("/O", "", StringComparison.Ordinal);

    /// <summary>
    /// الأنشطة التي كانت تستخدم «صفحة المشاريع المشتركة» — الآن لكل منها دورته المستقلة.
    /// </summary>
    public static bool IsDedicatedShell(string? code)
    {
        // Codes absent from the table are never dedicated shells. Returning here means the
        // capability and taxonomy checks never run for them.
        if (!TryGet(code, out _))
            return false;

        // True only when none of the five capability checks claims the code and the taxonomy does
        // not resolve it to "services". The && chain stops at the first capability that claims the
        // code, so the taxonomy is consulted last. Each check receives the original code, not the
        // trimmed value TryGet used, so how those checks treat whitespace decides whether a padded
        // code is excluded.
        return !Health.PharmacyCapability.IsDedicated(code)
            && !Hospitality.HotelPmsCapability.IsDedicated(code)
            && !Commerce.TradingCommerceCapability.IsDedicated(code)
            && !Health.HealthClinicalCapability.IsDedicated(code)
            && !Health.LaboratoryCapability.IsDedicated(code)
            && !string.Equals(ActivityTaxonomy.Resolve(code).Code, "services", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// الأنشطة التي تعتمد مسارات API مخصصة لها بدل TS ولوحة المشاريع.
    /// </summary>
    public static bool AllowsDedicatedModuleApi(string? code)
    {
        // Same table gate as IsDedicatedShell, so unknown codes are refused before anything else
        // is called.
        if (!TryGet(code, out _))
            return false;

        // Every dedicated shell qualifies, and IsDedicatedShell runs its own TryGet again inside
        // this call.
        if (IsDedicatedShell(code))
            return true;

        // Any other code qualifies only if the taxonomy resolves it to "services". So a code
        // claimed by one of the five capability checks gets true only when its taxonomy result is
        // "services"; a claimed code resolving to any other group gets false.
        return string.Equals(ActivityTaxonomy.Resolve(code).Code, "services", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Decides whether an activity's cycle comes from the generated blueprint. Its three conditions
    /// are: present in the table, claimed by none of the five capability checks, and a taxonomy
    /// result other than "services". IsDedicatedShell combines the same three conditions, so the
    /// two methods return the same value for every input, and changing the conditions in only one
    /// of them makes them disagree.
    /// </summary>
    public static bool UsesGeneratedDedicatedCycleBlueprint(string? code)
    {
        // Unknown codes get false before any capability check runs.
        if (!TryGet(code, out _))
            return false;

        // Any capability that claims the code takes precedence over the taxonomy test. The ||
        // chain stops at the first capability that claims it.
        if (Health.PharmacyCapability.IsDedicated(code)
            || Hospitality.HotelPmsCapability.IsDedicated(code)
            || Commerce.TradingCommerceCapability.IsDedicated(code)
            || Health.HealthClinicalCapability.IsDedicated(code)
            || Health.LaboratoryCapability.IsDedicated(code))
            return false;

        // The remaining codes use the generated blueprint unless the taxonomy resolves them to
        // "services".
        return !string.Equals(ActivityTaxonomy.Resolve(code).Code, "services", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Adds the dedicated-cycle menu and the entry's screens to lists the caller owns, changing
    /// them in place and returning nothing. It does nothing for codes that are not dedicated
    /// shells. Both lists must support Insert and Add: an array passed as either one throws
    /// NotSupportedException as soon as a change is needed. Calling it again adds nothing new,
    /// because both additions first check for existing ids.
    /// </summary>
    public static void EnrichProfile(string? code, IList<string> menus, IList<string> screens)
    {
        // IsDedicatedShell already ran TryGet, but this second call is what supplies entry for the
        // loop, and the null test narrows its type. The || order means TryGet is reached only for
        // dedicated shells.
        if (!IsDedicatedShell(code) || !TryGet(code, out var entry) || entry == null)
            return;

        // Presence is tested without regard to case, so an existing "Activity_Dedicated" prevents
        // the insert.
        if (!menus.Contains(MenuId, StringComparer.OrdinalIgnoreCase))
        {
            // For List<string> and arrays, IndexOf uses default string equality, which is ordinal
            // and case-sensitive. Only an exact "sales" is found, unlike the case-insensitive
            // Contains above, so "Sales" counts as absent.
            var insertAt = menus.IndexOf("sales");
            // Places the menu just before "sales" when it is present, otherwise appends it. So
            // ["home", "sales", "reports"] becomes ["home", "activity_dedicated", "sales",
            // "reports"], and ["home"] becomes ["home", "activity_dedicated"]. Inserting at
            // menus.Count is a valid position and has the same effect as Add.
            menus.Insert(insertAt < 0 ? menus.Count : insertAt, MenuId);
        }

        // Screens are appended after whatever the caller already had, in the entry's declaration
        // order. Existing screens keep their positions.
        foreach (var screen in entry.Screens)
        {
            // The duplicate check ignores case but does not normalize. So an existing "SE-CLI-L"
            // does not stop "SE-CLI-L/O" from being added, even though OwnsCycleScreen treats the
            // two as the same screen.
            if (!screens.Contains(screen, StringComparer.OrdinalIgnoreCase))
                screens.Add(screen);
        }
    }
}
