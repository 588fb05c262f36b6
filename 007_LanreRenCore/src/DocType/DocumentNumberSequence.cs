/*
 * Plain record of a counter, LastNumber, kept per tenant, company, document type and year.
 */
namespace LanreRen.Core.DocType;

public sealed class DocumentNumberSequence
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string DocType { get; set; } = string.Empty;
    public int Year { get; set; }
    public int LastNumber { get; set; }
}
