/*
 * Factory contract that builds an ICacheable for a given key during import.
 */
namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    public interface ICacheableImportFactory:ICacheableFactory
    {
        ICacheable CreateCachedObjectForImport(IKey key);
    }
}
