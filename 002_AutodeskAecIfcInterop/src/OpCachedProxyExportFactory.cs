/*
 * Adapts an export factory to the cacheable-factory interface: each key the cache asks to create
 * is handed straight to the export factory's cached-object method.
 */
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpCachedProxyExportFactory : ICacheableFactory
    {
        /// <summary>
        /// Set only by the constructor and read by every CreateObject call.
        /// </summary>
        private ICacheableExportFactory m_factory;

        public ICacheable CreateObject(IKey key)
        {
            return m_factory.CreateCachedObjectForExport(key);
        }

        public OpCachedProxyExportFactory(ICacheableExportFactory exportFactory)
        {
            m_factory = exportFactory;
        }
    }
}
