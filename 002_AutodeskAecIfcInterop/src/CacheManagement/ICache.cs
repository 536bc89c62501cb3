/*
 * Contract for a store of ICacheable items, looked up by IKey and emptied by Clear.
 */
namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    public interface ICache
    {
        void AddItem(ICacheable cachedObj);
        ICacheable GetItem(IKey key);
        void Clear();
    }
}
