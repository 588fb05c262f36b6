/*
 * Holds a fixed in-memory table of activity and event descriptors. Each one pairs a code with a
 * kind, an optional catalog id, and Spanish texts for a label, an operational objective and a
 * desktop action. Callers either look up one entry by code through TryGet, which trims the input
 * and matches it case-insensitively by a linear scan, or read the whole table through Entries. The
 * table is built once by the static initializer, and the code shown never changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Activity;

public static partial class ActivityOperationalDnaRegistry
{
    /// <summary>
    /// Entries exposes the entries in this array order. As written, every code is distinct; if a
    /// duplicate were added, TryGet would return the first match. EV.DOCUMENT_VOIDED has a null
    /// CatalogId, so consumers reading CatalogId must handle null.
    /// </summary>
    private static readonly ActivityOperationalDnaEntry[] All =
    [
        new ActivityOperationalDnaEntry(
            Code: "ACT.IDENTIFICATION_CONFIRMED",
            Kind: ActivityDnaKind.Activity,
            CatalogId: ActivityIds.IdentificationConfirmed,
            Label: "Fiel comprobante y datos de cliente confirmados para circuitos automáticos.",
            OperationalObjective: "Sin esto, circuitos TC/seña/validadores no deben ejecutar acciones irreversibles o masivas.",
            DesktopAction: "Usar “Confirmar” en validación comercial o completar desde circuito documented en BFF compat."),
        new ActivityOperationalDnaEntry(
            Code: "ACT.PAYMENT_COHERENCE_VERIFIED",
            Kind: ActivityDnaKind.Activity,
            CatalogId: ActivityIds.PaymentCoherenceVerified,
            Label: "Cobranzas, señas y saldos coherentes; sin movimientos/facturación incorrecta.",
            OperationalObjective: "Habilita envíos y avance hacia seguimiento logístico cuando el validador posterior está OK.",
            DesktopAction: "Usar “Confirmar” cuando coherencia financiera esté validada."),
        new ActivityOperationalDnaEntry(
            Code: "ACT.PICKING_AVAILABILITY_VERIFIED",
            Kind: ActivityDnaKind.Activity,
            CatalogId: ActivityIds.PickingAvailabilityVerified,
            Label: "Artículos, cantidades y reservas habilitan preparación (picking).",
            OperationalObjective: "Requiere comercial OK; previene salidas con faltantes antes del despacho.",
            DesktopAction: "Usar “Confirmar” cuando picking / reservas estén revisados."),
        new ActivityOperationalDnaEntry(
            Code: "ACT.TECHNICAL_AVAILABILITY_CONFIRMED",
            Kind: ActivityDnaKind.Activity,
            CatalogId: ActivityIds.TechnicalAvailabilityConfirmed,
            Label: "Proveedor, servicio técnico y almacén aptos para envío automático.",
            OperationalObjective: "Requiere logística previa OK; prioriza entrega según stock y tiempos según proveedor.",
            DesktopAction: "Usar “Confirmar” en la etapa de disponibilidad técnica."),
        new ActivityOperationalDnaEntry(
            Code: "ACT.DIRECT_VALIDATION_ON_DELIVERY",
            Kind: ActivityDnaKind.Event,
            CatalogId: ActivityIds.DirectValidationOnDelivery,
            Label: "Alternativa: todo el circuito en etapa de entrega directa tras validador comercial.",
            OperationalObjective: "El BFF ejecutará hacia describe_entrega cuando precondición comercial sea OK.",
            DesktopAction: "En Entrega directa usar “Confirmar” (documentado; flujo automático ampliable)."),
        new ActivityOperationalDnaEntry(
            Code: "ACT.DELIVERY_NOTICE_REGISTERED",
            Kind: ActivityDnaKind.Activity,
            CatalogId: ActivityIds.DeliveryNoticeRegistered,
            Label: "Aviso de remito o cargo emitido con actividad de remesa.",
            OperationalObjective: "Requiere logística previa OK; informa punto de retiro/envío a comercial.",
            DesktopAction: "Menú Etapa → “Confirmar aviso de entrega” o Confirmar en etapa Aviso de entrega."),
        new ActivityOperationalDnaEntry(
            Code: "ACT.CLOSED_AFTER_ARRIVAL",
            Kind: ActivityDnaKind.Activity,
            CatalogId: ActivityIds.ClosedAfterArrival,
            Label: "Llegó, tomó pedido y descargó en sucursal → cierre del circuito remesa.",
            OperationalObjective: "Circuito remesa completo; el resumen del BFF marca completado.",
            DesktopAction: "En etapa de arribo usar “Confirmar”; ejecuta cierre documentado."),
        new ActivityOperationalDnaEntry(
            Code: "EV.DOCUMENT_VOIDED",
            Kind: ActivityDnaKind.Event,
            CatalogId: null,
            Label: "Cancelación documental regular (circuitos cancelado).",
            OperationalObjective: "Registro informativo del BFF con motivo; no avanza entrega.",
            DesktopAction: "Usar “Cancelar documento para circuito cancelado” con motivo."),
    ];

    /// <summary>
    /// Returns false with entry left null for a null, empty or whitespace-only code, and for a code
    /// not in the table. Otherwise it returns true with the matched entry.
    /// </summary>
    public static bool TryGet(string? code, out ActivityOperationalDnaEntry? entry)
    {
        // Assigned first so every false path leaves the out value null.
        entry = null;
        if (string.IsNullOrWhiteSpace(code))
            return false;
        // Trimming lets " act.closed_after_arrival " match ACT.CLOSED_AFTER_ARRIVAL, because the
        // comparison below also ignores case.
        var key = code.Trim();
        // Scans the eight entries in order. The ordinal ignore-case comparison keeps matching
        // independent of the current culture's casing rules.
        var found = All.FirstOrDefault(x => x.Code.Equals(key, StringComparison.OrdinalIgnoreCase));
        if (found is null)
            return false;
        entry = found;
        return true;
    }

    /// <summary>
    /// Returns the backing array itself, typed as a read-only list, so the same instance comes back
    /// on every access.
    /// </summary>
    public static IReadOnlyList<ActivityOperationalDnaEntry> Entries => All;
}
