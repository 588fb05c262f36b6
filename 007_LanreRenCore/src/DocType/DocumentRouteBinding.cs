/*
 * Holds one explicit link from a document, at a given doc type and definition version, to an
 * entity by type and id, with a relation label and link time, scoped by tenant and company.
 */
namespace LanreRen.Core.DocType;

/// <summary>Explicit document ↔ entity binding (not inferred from payload.partyId).</summary>
public sealed class DocumentRouteBinding
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid DocumentId { get; set; }
    public string DocType { get; set; } = "";
    public int DefinitionVersion { get; set; }
    public string EntityType { get; set; } = "";
    public Guid EntityId { get; set; }
    public string Relation { get; set; } = "";
    public DateTimeOffset LinkedAt { get; set; }
}
