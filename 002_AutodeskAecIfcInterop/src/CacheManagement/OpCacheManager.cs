/*
 * Caches converted objects by key, and keeps one registry of cache managers for export and one for
 * import. Both registries are singletons that map a type's short name to a cache manager.
 * Initialize clears the map and refills it, GetCacheManager looks a manager up by that name, and
 * Cleanup forwards to every manager while keeping the map. RegisterMe hands the registry to
 * OpCleanupController's initialize and storey lists. Two key classes give cache entries value
 * equality: the export key compares a drawing style ObjectId, and the import key compares an IFC
 * step line number.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;

using adArch = Autodesk.Aec.Arch.DatabaseServices;

using ua = Autodesk.Aec.PropertyData.DatabaseServices;

using pd = Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using res = Autodesk.Aec.Ifc.Interop.res;



namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    #region Cache

    /// <summary>
    /// Dictionary-backed ICache in which the first item stored under a key wins and later items
    /// with an equal key are ignored.
    /// </summary>
    internal class OpCache : ICache
    {
        private IDictionary<IKey, ICacheable> m_cache = new Dictionary<IKey, ICacheable>();

        protected IDictionary<IKey, ICacheable> Cache { get { return m_cache; } }

        #region ICache Members

        public OpCache() { }

        /// <summary>
        /// Calls GetKey twice, so the key must be stable across calls; a null cachedObj throws
        /// NullReferenceException.
        /// </summary>
        public void AddItem(ICacheable cachedObj)
        {
            if (!Cache.ContainsKey(cachedObj.GetKey()))
                Cache.Add(cachedObj.GetKey(), cachedObj);
        }
        /// <summary>
        /// Returns null for a missing key rather than throwing, so callers must check the result; a
        /// null key still throws ArgumentNullException from Dictionary.
        /// </summary>
        public ICacheable GetItem(IKey key)
        {
            ICacheable cachedObj = null;
            if (Cache.TryGetValue(key, out cachedObj))
                return cachedObj;
            return null;
        }

        public void Clear() { Cache.Clear(); }

        #endregion
    }


    #endregion

    public abstract class OpCacheServices
    {
        protected OpCacheServices() { }

        public abstract ICacheManager GetCacheManager(string className);

        /// <summary>
        /// Returns the type name without its namespace, e.g. GetTypeName&lt;OpDoor&gt;() gives
        /// "OpDoor"; this is the key format that GetCacheManager expects.
        /// </summary>
        public static string GetTypeName<T>()
        {
            Type type = typeof(T);
            return type.Name;
        }

    }

    public class OpExportCacheServices : OpCacheServices, ICleanable, IInitializable, IRegistable
    {
        private IDictionary<string, ICacheManager> m_cacheManagers = new Dictionary<string, ICacheManager>();

        protected IDictionary<string, ICacheManager> Managers { get { return m_cacheManagers; } }

        private static OpExportCacheServices m_instance = new OpExportCacheServices();

        public static OpExportCacheServices GetInstance() { return m_instance; }

        private OpExportCacheServices() { }

        public void Initialize()
        {
            try
            {
                // Clearing first lets Initialize run again without Dictionary.Add throwing on keys
                // that already exist.
                m_cacheManagers.Clear();
                ICacheManager Doormanager = new OpDoorExportCacheManager();
                Managers.Add(GetTypeName<OpDoor>(), Doormanager);

                ICacheManager windowmanger = new OpWindowExportCacheManager();
                Managers.Add(GetTypeName<OpWindow>(), windowmanger);
                     
                ICacheManager railingManager = new OpRailingExportCacheManager();
                Managers.Add(GetTypeName<OpRailing>(), railingManager);

                ICacheManager proxyManager = new OpProxyExportCacheManager();
                Managers.Add(GetTypeName<OpProxy>(), proxyManager);

                //add site geometry cache services
                ICacheManager siteGeoManager = new OpSiteGeometryExportCacheManager();
                Managers.Add(GetTypeName<OpSiteGeometry>(), siteGeoManager);

            }
            catch (Exception ex)
            {
                // A failure is only logged, so managers after the failing one stay unregistered
                // and later lookups for them throw.
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Does not empty the registry, so GetCacheManager keeps working until the next Initialize.
        /// </summary>
        public void Cleanup()
        {
            foreach (KeyValuePair<string, ICacheManager> pair in Managers)
            {
                ICacheManager manager = pair.Value;
                if (manager != null)
                {
                    manager.Cleanup();
                }
            }
        }

        /// <summary>
        /// Throws ApplicationException for a name with no manager, e.g. before Initialize has run.
        /// </summary>
        public override ICacheManager GetCacheManager(string className)
        {
            ICacheManager cacheManager = null;
            Managers.TryGetValue(className, out cacheManager);
            if (cacheManager == null)
                throw new ApplicationException(className + " has not been initialized with a cache manager.");

            return cacheManager;
        }

        #region IRegistable Members

        public void RegisterMe()
        {
            // Registers the same instance for initialization and for cleanup, so each cycle
            // rebuilds the manager map and then cleans each manager.
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }

        #endregion
    }

    /// <summary>
    /// Follows the export registry's pattern but with style-oriented import managers, and includes
    /// OpStructuralMember and OpMvBlockImporter in place of railing, proxy and site geometry.
    /// </summary>
    public class OpImportCacheServices : OpCacheServices, ICleanable, IInitializable, IRegistable
    {
        private IDictionary<string, ICacheManager> m_cacheManagers = new Dictionary<string, ICacheManager>();

        protected IDictionary<string, ICacheManager> Managers { get { return m_cacheManagers; } }

        private static OpImportCacheServices m_instance = new OpImportCacheServices();

        public static OpImportCacheServices GetInstance() { return m_instance; }

        private OpImportCacheServices() { }

        public void Initialize()
        {
            try
            {
                m_cacheManagers.Clear();
                ICacheManager Doormanager = new OpDoorStyleImportCacheManager();
                Managers.Add(GetTypeName<OpDoor>(), Doormanager);

                ICacheManager windowmanger = new OpWindowStyleImportCacheManager();
                Managers.Add(GetTypeName<OpWindow>(), windowmanger);

                ICacheManager structuralMemberManager = new OpStructuralMemberImportCacheManager();
                Managers.Add(GetTypeName<OpStructuralMember>(), structuralMemberManager);

                ICacheManager mvManager = new OpMvBlockImportCacheManager();
                Managers.Add(GetTypeName<OpMvBlockImporter>(), mvManager);

            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        public void Cleanup()
        {
            foreach (KeyValuePair<string, ICacheManager> pair in Managers)
            {
                ICacheManager manager = pair.Value;
                if (manager != null)
                {
                    manager.Cleanup();
                }
            }
        }

        public override ICacheManager GetCacheManager(string className)
        {
            ICacheManager cacheManager = null;
            Managers.TryGetValue(className, out cacheManager);
            // Asking this registry for a name registered only on the export side, such as
            // "OpRailing", lands here and throws.
            if (cacheManager == null)
                throw new ApplicationException(className + " has not been initialized with a cache manager.");

            return cacheManager;
        }

        #region IRegistable Members

        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }

        #endregion
    }

    /// <summary>
    /// Cache key whose identity is the style ObjectId alone, so all objects sharing a style share
    /// one cache entry.
    /// </summary>
    public class OpKeyStyleExportBase : IKey
    {
        private ObjectId m_styleId;
        public ObjectId StyleId { get { return m_styleId; } }

        public OpKeyStyleExportBase(ObjectId styleId)
        {
            m_styleId = styleId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Requires an exact runtime type match, so a derived key and a base key holding the
            // same StyleId are not equal.
            if (GetType() != obj.GetType())
                return false;

            OpKeyStyleExportBase key = (OpKeyStyleExportBase)obj;

            if (!Object.Equals(StyleId, key.StyleId))
                return false;

            return true;
        }

        public static bool operator ==(OpKeyStyleExportBase o1, OpKeyStyleExportBase o2)
        {
            // Handles null on either side without calling Equals on a null reference: two nulls
            // are equal, one null is not.
            if (ReferenceEquals(o1, null))
                return ReferenceEquals(o2, null);

            return o1.Equals(o2);
        }

        public static bool operator !=(OpKeyStyleExportBase o1, OpKeyStyleExportBase o2)
        {
            return !(o1 == o2);
        }

        public override int GetHashCode()
        {
            // Hashes the same field Equals compares, keeping dictionary lookups consistent.
            return StyleId.GetHashCode();
        }

        public override string ToString()
        {
            return StyleId.ToString();
        }
    }

    /// <summary>
    /// Import cache key whose identity is the IFC step line number; FwStyle is carried along but
    /// never compared.
    /// </summary>
    public class OpKeyStyleImportBase : IKey
    {
        internal FwStyleBase FwStyle { get; private set; }

        internal UInt64 StyleStepID { get; private set; }

        public OpKeyStyleImportBase(FwStyleBase fwStyle)
        {
            FwStyle = fwStyle;
            // A null fwStyle throws here.
            StyleStepID = fwStyle.GetOdIfcLineNumber();
        }

        /// <summary>
        /// Lets a lookup be built from a line number alone; it matches a key built from a style on
        /// that line because FwStyle is ignored by Equals.
        /// </summary>
        public OpKeyStyleImportBase(UInt64 styleStepID)
        {
            FwStyle = null;
            StyleStepID = styleStepID;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (GetType() != obj.GetType())
                return false;

            OpKeyStyleImportBase key = (OpKeyStyleImportBase)obj;

            if (!StyleStepID.Equals(key.StyleStepID))
                return false;

            return true;
        }

        public static bool operator ==(OpKeyStyleImportBase o1, OpKeyStyleImportBase o2)
        {
            if (ReferenceEquals(o1, null))
                return ReferenceEquals(o2, null);

            return o1.Equals(o2);
        }

        public static bool operator !=(OpKeyStyleImportBase o1, OpKeyStyleImportBase o2)
        {
            return !(o1 == o2);
        }

        public override int GetHashCode()
        {
            // Hashes only StyleStepID, matching Equals.
            return StyleStepID.GetHashCode();
        }

        public override string ToString()
        {
            string key = String.Format("Style at IFC line {0}", StyleStepID.ToString());
            return key;
        }
    }

}
