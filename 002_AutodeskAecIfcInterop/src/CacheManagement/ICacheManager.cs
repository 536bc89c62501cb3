/*
 * Initializable manager that returns the cached object for a key, using a given factory, and
 * cleans up.
 */
using Autodesk.Aec.Ifc.Common.Interface;

namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    public interface ICacheManager:IInitializable
    {
        void Cleanup();
        ICacheable GetCachedObject(IKey key, ICacheableFactory factory);
    }
}
