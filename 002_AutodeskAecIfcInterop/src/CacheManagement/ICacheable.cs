/*
 * Contract for a cache entry that reports its IKey and its stored value as object.
 */
namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    public interface ICacheable
    {
        IKey GetKey();
        object GetValue();
    }
}
