namespace LanreRen.Core.Packages;

/// <summary>The packs this installation offers: authored manifests plus synthesized satellites.</summary>
public interface IPackageCatalog
{
    IEnumerable<PackageManifest> All();
}
