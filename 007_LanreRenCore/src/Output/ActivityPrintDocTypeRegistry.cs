/*
 * Holds a fixed, in-memory table of activity print document types, each pairing a DocType key with
 * an Arabic display label, a report symbol, the owning controller name and an optional note. The
 * table is built once as a static array, exposed read-only through All, and projected on demand
 * into catalog entries by AsCatalogEntries. Nothing is mutated after static initialization, so
 * every caller sees the same entries in the same declared order.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Output;

/// <summary>
/// Per-controller activity print registry.
/// Each entry maps a stable DocType identifier to the Arabic name and the report symbol
/// used for printing. Entries are grouped by owning controller.
/// </summary>
public static partial class ActivityPrintDocTypeRegistry
{
    /// <summary>
    /// One row of the registry; as a positional record it gets value equality, so two entries with
    /// identical fields compare equal. Notes defaults to null, and many rows pass null explicitly,
    /// so readers of Notes must handle a missing value. AsmxSymbol is spelled "ReportPrint_"
    /// followed by DocType in every row below, but nothing derives or checks this, so a new row
    /// must keep the pattern by hand.
    /// </summary>
    public sealed record ActivityPrintEntry(
        string DocType,
        string LabelAr,
        string AsmxSymbol,
        string SourceController,
        string? Notes = null);

    /// <summary>
    /// Declaration order is the order All and AsCatalogEntries yield. Every DocType in this list is
    /// distinct, but no code enforces it; a duplicate key would simply appear twice downstream.
    /// Labels are not unique: Consultation_InTech_ByRes and Vacation_Package_Briefing share the
    /// same label text, so the label cannot serve as a key. The comment headings group rows for
    /// reading only; ownership comes from SourceController, whose values are not uniform:
    /// "Reservation" and "Other" lack the Controller suffix, and Reservation_Appoint_Rpt sits under
    /// the Reservation heading but names ReservationAppointmentController.
    /// </summary>
    private static readonly ActivityPrintEntry[] _all =
    {
        // RentaCar
        new("RentACar_Disp_Orig_Contr",     "طباعة عقد الاستلام (أصلي)",                "ReportPrint_RentACar_Disp_Orig_Contr",     "RentaCarController",      "Reuses the same document handler as RentACar_Disp_Contr (Param5=OriginalContract)."),
        new("RentACar_Ret_Adv_Space_Pic",    "طباعة نموذج الاستلام (جدول)",              "ReportPrint_RentACar_Ret_Adv_Space_Pic",   "RentaCarController",      "OMR/graphic card; not implemented here."),
        new("RentACar_Canceld_Gate_Reley",  "إلغاء تذكرة بوابة",                          "ReportPrint_RentACar_Canceld_Gate_Reley",  "RentaCarController",      "Gate-relay cancel ticket — text form."),
        new("RentACar_Canceld_Gate_Reley2", "إلغاء تذكرة بوابة (غرامة)",                  "ReportPrint_RentACar_Canceld_Gate_Reley2", "RentaCarController",      "Gate-relay cancel ticket with fine clause."),
        new("RentACar_Ret_Adv_Ret_Gate",    "تذكرة استلام دخول فقط",                       "ReportPrint_RentACar_Ret_Adv_Ret_Gate",    "RentaCarController",      "Entrance-only gate ticket — text form."),
        new("RentACar_Ret_Adv_Show_Gate",   "تذكرة استلام دخول وخروج",                    "ReportPrint_RentACar_Ret_Adv_Show_Gate",   "RentaCarController",      "Entrance+exit gate ticket — text form."),
        new("RentACar_Ret_Gar_Inf_Gate",    "إعلام استلام جراج",                          "ReportPrint_RentACar_Ret_Gar_Inf_Gate",    "RentaCarController",      "Garage-info gate report — text form."),
        new("RentACar_Disp_Gate",           "تذكرة استلام خروج",                          "ReportPrint_RentACar_Disp_Gate",           "RentaCarController",      "Exit gate ticket — text form."),
        new("RentACar_Disp_Gar_Inf_Gate",   "إعلام فارغ جراج",                            "ReportPrint_RentACar_Disp_Gar_Inf_Gate",   "RentaCarController",      "Empty-garage gate info — text form."),
        new("RentACar_Ret_Adv_View_Barcode","تذكرة Barcode استلام",                      "ReportPrint_RentACar_Ret_Adv_View_Barcode","RentaCarController",      "Barcode-only receipt ticket — text form (the .zpl sibling exists for thermal label printers)."),

        // ConsultationInTechnicalOffice
        new("Consultation_InTech_Reg",        "إيصال تسجيل حجز معاينة",                    "ReportPrint_Consultation_InTech_Reg",      "ConsultationInTechnicalOfficeController", "Reuses the same handler as Consultation_InTech."),
        new("Consultation_InTech_ByRes",      "قسيمة بطاقة استقبال",                       "ReportPrint_Consultation_InTech_ByRes",    "ConsultationInTechnicalOfficeController", null),

        // VisaHMOPolicy
        new("Visa_HMO_Certificate", "طباعة شهادة عضوية",                                   "ReportPrint_Visa_HMO_Certificate",         "VisaHMOPolicyController", null),

        // VacationPackage
        new("Vacation_Package_Booking", "تأكيد حجز باقة سياحية",                           "ReportPrint_Vacation_Package_Booking",     "VacationPackageController", null),
        new("Vacation_Package_Briefing","قسيمة بطاقة استقبال",                             "ReportPrint_Vacation_Package_Briefing",    "VacationPackageController", null),
        new("Vacation_Package_Voucher", "طباعة قسيمة",                                     "ReportPrint_Vacation_Package_Voucher",     "VacationPackageController", null),

        // Reservation
        new("Reservation_Zpl",         "حجز فندقي — ZPL بيانات الحجز",                     "ReportPrint_Reservation_Zpl",              "Reservation", null),
        new("Reservation_Room_Zpl",    "حجز فندقي — ZPL بطاقة غرفة",                       "ReportPrint_Reservation_Room_Zpl",         "Reservation", null),
        new("Reservation_CallUsPdf",   "طباعة مذكرة ل.ج من الزائر",                       "ReportPrint_Reservation_CallUsPdf",        "Reservation", null),
        new("Reservation_PriceSurvey", "طباعة مسح أسعار",                                  "ReportPrint_Reservation_PriceSurvey",      "Reservation", null),
        new("Reservation_CompPdf",     "طباعة مذكرة شكوى نزيل",                            "ReportPrint_Reservation_CompPdf",          "Reservation", null),
        new("Reservation_Appoint_Rpt", "طباعة تقرير الموعد",                                "ReportPrint_Reservation_Appoint_Rpt",      "ReservationAppointmentController", null),
        new("Reservation_CheckContr",  "فحص تعاقد",                                         "ReportPrint_Reservation_CheckContr",       "Reservation", null),
        new("Activity_Rsv_Out_Zpl",    "ZPL بيانات الحجز (خروج)",                           "ReportPrint_Activity_Rsv_Out_Zpl",         "Reservation", null),
        new("Activity_Rsv_In_Zpl",     "ZPL بيانات الحجز (دخول)",                           "ReportPrint_Activity_Rsv_In_Zpl",          "Reservation", null),

        // Other / shared
        new("Activity_CallUs_Report",          "ل.ج — تقرير زيارة",                         "ReportPrint_Activity_CallUs_Report",        "Other", null),
        new("Activity_AnyDBExpress",           "تقرير من AnyDB (Express)",                  "ReportPrint_Activity_AnyDBExpress",         "Other", null),
        new("Activity_AnyDBRpt_AnyDBExpress",  "تقرير مخصص من AnyDB-Express",                "ReportPrint_Activity_AnyDBRpt_AnyDBExpress","Other", null),
        new("Activity_ClientHistory",          "سجل العميل خلال فترة",                       "ReportPrint_Activity_ClientHistory",        "Other", null),
        new("Activity_CmpWin_IntLod_Msg",      "رسالة تنبيه بالحجز داخلياً",                  "ReportPrint_Activity_CmpWin_IntLod_Msg",    "Other", null),
        new("Activity_CFU_Extract",            "استخراج الموحد (دخول وخروج)",                "ReportPrint_Activity_CFU_Extract",          "Other", null),
        new("Activity_External_Link_Report",   "تقرير تنفيذ رابط طباعي خارجي",                "ReportPrint_Activity_External_Link_Report", "Other", null),
        new("Activity_External_Link_Run",      "تنفيذ رابط طباعي خارجي",                      "ReportPrint_Activity_External_Link_Run",    "Other", null),
        new("Activity_KSA_Visa_Not_Reg",       "نموذج رمز / تسجيل طبي — KSA غير مسجل",        "ReportPrint_Activity_KSA_Visa_Not_Reg",     "Other", null),
        new("Activity_KSA_Visa_Extracts",      "استخراج بيانات المقيمين (KSA)",               "ReportPrint_Activity_KSA_Visa_Extracts",    "Other", null),
        new("Activity_KSA_Visa_Extracts_Reg",  "استخراج المقيمين المسجلين",                   "ReportPrint_Activity_KSA_Visa_Extracts_Reg","Other", null),
        new("Activity_KSA_Visa_Time_Expired",  "استخراج بيانات المقيمين (إقامات منتهية)",     "ReportPrint_Activity_KSA_Visa_Time_Expired","Other", null),
        new("Activity_KSA_Visa_Time_NotExpired","استخراج بيانات المقيمين (إقامات سارية)",     "ReportPrint_Activity_KSA_Visa_Time_NotExpired","Other", null),
        new("Activity_Infor_Rpt",              "تقرير معلومات",                              "ReportPrint_Activity_Infor_Rpt",            "Other", null),

        // MeetingRoomBooking
        new("MeetingRoomBooking_Report", "حجز قاعة — إشعار غرفة",                             "ReportPrint_MeetingRoomBooking_Report",     "MeetingRoomBookingController", null),
    };

    /// <summary>
    /// Maps each entry one-to-one onto a catalog entry, passing DocType in both of the first two
    /// positions, the Arabic label third, the constant "activity" fourth, then false and true for
    /// every row. AsmxSymbol, SourceController and Notes are dropped by this projection. Select is
    /// deferred, so the sequence is rebuilt each time it is enumerated; with the forty entries
    /// above, each enumeration produces forty new catalog entries.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<PrintDocTypeCatalog.Entry> AsCatalogEntries() =>
        All.Select(e => new PrintDocTypeCatalog.Entry(
            e.DocType,
            e.DocType,
            e.LabelAr,
            "activity",
            false,
            true));

    /// <summary>
    /// Returns the static array itself typed as IReadOnlyList, so no copy is made on each access
    /// and callers index or count it directly. Because it reads _all at call time rather than
    /// caching it, this property and the array initializer above have no ordering dependency during
    /// static setup.
    /// </summary>
    public static IReadOnlyList<ActivityPrintEntry> All => _all;
}
