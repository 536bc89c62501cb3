/*
 * Caches the results of railing exports so a cache manager can look them up by key. A cache entry
 * pairs an IKey with an OpRailingMappingDictionary and hands both back through the ICacheable
 * accessors. The factory builds entries for a key by handing the work to an
 * ICacheableExportFactory supplied at construction. The railing style key identifies entries by a
 * style ObjectId, adding a style-id comparison on top of the base key's equality.
 */
using System;

using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Common.Interface;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    class OpCachedRailingExport : ICacheable
    {
        private IKey m_key;        
        private OpRailingMappingDictionary m_value;

        public IKey Key
        {
            get
            {
                return m_key;
            }
        }

        public OpRailingMappingDictionary Value
        {
            get
            {
                return m_value;
            }
        }

        public OpCachedRailingExport(IKey key, OpRailingMappingDictionary value)
        {
            m_key = key;           
            m_value = value;
        }

        #region ICacheable Members

        public IKey GetKey()
        {
            return Key;
        }

        public object GetValue()
        {
            return Value;
        }

        #endregion
    }

    public class OpCachedRailingExportFactory : ICacheableFactory
    {
        ICacheableExportFactory m_factory;

        #region ICacheableFactory Members

        /// <summary>
        /// Passes the key through unchanged; whatever the injected export factory returns becomes
        /// the cache entry.
        /// </summary>
        public ICacheable CreateObject(IKey key)
        {
            return m_factory.CreateCachedObjectForExport(key);
        }

        #endregion

        public OpCachedRailingExportFactory(ICacheableExportFactory exportFactory)
        {
            m_factory = exportFactory;
        }
    }

    public class OpKeyStyleExportRailing : OpKeyStyleExportBase
    {
        public OpKeyStyleExportRailing(ObjectId styleId)
              : base(styleId)
        {
        }

        public override bool Equals(object obj)
        {
            // The base comparison runs first, so the cast below is reached only after it has
            // accepted obj.
            if (!base.Equals(obj))
            {
                return false;
            }

            OpKeyStyleExportRailing key = (OpKeyStyleExportRailing)obj;
            if (!StyleId.Equals(key.StyleId))
            {
                return false;
            }
            return true;
        }
        public static bool operator ==(OpKeyStyleExportRailing o1, OpKeyStyleExportRailing o2)
        {
            // A null left operand equals only a null right operand; otherwise the comparison goes
            // through Equals.
            if ((object)o1 == null) return (object)o2 == null;
            return o1.Equals(o2);
        }
        public static bool operator !=(OpKeyStyleExportRailing o1, OpKeyStyleExportRailing o2)
        {
            return !(o1 == o2);
        }
        public override int GetHashCode()
        {
            // Keeps the base hash, which stays consistent because two keys are equal here only
            // when the base comparison also holds.
            return base.GetHashCode();
        }
        public override string ToString()
        {
            string str = String.Format("{0}", base.ToString());
            return str;
        }
    }
}
