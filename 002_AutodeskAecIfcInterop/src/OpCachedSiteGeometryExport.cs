/*
 * Pairs one key with one representation map as a cache entry, set once in the constructor and
 * exposed read-only through both properties and the ICacheable getters.
 */
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpCachedSiteGeometryExport : ICacheable
    {
        private IKey m_key;
        private FwRepresentationMap m_value;


        public IKey Key
        {
            get { return m_key; }
        }

        public FwRepresentationMap Value
        {
            get { return m_value; }
        }

        public OpCachedSiteGeometryExport(IKey key, FwRepresentationMap value)
        {
            m_key = key;
            m_value = value;
        }

        public IKey GetKey()
        {
            return Key;
        }

        /// <summary>
        /// Returns the same map as Value but typed as object, so callers must cast back to
        /// FwRepresentationMap.
        /// </summary>
        public object GetValue()
        {
            return Value;
        }
    }
}
