using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    // This provides support for the OpCachedWindow class.
    //
    public class OpCachedWindowExportFactory : ICacheableFactory
    {
        private ICacheableExportFactory m_factory;
        public ICacheable CreateObject(IKey key)
        {
            return m_factory.CreateCachedObjectForExport(key);
        }
        public OpCachedWindowExportFactory(ICacheableExportFactory exportFactory)
        {
            m_factory = exportFactory;
        }
    }

    // This represents a cachable export window, which is an OpWindow that has been exported.
    //
    public class OpCachedWindowExport : ICacheable
    {
        private IKey m_key;
        private FwRepresentationMap m_value;

        // The key, which is of type OpKeyStyleExportWindow type.
        public IKey Key { get { return m_key; } }

        // The export data. i.e. the complete results of exporting a window.
        public FwRepresentationMap Value { get { return m_value; } }

        public OpCachedWindowExport(IKey key, FwRepresentationMap value)
        {
            m_key = key;
            m_value = value;
        }

        public IKey GetKey()
        {
            return Key;
        }

        public object GetValue()
        {
            return Value;
        }
    }
}
