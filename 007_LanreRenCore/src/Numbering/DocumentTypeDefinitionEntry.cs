/*
 * Describes one document type by key, name, group and assignment.
 */
namespace LanreRen.Core.Numbering;

public sealed record DocumentTypeDefinitionEntry(
    string Key,
    string Name,
    string Group,
    string Assignment,
    bool ImmutableAfterPost = true);
