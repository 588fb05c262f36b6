/*
 * Returns one of two fixed notes, chosen by whether PosIsolationCapability.IsDedicated accepts the
 * activity code.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Bakery;

namespace LanreRen.Core.Pos;

public static class PosDomainGate
{
    public static string IsolationNote(string activityCode) =>
        !PosIsolationCapability.IsDedicated(activityCode)
            ? "Non-dedicated activity — food POS pack not active."
            : "POS orders, tables, KDS live in pos_*; sellable catalog via GET /v1/pos/catalog.";
}
