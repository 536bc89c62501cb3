/*
 * Adapts an ICacheableExportFactory to ICacheableFactory: CreateObject hands each key straight to
 * the wrapped factory's CreateCachedObjectForExport and returns its entry unchanged.
 */
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpCachedSiteGeometryExportFactory : ICacheableFactory
    {
        private ICacheableExportFactory m_factory;

        public ICacheable CreateObject(IKey key)
        {
            return m_factory.CreateCachedObjectForExport(key);
        }

        public OpCachedSiteGeometryExportFactory(ICacheableExportFactory exportFactory)
        {
            m_factory = exportFactory;
        }
    }
}
