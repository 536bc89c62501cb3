using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Implementation for a creation of a cached structural member for IFC import
    /// </summary>
    public class OpCachedStructuralMemberImportFactory : ICacheableFactory
    {
        /// <summary>
        /// Create a cached structural member.
        /// </summary>
        /// <param name="key">The key to the cache entry.</param>
        /// <returns>The object associated to the cache entry.</returns>
        public ICacheable CreateObject(IKey key)
        {
            return m_factory.CreateCachedObjectForImport(key);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="importFactory">Cache Import Factory</param>
        public OpCachedStructuralMemberImportFactory(ICacheableImportFactory importFactory)
        {
            m_factory = importFactory;
        }

        
        private ICacheableImportFactory m_factory = null;
    }


    /// <summary>
    /// Implementation for a cached structural member for IFC import
    /// </summary>
    public class OpCachedStructuralMemberImport : ICacheable
    {
        /// <summary>
        /// The key to the cache entry.
        /// </summary>
        public IKey Key
        {
            get
            {
                return m_key;
            }
        }

        /// <summary>
        /// The value associated to the cache.
        /// </summary>
        public ObjectId Value
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public OpCachedStructuralMemberImport(IKey key, ObjectId value)
        {
            m_key = key;
            m_value = value;
        }

        /// <summary>
        /// Get the key.
        /// </summary>
        /// <returns>The returned key.</returns>
        public IKey GetKey()
        {
            return Key;
        }

        /// <summary>
        /// Get the value.
        /// </summary>
        /// <returns>The returned value.</returns>
        public object GetValue()
        {
            return Value;
        }

        private IKey m_key = null;
        private ObjectId m_value;
    }
}
