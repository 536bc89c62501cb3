/*
 * Factory contract that builds an ICacheable for a given key during export.
 */
namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    public interface ICacheableExportFactory:ICacheableFactory
    {
        ICacheable CreateCachedObjectForExport(IKey key);
    }
}
