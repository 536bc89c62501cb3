/*
 * Caches multi-view block definition ids for import. OpMvBlockCacheImport pairs a cache key with a
 * block definition ObjectId. The manager looks each key up in its cache and, on a miss, asks an
 * import factory to create the entry, adds it, and returns it. Initialize and Cleanup both empty
 * the cache, so entries last only between those calls.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.Interop.CacheManagement;



namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Immutable key/value pair: both fields are set only in the constructor, and GetKey/GetValue
    /// return them unchanged.
    /// </summary>
    public class OpMvBlockCacheImport : ICacheable
    {
        private IKey m_key;
        private ObjectId m_mvBlockDefId;

        public IKey Key { get { return m_key; } }



        public ObjectId Value { get { return m_mvBlockDefId; } }


        public OpMvBlockCacheImport(IKey key, ObjectId value)
        {
            m_key = key;
            m_mvBlockDefId = value;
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

        public override string ToString()
        {
            return Key.ToString() + " " + Value.ToString();
        }
    }


    /// <summary>
    /// Holds one cache instance. Entries are created lazily by GetCachedObject and dropped only by
    /// Initialize or Cleanup.
    /// </summary>
    class OpMvBlockImportCacheManager : ICacheManager, Autodesk.Aec.Ifc.Common.Interface.IInitializable
    {

        private ICache m_cache = new OpCache();

        public void Initialize()
        {
            m_cache.Clear();
        }

        public void Cleanup()
        {
            m_cache.Clear();
        }

        public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
        {
            // A hit returns the cached entry without checking the factory. The factory type is
            // validated only on a miss.
            ICacheable obj = m_cache.GetItem(key);
            if (obj == null)
            {
                // Only import factories can create entries here. Any other factory type raises
                // ApplicationException instead of returning null.
                if (!(factory is ICacheableImportFactory))
                    throw new ApplicationException("factory is not a ICacheableImportFactory");
                ICacheableImportFactory importFact = factory as ICacheableImportFactory;
                obj = importFact.CreateCachedObjectForImport(key);
                // The created entry is stored, so later requests with the same key return this
                // same instance.
                m_cache.AddItem(obj);
            }

            return obj;
        }
    }
}
