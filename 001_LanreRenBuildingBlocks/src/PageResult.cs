using System.Collections.Generic;

namespace LanreRen.BuildingBlocks;

/// <summary>Pojedyncza strona wyników endpointu listy: elementy, łączna liczba, aktualna strona i jej rozmiar.</summary>
public sealed record PageResult<T>(IReadOnlyList<T> Items, int Total, int Page, int PageSize);
