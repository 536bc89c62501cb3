/*
 * Keeps one cached railing type export per key. On the first request for a key it creates the
 * entry through the factory's CreateCachedObjectForExport, and on later requests it returns the
 * stored entry. The cache is emptied both on Initialize and on Cleanup, so no entry survives past
 * a Cleanup.
 */
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Common.Interface;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Cache of the railing types exported, by railing style
    /// </summary>
    public class OpRailingExportCacheManager : ICacheManager, IInitializable
    {
        private ICache m_railingExportCache = new OpCache();

        #region IInitializable Members

        public void Initialize()
        {
            m_railingExportCache.Clear();
        }

        public void Cleanup()
        {
            m_railingExportCache.Clear();
        }

        #endregion

        #region ICacheManager Members

        public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
        {
            ICacheable cacheable = m_railingExportCache.GetItem(key);
            if (cacheable == null)
            {
                ICacheableExportFactory exportFactory = factory as ICacheableExportFactory;
                // The factory must implement ICacheableExportFactory, as OpRailing does.
                cacheable = exportFactory.CreateCachedObjectForExport(key);
                m_railingExportCache.AddItem(cacheable);
            }

            return cacheable;
        }

        #endregion
    }
}
