/*
 * Mutable record of one document instance: DocTypeRuntime.Create fills it from a published
 * definition, Transition rewrites State, and the payload is kept as raw JSON text.
 */
namespace LanreRen.Core.DocType;

public sealed class BusinessDocument
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string DocType { get; set; } = string.Empty;
    public int DefinitionVersion { get; set; }
    public string Number { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    public string PayloadJson { get; set; } = "{}";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public Guid CreatedBy { get; set; }
}
