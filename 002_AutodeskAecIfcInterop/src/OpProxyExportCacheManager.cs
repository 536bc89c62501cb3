/*
 * Caches proxy-export objects and hands out one object per key. The first request for a key builds
 * the object through an export factory and stores it, and later requests return the stored object.
 * Initialize and Cleanup both empty the cache, so entries last only between those calls.
 */
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Common.Interface;

using Autodesk.AutoCAD.DatabaseServices;
namespace Autodesk.Aec.Ifc.Interop
{
    public class OpProxyExportCacheManager : ICacheManager, IInitializable
    {
        private ICache m_proxyExportCache = new OpCache();

        #region IInitializable Members

        public void Initialize()
        {
            m_proxyExportCache.Clear();
        }

        public void Cleanup()
        {
            m_proxyExportCache.Clear();
        }

        #endregion

        #region ICacheManager Members

        public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
        {
            ICacheable cacheable = m_proxyExportCache.GetItem(key);            

            // A cache miss needs the factory to implement ICacheableExportFactory, because the
            // as-cast gives null for any other factory.
            ICacheableExportFactory exportFactory = factory as ICacheableExportFactory;


            if (cacheable == null)
            {
                cacheable = exportFactory.CreateCachedObjectForExport(key);
                // Storing the new object lets later lookups with the same key skip the factory.
                m_proxyExportCache.AddItem(cacheable);                
            }
                      

            return cacheable;
        }

        #endregion
    }
}
