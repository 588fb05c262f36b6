/*
 * Publishes a fixed release gate: constants stating that production is not approved, the verdict,
 * and the list of blockers. Snapshot packs these with a policy note into an anonymous object whose
 * member names are snake_case.
 */
namespace LanreRen.Core.Operations;

public static class ProductionGate
{
    public const string Document = "DOC-0133";
    
    /// <summary>
    /// Being const, this value is compiled into every caller that reads it.
    /// </summary>
    public const bool Approved = false;
    
    public const string Verdict = "NO-GO";
    
    /// <summary>
    /// The array reference is readonly, but its elements can still be reassigned.
    /// </summary>
    public static readonly string[] Blockers =
    [
        "ETA live connector blocked — no certificate",
        "Windows EXE pack is unsigned (DOC-0134)",
        "Country-legal tax / payroll / government APIs not specified",
        "Industry operational UIs not in DOC-0121",
        "DAST/container scan not started; SAST workflow started (SEC-0001)",
        "Penetration test plan published (SEC-0002); execution not done",
        "Demo passwords remain development defaults"
    ];

    public static object Snapshot() => new
    {
        production_ready = Approved,
        verdict = Verdict,
        document = Document,
        blockers = Blockers,
        policy = "DOC-0006 forbids stamping Production Ready. Health ok is not a production release."
    };
}
